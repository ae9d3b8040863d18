// Stand-in for UnityEngine.AudioSource: keeps play state and position over unscaled time (no audio output).
namespace UnityEngine
{
    public partial class AudioSource : Behaviour
    {
        [SerializeField] AudioClip m_Clip;
        bool m_Playing;
        bool m_Paused;
        float m_StartTime;
        float m_PausedAt;

        public float volume = 1f;
        public float pitch = 1f;
        public bool loop;
        public bool mute;
        public bool playOnAwake = true;
        public float maxDistance = 500f;

        /// <summary>The clip last passed to PlayOneShot (for the host and tests to read back).</summary>
        public AudioClip lastOneShotClip { get; private set; }

        public AudioClip clip
        {
            get { return m_Clip; }
            set { m_Clip = value; if (m_Playing) Stop(); }
        }

        static float Now { get { return Time.unscaledTime; } }

        float Elapsed
        {
            get
            {
                if (!m_Playing) return 0f;
                float t = (m_Paused ? m_PausedAt : Now) - m_StartTime;
                return t * Mathf.Abs(pitch);
            }
        }

        public bool isPlaying
        {
            get
            {
                if (!m_Playing || m_Paused) return false;
                if (loop) return m_Clip != null;
                if (m_Clip == null || Elapsed >= m_Clip.length) { m_Playing = false; return false; }
                return true;
            }
        }

        public float time
        {
            get
            {
                if (!m_Playing || m_Clip == null || m_Clip.length <= 0f) return 0f;
                float e = Elapsed;
                return loop ? e % m_Clip.length : Mathf.Min(e, m_Clip.length);
            }
            set
            {
                float p = Mathf.Abs(pitch) > 0f ? Mathf.Abs(pitch) : 1f;
                m_StartTime = (m_Paused ? m_PausedAt : Now) - value / p;
            }
        }

        public int timeSamples
        {
            get { return m_Clip != null ? (int)(time * m_Clip.frequency) : 0; }
            set { if (m_Clip != null) time = (float)value / m_Clip.frequency; }
        }

        public void Play()
        {
            m_Playing = true;
            m_Paused = false;
            m_StartTime = Now;
        }

        public void PlayDelayed(float delay)
        {
            Play();
            m_StartTime = Now + delay;
        }

        public void PlayOneShot(AudioClip clip) { PlayOneShot(clip, 1f); }

        /// <summary>
        /// The clip is only recorded and volumeScale is ignored; Unity plays the clip once, layered
        /// over whatever the source is playing.
        /// </summary>
        public void PlayOneShot(AudioClip clip, float volumeScale)
        {
            lastOneShotClip = clip;
        }

        public void Stop()
        {
            m_Playing = false;
            m_Paused = false;
        }

        public void Pause()
        {
            if (m_Playing && !m_Paused)
            {
                m_Paused = true;
                m_PausedAt = Now;
            }
        }

        public void UnPause()
        {
            if (m_Playing && m_Paused)
            {
                m_StartTime += Now - m_PausedAt;
                m_Paused = false;
            }
        }

        /// <summary>
        /// Nothing happens here; Unity creates a temporary object with an AudioSource that plays
        /// the clip at that position and then destroys itself.
        /// </summary>
        public static void PlayClipAtPoint(AudioClip clip, Vector3 position, float volume) { }
    }

}
