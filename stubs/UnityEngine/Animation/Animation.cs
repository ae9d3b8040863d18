// Stand-in for UnityEngine.Animation (legacy) and AnimationClip: which clip plays is recorded over time; nothing is sampled.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public partial class AnimationClip : Object
    {
        public float length { get; set; } = 1f;
        public float frameRate { get; set; } = 60f;
        public WrapMode wrapMode { get; set; }
        public bool legacy { get; set; }
        public bool isLooping { get { return wrapMode == WrapMode.Loop; } }
        public AnimationEvent[] events { get; set; } = new AnimationEvent[0];

        public void AddEvent(AnimationEvent evt) { events = events.Concat(new[] { evt }).ToArray(); }
    }

    public partial class AnimationEvent
    {
        public string functionName { get; set; }
        public float time { get; set; }
        public float floatParameter { get; set; }
        public int intParameter { get; set; }
        public string stringParameter { get; set; } = "";
        public Object objectReferenceParameter { get; set; }
    }

    public partial class Animation : Behaviour
    {
        readonly Dictionary<string, AnimationClip> m_Clips = new Dictionary<string, AnimationClip>();
        string m_Playing;
        float m_StartTime;

        [field: SerializeField] public AnimationClip clip { get; set; }
        [field: SerializeField] public bool playAutomatically { get; set; } = true;
        [field: SerializeField] public WrapMode wrapMode { get; set; }

        public bool isPlaying { get { return m_Playing != null && IsPlaying(m_Playing); } }

        public bool Play() { return clip != null && Play(clip.name); }

        public bool Play(string animation)
        {
            if (animation == null) return false;
            if (!m_Clips.ContainsKey(animation) && (clip == null || clip.name != animation)) return false;
            m_Playing = animation;
            m_StartTime = Time.time;
            return true;
        }

        public void Stop() { m_Playing = null; }

        public void Stop(string name) { if (m_Playing == name) m_Playing = null; }

        public bool IsPlaying(string name)
        {
            if (m_Playing == null || m_Playing != name) return false;
            var c = GetClip(name);
            var mode = wrapMode != WrapMode.Default ? wrapMode : (c != null ? c.wrapMode : WrapMode.Default);
            if (mode == WrapMode.Loop || mode == WrapMode.PingPong || mode == WrapMode.ClampForever) return true;
            if (c != null && Time.time - m_StartTime >= c.length) { m_Playing = null; return false; }
            return true;
        }

        public void CrossFade(string animation, float fadeLength = 0.3f) { Play(animation); }

        public void AddClip(AnimationClip clip, string newName) { m_Clips[newName] = clip; }

        public void RemoveClip(string clipName) { m_Clips.Remove(clipName); }

        public AnimationClip GetClip(string name)
        {
            AnimationClip c;
            if (m_Clips.TryGetValue(name, out c)) return c;
            return clip != null && clip.name == name ? clip : null;
        }

        public int GetClipCount() { return m_Clips.Count + (clip != null && !m_Clips.ContainsKey(clip.name) ? 1 : 0); }
    }
}
