// Stand-in for UnityEngine (graphics): Shader (property ids, globals), Material and MaterialPropertyBlock keeping the values set on them.
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed partial class Shader : Object
    {
        static readonly Dictionary<string, int> s_Ids = new Dictionary<string, int>();
        static readonly List<string> s_Names = new List<string>();
        static readonly Dictionary<string, Shader> s_Shaders = new Dictionary<string, Shader>();
        internal static readonly PropertyStore s_Globals = new PropertyStore();

        /// <summary>
        /// Every shader reports as supported here; Unity answers by whether the shader runs on the
        /// current graphics device.
        /// </summary>
        public bool isSupported { get { return true; } }
        public int renderQueue { get; set; } = 2000;

        public static int PropertyToID(string name)
        {
            int id;
            if (!s_Ids.TryGetValue(name, out id)) { id = s_Names.Count; s_Names.Add(name); s_Ids[name] = id; }
            return id;
        }

        internal static string IdToName(int id) { return id >= 0 && id < s_Names.Count ? s_Names[id] : "#" + id; }

        /// <summary>A shader object for the name (shaders are not compiled, so every name is found).</summary>
        public static Shader Find(string name)
        {
            if (name == null) return null;
            Shader s;
            if (!s_Shaders.TryGetValue(name, out s) || s == null) { s = new Shader { name = name }; s_Shaders[name] = s; }
            return s;
        }

        public static void SetGlobalFloat(string name, float value) { s_Globals.Set(name, value); }
        public static void SetGlobalFloat(int nameID, float value) { s_Globals.Set(IdToName(nameID), value); }
    }

    /// <summary>Named shader values, shared by Material, MaterialPropertyBlock and the shader globals.</summary>
    internal sealed class PropertyStore
    {
        readonly Dictionary<string, object> m_Values = new Dictionary<string, object>();
        public void Set(string name, object value) { m_Values[name] = value; }
        public bool Has(string name) { return m_Values.ContainsKey(name); }
        public void Clear() { m_Values.Clear(); }
        public T Get<T>(string name) { object v; return m_Values.TryGetValue(name, out v) && v is T ? (T)v : default(T); }
        public void CopyFrom(PropertyStore other) { foreach (var kv in other.m_Values) m_Values[kv.Key] = kv.Value; }
    }

    public partial class Material : Object
    {
        internal readonly PropertyStore m_Props = new PropertyStore();

        public Shader shader { get; set; }
        /// <summary>
        /// This reads -1 until it is set. Unity's getter falls back to the shader's queue instead,
        /// which would be 2000 for a shader made here.
        /// </summary>
        public int renderQueue { get; set; } = -1;

        public Material(Shader shader)
        {
            this.shader = shader;
            name = shader != null ? shader.name : "Material";
            m_Props.Set("_Color", Color.white);
        }

        public Material(Material source)
        {
            shader = source.shader;
            name = source.name;
            renderQueue = source.renderQueue;
            m_Props.CopyFrom(source.m_Props);
        }

        public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }
        public Texture mainTexture { get { return GetTexture("_MainTex"); } set { SetTexture("_MainTex", value); } }
        /// <summary>
        /// Offset and scale are kept under their own names, so GetVector("_MainTex_ST") does not
        /// see them. In Unity, both live in that one vector.
        /// </summary>
        public Vector2 mainTextureOffset { get { return GetTextureOffset("_MainTex"); } set { SetTextureOffset("_MainTex", value); } }
        public Vector2 mainTextureScale { get { return m_Props.Has("_MainTex_ST_scale") ? m_Props.Get<Vector2>("_MainTex_ST_scale") : Vector2.one; } set { m_Props.Set("_MainTex_ST_scale", value); } }

        /// <summary>A property counts as present once set, and the colour and main texture every material has.</summary>
        public bool HasProperty(string name) { return m_Props.Has(name) || name == "_Color" || name == "_MainTex"; }
        public bool HasProperty(int nameID) { return HasProperty(Shader.IdToName(nameID)); }

        public void SetColor(string name, Color value) { m_Props.Set(name, value); }
        public void SetColor(int nameID, Color value) { SetColor(Shader.IdToName(nameID), value); }
        public Color GetColor(string name) { return m_Props.Has(name) ? m_Props.Get<Color>(name) : Color.clear; }
        public Color GetColor(int nameID) { return GetColor(Shader.IdToName(nameID)); }
        public void SetFloat(string name, float value) { m_Props.Set(name, value); }
        public void SetFloat(int nameID, float value) { SetFloat(Shader.IdToName(nameID), value); }
        public float GetFloat(string name) { return m_Props.Get<float>(name); }
        public float GetFloat(int nameID) { return GetFloat(Shader.IdToName(nameID)); }
        public void SetInt(string name, int value) { SetFloat(name, value); }
        public void SetInt(int nameID, int value) { SetFloat(nameID, value); }
        public int GetInt(string name) { return (int)GetFloat(name); }
        public int GetInt(int nameID) { return (int)GetFloat(nameID); }
        public void SetVector(string name, Vector4 value) { m_Props.Set(name, value); }
        public void SetVector(int nameID, Vector4 value) { SetVector(Shader.IdToName(nameID), value); }
        public Vector4 GetVector(string name) { return m_Props.Get<Vector4>(name); }
        public Vector4 GetVector(int nameID) { return GetVector(Shader.IdToName(nameID)); }
        public void SetTexture(string name, Texture value) { m_Props.Set(name, value); }
        public void SetTexture(int nameID, Texture value) { SetTexture(Shader.IdToName(nameID), value); }
        public Texture GetTexture(string name) { return m_Props.Get<Texture>(name); }
        public Texture GetTexture(int nameID) { return GetTexture(Shader.IdToName(nameID)); }
        public void SetTextureOffset(string name, Vector2 value) { m_Props.Set(name + "_ST_offset", value); }
        public Vector2 GetTextureOffset(string name) { return m_Props.Get<Vector2>(name + "_ST_offset"); }

    }

    public sealed partial class MaterialPropertyBlock
    {
        readonly PropertyStore m_Props = new PropertyStore();

        internal void CopyFrom(MaterialPropertyBlock other) { m_Props.Clear(); if (other != null) m_Props.CopyFrom(other.m_Props); }

        public void SetColor(string name, Color value) { m_Props.Set(name, value); }
        public void SetColor(int nameID, Color value) { SetColor(Shader.IdToName(nameID), value); }
        public Color GetColor(string name) { return m_Props.Get<Color>(name); }
        public Color GetColor(int nameID) { return GetColor(Shader.IdToName(nameID)); }
        public void SetFloat(string name, float value) { m_Props.Set(name, value); }
        public void SetFloat(int nameID, float value) { SetFloat(Shader.IdToName(nameID), value); }
        public float GetFloat(string name) { return m_Props.Get<float>(name); }
        public float GetFloat(int nameID) { return GetFloat(Shader.IdToName(nameID)); }
        public void SetVector(string name, Vector4 value) { m_Props.Set(name, value); }
        public void SetVector(int nameID, Vector4 value) { SetVector(Shader.IdToName(nameID), value); }
        public Vector4 GetVector(string name) { return m_Props.Get<Vector4>(name); }
        public Vector4 GetVector(int nameID) { return GetVector(Shader.IdToName(nameID)); }
        public void SetTexture(string name, Texture value) { m_Props.Set(name, value); }
        public void SetTexture(int nameID, Texture value) { SetTexture(Shader.IdToName(nameID), value); }
        public Texture GetTexture(string name) { return m_Props.Get<Texture>(name); }
        public Texture GetTexture(int nameID) { return GetTexture(Shader.IdToName(nameID)); }
    }
}
