// Stand-in for UnityEngine.Animation (legacy) and AnimationClip: which clip plays is recorded over time; nothing is sampled.
namespace UnityEngine
{
    public partial class AnimationClip : Object
    {
        public float length { get; set; } = 1f;
        public WrapMode wrapMode { get; set; }
    }

    public partial class Animation : Behaviour
    {
        string m_Playing;
        float m_StartTime;

        [field: SerializeField] public AnimationClip clip { get; set; }
        [field: SerializeField] public WrapMode wrapMode { get; set; }

        public bool isPlaying { get { return m_Playing != null && IsPlaying(m_Playing); } }

        public bool Play() { return clip != null && Play(clip.name); }

        public bool Play(string animation)
        {
            // Only the default clip's name can play here; Unity plays any clip that was added to
            // the component under that name.
            if (animation == null || clip == null || clip.name != animation) return false;
            m_Playing = animation;
            m_StartTime = Time.time;
            return true;
        }

        public void Stop() { m_Playing = null; }

        public bool IsPlaying(string name)
        {
            if (m_Playing == null || m_Playing != name) return false;
            var mode = wrapMode != WrapMode.Default ? wrapMode : clip.wrapMode;
            if (mode == WrapMode.Loop || mode == WrapMode.PingPong || mode == WrapMode.ClampForever) return true;
            if (Time.time - m_StartTime >= clip.length) { m_Playing = null; return false; }
            return true;
        }
    }
}
