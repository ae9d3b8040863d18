// Stand-in for UnityEngine (graphics): Renderer and its mesh, sprite and skinned kinds keeping materials, sorting, colour and bounds; nothing is drawn.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum SpriteDrawMode { Simple = 0, Sliced = 1, Tiled = 2 }

    public partial class Renderer : Component
    {
        [SerializeField] Material[] m_SharedMaterials = new Material[0];
        bool m_Instanced;
        MaterialPropertyBlock m_Block;
        bool m_Enabled = true;

        public bool enabled { get { return m_Enabled; } set { m_Enabled = value; } }
        public int sortingOrder { get; set; }
        public string sortingLayerName { get; set; } = "Default";
        /// <summary>
        /// sortingLayerName and sortingLayerID are stored apart here, so setting one leaves the
        /// other unchanged, whereas in Unity both name the same sorting layer.
        /// </summary>
        public int sortingLayerID { get; set; }

        public Material sharedMaterial
        {
            get { return m_SharedMaterials.Length > 0 ? m_SharedMaterials[0] : null; }
            set { if (m_SharedMaterials.Length == 0) m_SharedMaterials = new Material[1]; else m_SharedMaterials = (Material[])m_SharedMaterials.Clone(); m_SharedMaterials[0] = value; m_Instanced = false; }
        }

        public Material[] sharedMaterials
        {
            get { return (Material[])m_SharedMaterials.Clone(); }
            set { m_SharedMaterials = value != null ? (Material[])value.Clone() : new Material[0]; m_Instanced = false; }
        }

        /// <summary>The renderer's own copy of its first material, made on first use.</summary>
        public Material material
        {
            get { Instance(); return m_SharedMaterials.Length > 0 ? m_SharedMaterials[0] : null; }
            set { sharedMaterial = value; m_Instanced = true; }
        }

        public Material[] materials
        {
            get { Instance(); return (Material[])m_SharedMaterials.Clone(); }
            set { sharedMaterials = value; m_Instanced = true; }
        }

        void Instance()
        {
            if (m_Instanced) return;
            if (m_SharedMaterials.Length == 0) m_SharedMaterials = new[] { new Material(Shader.Find("Standard")) };
            else
            {
                var copy = new Material[m_SharedMaterials.Length];
                for (int i = 0; i < copy.Length; i++)
                    copy[i] = m_SharedMaterials[i] != null ? new Material(m_SharedMaterials[i]) { name = m_SharedMaterials[i].name + " (Instance)" } : null;
                m_SharedMaterials = copy;
            }
            m_Instanced = true;
        }

        public void SetPropertyBlock(MaterialPropertyBlock properties)
        {
            if (properties == null) { m_Block = null; return; }
            if (m_Block == null) m_Block = new MaterialPropertyBlock();
            m_Block.CopyFrom(properties);
        }
        /// <summary>
        /// materialIndex is ignored here and the block applies to the whole renderer, whereas Unity
        /// applies it to that material only.
        /// </summary>
        public void SetPropertyBlock(MaterialPropertyBlock properties, int materialIndex) { SetPropertyBlock(properties); }
        public void GetPropertyBlock(MaterialPropertyBlock dest) { dest.CopyFrom(m_Block); }
        public void GetPropertyBlock(MaterialPropertyBlock dest, int materialIndex) { GetPropertyBlock(dest); }

        /// <summary>World bounds: the kind's local bounds scaled and moved by the transform (rotation ignored).</summary>
        public Bounds bounds
        {
            get
            {
                var local = localBoundsForWorld;
                var scale = transform.lossyScale;
                var size = new Vector3(Mathf.Abs(local.size.x * scale.x), Mathf.Abs(local.size.y * scale.y), Mathf.Abs(local.size.z * scale.z));
                return new Bounds(transform.TransformPoint(local.center), size);
            }
        }

        protected virtual Bounds localBoundsForWorld { get { return new Bounds(Vector3.zero, Vector3.zero); } }
    }

    public partial class MeshRenderer : Renderer
    {
        protected override Bounds localBoundsForWorld
        {
            get { var f = GetComponent<MeshFilter>(); return f != null && f.sharedMesh != null ? f.sharedMesh.bounds : new Bounds(Vector3.zero, Vector3.zero); }
        }
    }

    public sealed partial class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }
        public Color color { get; set; } = Color.white;
        public bool flipX { get; set; }
        public bool flipY { get; set; }
        public SpriteDrawMode drawMode { get; set; }
        Vector2 m_Size;
        public Vector2 size
        {
            get { return drawMode == SpriteDrawMode.Simple && sprite != null ? new Vector2(sprite.bounds.size.x, sprite.bounds.size.y) : m_Size; }
            set { m_Size = value; }
        }

        protected override Bounds localBoundsForWorld
        {
            get
            {
                if (sprite == null) return new Bounds(Vector3.zero, Vector3.zero);
                var b = sprite.bounds;
                if (drawMode != SpriteDrawMode.Simple) b.size = new Vector3(m_Size.x, m_Size.y, 0f);
                var c = b.center;
                if (flipX) c.x = -c.x;
                if (flipY) c.y = -c.y;
                b.center = c;
                return b;
            }
        }
    }

    public partial class SkinnedMeshRenderer : Renderer
    {
        readonly Dictionary<int, float> m_BlendShapeWeights = new Dictionary<int, float>();

        public Mesh sharedMesh { get; set; }
        public Transform[] bones { get; set; } = new Transform[0];
        public Bounds localBounds { get; set; }

        public float GetBlendShapeWeight(int index) { float w; return m_BlendShapeWeights.TryGetValue(index, out w) ? w : 0f; }
        public void SetBlendShapeWeight(int index, float value) { m_BlendShapeWeights[index] = value; }

        protected override Bounds localBoundsForWorld { get { return sharedMesh != null ? sharedMesh.bounds : localBounds; } }
    }
}
