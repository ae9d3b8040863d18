// Stand-in for UnityEngine.Animator: parameters, played state and speed recorded so the code can read them back; no state machine runs.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace UnityEngine
{
    public enum AnimatorControllerParameterType { Float = 1, Int = 3, Bool = 4, Trigger = 9 }

    public partial class AnimatorControllerParameter
    {
        public string name { get; set; }
        public AnimatorControllerParameterType type { get; set; }
        public float defaultFloat { get; set; }
        public int defaultInt { get; set; }
        public bool defaultBool { get; set; }
        public int nameHash { get { return Animator.StringToHash(name); } }
    }

    public partial class Animator : Behaviour
    {
        static readonly Dictionary<int, string> s_Names = new Dictionary<int, string>();

        readonly Dictionary<int, AnimatorControllerParameterType> m_Types = new Dictionary<int, AnimatorControllerParameterType>();
        readonly Dictionary<int, float> m_Values = new Dictionary<int, float>();
        readonly Dictionary<int, int> m_StateHash = new Dictionary<int, int>();
        readonly Dictionary<int, float> m_StateStart = new Dictionary<int, float>();

        [field: SerializeField] public float speed { get; set; } = 1f;
        [field: SerializeField] public RuntimeAnimatorController runtimeAnimatorController { get; set; }
        public bool isInitialized { get { return runtimeAnimatorController != null; } }

        /// <summary>Unity's name hash (CRC-32 of the UTF-8 name).</summary>
        public static int StringToHash(string name)
        {
            name = name ?? "";
            uint crc = 0xFFFFFFFF;
            foreach (byte b in Encoding.UTF8.GetBytes(name))
            {
                crc ^= b;
                for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320 : crc >> 1;
            }
            int hash = (int)~crc;
            // Each hashed name is kept so that NameOf can turn hashes back into names; Unity's
            // StringToHash only computes the hash.
            lock (s_Names) s_Names[hash] = name;
            return hash;
        }

        internal static string NameOf(int hash)
        {
            string n;
            lock (s_Names) return s_Names.TryGetValue(hash, out n) ? n : null;
        }

        /// <summary>The controller's declared parameters plus every parameter set so far.</summary>
        public AnimatorControllerParameter[] parameters
        {
            get
            {
                var list = new List<AnimatorControllerParameter>();
                if (runtimeAnimatorController != null) list.AddRange(runtimeAnimatorController.parameters);
                foreach (var p in m_Types)
                    if (!list.Any(x => x.nameHash == p.Key))
                        list.Add(new AnimatorControllerParameter { name = NameOf(p.Key) ?? p.Key.ToString(), type = p.Value });
                return list.ToArray();
            }
        }

        /// <summary>
        /// Any id is stored, whether or not the controller declares it; Unity warns when the
        /// parameter does not exist and changes nothing.
        /// </summary>
        void Set(int id, AnimatorControllerParameterType type, float value)
        {
            m_Types[id] = type;
            m_Values[id] = value;
        }

        float Get(int id)
        {
            float v;
            if (m_Values.TryGetValue(id, out v)) return v;
            var declared = runtimeAnimatorController != null ? runtimeAnimatorController.parameters.FirstOrDefault(p => p.nameHash == id) : null;
            if (declared == null) return 0f;
            switch (declared.type)
            {
                case AnimatorControllerParameterType.Float: return declared.defaultFloat;
                case AnimatorControllerParameterType.Int: return declared.defaultInt;
                default: return declared.defaultBool ? 1f : 0f;
            }
        }

        public void SetTrigger(string name) { SetTrigger(StringToHash(name)); }
        public void SetTrigger(int id) { Set(id, AnimatorControllerParameterType.Trigger, 1f); }
        public void ResetTrigger(string name) { ResetTrigger(StringToHash(name)); }
        public void ResetTrigger(int id) { Set(id, AnimatorControllerParameterType.Trigger, 0f); }

        /// <summary>Whether a trigger is set and not yet reset (for the host or a test to read; a consumed trigger is reset by them).</summary>
        public bool IsTriggerSet(string name) { return Get(StringToHash(name)) != 0f; }

        public void SetBool(string name, bool value) { SetBool(StringToHash(name), value); }
        public void SetBool(int id, bool value) { Set(id, AnimatorControllerParameterType.Bool, value ? 1f : 0f); }
        public bool GetBool(string name) { return GetBool(StringToHash(name)); }
        public bool GetBool(int id) { return Get(id) != 0f; }

        public void SetFloat(string name, float value) { SetFloat(StringToHash(name), value); }
        public void SetFloat(int id, float value) { Set(id, AnimatorControllerParameterType.Float, value); }
        /// <summary>
        /// dampTime and deltaTime are ignored and the value is set at once; Unity moves the
        /// parameter toward it over the damp time.
        /// </summary>
        public void SetFloat(string name, float value, float dampTime, float deltaTime) { SetFloat(name, value); }
        public void SetFloat(int id, float value, float dampTime, float deltaTime) { SetFloat(id, value); }
        public float GetFloat(string name) { return GetFloat(StringToHash(name)); }
        public float GetFloat(int id) { return Get(id); }

        public void SetInteger(string name, int value) { SetInteger(StringToHash(name), value); }
        public void SetInteger(int id, int value) { Set(id, AnimatorControllerParameterType.Int, value); }
        public int GetInteger(string name) { return GetInteger(StringToHash(name)); }
        public int GetInteger(int id) { return (int)Get(id); }

        public void Play(string stateName, int layer = -1, float normalizedTime = float.NegativeInfinity) { Play(StringToHash(stateName), layer, normalizedTime); }

        public void Play(int stateNameHash, int layer = -1, float normalizedTime = float.NegativeInfinity)
        {
            // Layer -1 becomes layer 0 here, where Unity searches the layers for the state; any
            // hash is stored, with no warning when no state of that name exists.
            int l = Math.Max(0, layer);
            m_StateHash[l] = stateNameHash;
            float t = float.IsNegativeInfinity(normalizedTime) ? 0f : normalizedTime;
            m_StateStart[l] = Time.time - t * StateLength / Mathf.Max(1e-6f, Mathf.Abs(speed));
        }

        /// <summary>
        /// The transition duration is ignored, so the state switches at once; Unity blends from the
        /// current state over that duration.
        /// </summary>
        public void CrossFade(string stateName, float normalizedTransitionDuration, int layer = -1, float normalizedTimeOffset = float.NegativeInfinity) { Play(stateName, layer, normalizedTimeOffset); }
        public void CrossFade(int stateHashName, float normalizedTransitionDuration, int layer = -1, float normalizedTimeOffset = float.NegativeInfinity) { Play(stateHashName, layer, normalizedTimeOffset); }

        /// <summary>Length given to every state: the controller's first clip, else one second.</summary>
        float StateLength
        {
            get
            {
                var clips = runtimeAnimatorController != null ? runtimeAnimatorController.animationClips : null;
                return clips != null && clips.Length > 0 && clips[0] != null && clips[0].length > 0f ? clips[0].length : 1f;
            }
        }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            int hash;
            m_StateHash.TryGetValue(layerIndex, out hash);
            float start;
            m_StateStart.TryGetValue(layerIndex, out start);
            float length = StateLength;
            float normalized = hash == 0 ? 0f : (Time.time - start) * speed / length;
            // Layers after the first are named "Layer N" here when the full-path hash is built;
            // Unity uses the layer names set in the controller.
            string layerName = layerIndex == 0 ? "Base Layer" : "Layer " + layerIndex;
            string name = NameOf(hash);
            int full = name != null ? StringToHash(layerName + "." + name) : hash;
            return new AnimatorStateInfo(hash, full, normalized, length, speed);
        }
    }

    public partial struct AnimatorStateInfo
    {
        readonly int m_ShortName, m_FullPath;
        readonly float m_Normalized, m_Length, m_Speed;

        public AnimatorStateInfo(int shortNameHash, int fullPathHash, float normalizedTime, float length, float speed)
        {
            m_ShortName = shortNameHash;
            m_FullPath = fullPathHash;
            m_Normalized = normalizedTime;
            m_Length = length;
            m_Speed = speed;
        }

        public int shortNameHash { get { return m_ShortName; } }
        public int fullPathHash { get { return m_FullPath; } }
        public float normalizedTime { get { return m_Normalized; } }
        public float length { get { return m_Length; } }
        public float speed { get { return m_Speed; } }

        public bool IsName(string name)
        {
            int h = Animator.StringToHash(name);
            return h != 0 && (h == m_ShortName || h == m_FullPath);
        }
    }

    public partial class StateMachineBehaviour : ScriptableObject
    {
        public virtual void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
        public virtual void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
        public virtual void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
    }

    public partial class RuntimeAnimatorController : Object
    {
        /// <summary>What the (absent) controller asset declares; the host or a test fills these.</summary>
        public AnimationClip[] animationClips { get; set; } = new AnimationClip[0];
        public List<AnimatorControllerParameter> parameters { get; } = new List<AnimatorControllerParameter>();
    }

    public partial class AnimatorOverrideController : RuntimeAnimatorController
    {
        public AnimatorOverrideController() { }
        public AnimatorOverrideController(RuntimeAnimatorController controller) { runtimeAnimatorController = controller; }
        public RuntimeAnimatorController runtimeAnimatorController { get; set; }
    }
}
