// Stand-in for UnityEngine.ParticleSystem: play state, emitted count and module settings kept as state; no particles are simulated or drawn.
namespace UnityEngine
{
    public partial class ParticleSystem : Component
    {
        [System.Serializable]
        class State
        {
            public float duration = 5f;
            public bool loop = true;
            public MinMaxCurve startLifetime = 5f;
            public MinMaxGradient startColor = Color.white;
            public float simulationSpeed = 1f;
            public MinMaxCurve rateOverTime = 10f;
            public Vector3 shapeScale = Vector3.one;
            public bool colorOverLifetimeEnabled;
            public MinMaxGradient colorOverLifetime = Color.white;
        }

        [SerializeField] State m_State = new State();
        bool m_Playing, m_Emitting;
        float m_StartTime;

        public MainModule main { get { return new MainModule(m_State); } }
        public EmissionModule emission { get { return new EmissionModule(m_State); } }
        public ShapeModule shape { get { return new ShapeModule(m_State); } }
        public ColorOverLifetimeModule colorOverLifetime { get { return new ColorOverLifetimeModule(m_State); } }

        float Elapsed { get { return m_Playing ? (Time.time - m_StartTime) * m_State.simulationSpeed : 0f; } }

        /// <summary>A looping system plays until stopped; another one until its duration and its particles' lifetime have passed.</summary>
        public bool isPlaying
        {
            get
            {
                if (!m_Playing) return false;
                // No particles exist here, unlike Unity, which waits for the last particle to die.
                // A non-looping system counts as finished once the scaled elapsed time reaches the
                // duration plus the constant start lifetime. With the defaults that is 5 + 5 = 10,
                // so at a simulationSpeed of 2 it ends after 5 seconds of Time.time.
                if (!m_State.loop && Elapsed >= m_State.duration + m_State.startLifetime.constant) { m_Playing = false; m_Emitting = false; }
                return m_Playing;
            }
        }

        public bool isEmitting { get { return isPlaying && m_Emitting && (m_State.loop || Elapsed < m_State.duration); } }

        ParticleSystem[] Family(bool withChildren)
        {
            return withChildren ? GetComponentsInChildren<ParticleSystem>(true) : new[] { this };
        }

        public void Play() { Play(true); }

        public void Play(bool withChildren)
        {
            foreach (var ps in Family(withChildren))
            {
                if (!ps.m_Playing || !ps.m_Emitting) ps.m_StartTime = Time.time;
                ps.m_Playing = true;
                ps.m_Emitting = true;
            }
        }

        public void Stop() { Stop(true); }

        public void Stop(bool withChildren)
        {
            foreach (var ps in Family(withChildren))
            {
                ps.m_Emitting = false;
                ps.m_Playing = false;
            }
        }

        /// <summary>
        /// The count is ignored and no particle is made. Unity emits that many particles at once;
        /// here the call only starts the play clock if the system was stopped.
        /// </summary>
        public void Emit(int count)
        {
            if (!m_Playing) { m_Playing = true; m_StartTime = Time.time; }
        }

        public partial struct MinMaxCurve
        {
            public float constant { get; set; }
            public MinMaxCurve(float constant) : this() { this.constant = constant; }
            public static implicit operator MinMaxCurve(float constant) { return new MinMaxCurve(constant); }
        }

        public partial struct MinMaxGradient
        {
            public Color color { get; set; }
            public Gradient gradient { get; set; }
            public MinMaxGradient(Color color) : this() { this.color = color; }
            public MinMaxGradient(Gradient gradient) : this() { this.gradient = gradient; color = Color.white; }
            public static implicit operator MinMaxGradient(Color color) { return new MinMaxGradient(color); }
            public static implicit operator MinMaxGradient(Gradient gradient) { return new MinMaxGradient(gradient); }
        }

        public partial struct MainModule
        {
            readonly State s;
            internal MainModule(object state) { s = (State)state; }
            public float duration { get { return s.duration; } set { s.duration = value; } }
            public bool loop { get { return s.loop; } set { s.loop = value; } }
            public MinMaxCurve startLifetime { get { return s.startLifetime; } set { s.startLifetime = value; } }
            public MinMaxGradient startColor { get { return s.startColor; } set { s.startColor = value; } }
            public float simulationSpeed { get { return s.simulationSpeed; } set { s.simulationSpeed = value; } }
        }

        public partial struct EmissionModule
        {
            readonly State s;
            internal EmissionModule(object state) { s = (State)state; }
            public MinMaxCurve rateOverTime { get { return s.rateOverTime; } set { s.rateOverTime = value; } }
        }

        public partial struct ShapeModule
        {
            readonly State s;
            internal ShapeModule(object state) { s = (State)state; }
            public Vector3 scale { get { return s.shapeScale; } set { s.shapeScale = value; } }
        }

        public partial struct ColorOverLifetimeModule
        {
            readonly State s;
            internal ColorOverLifetimeModule(object state) { s = (State)state; }
            public bool enabled { get { return s.colorOverLifetimeEnabled; } set { s.colorOverLifetimeEnabled = value; } }
            public MinMaxGradient color { get { return s.colorOverLifetime; } set { s.colorOverLifetime = value; } }
        }
    }
}
