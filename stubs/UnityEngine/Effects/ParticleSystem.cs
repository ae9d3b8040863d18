// Stand-in for UnityEngine.ParticleSystem: play state, emitted count and module settings kept as state; no particles are simulated or drawn.
using System.Linq;

namespace UnityEngine
{
    public enum ParticleSystemStopBehavior { StopEmittingAndClear = 0, StopEmitting = 1 }

    public enum ParticleSystemSimulationSpace { Local = 0, World = 1, Custom = 2 }

    public enum ParticleSystemScalingMode { Hierarchy = 0, Local = 1, Shape = 2 }

    public enum ParticleSystemStopAction { None = 0, Disable = 1, Destroy = 2, Callback = 3 }

    public enum ParticleSystemCurveMode { Constant = 0, Curve = 1, TwoCurves = 2, TwoConstants = 3 }

    public enum ParticleSystemGradientMode { Color = 0, Gradient = 1, TwoColors = 2, TwoGradients = 3, RandomColor = 4 }

    public enum ParticleSystemShapeType { Sphere = 0, Hemisphere = 2, Cone = 4, Box = 5, Mesh = 6, Circle = 10, SingleSidedEdge = 12, Rectangle = 18 }

    public partial class ParticleSystem : Component
    {
        [System.Serializable]
        class State
        {
            public float duration = 5f;
            public bool loop = true;
            public bool playOnAwake = true;
            public MinMaxCurve startLifetime = 5f;
            public MinMaxCurve startSpeed = 5f;
            public MinMaxCurve startSize = 1f;
            public MinMaxCurve startRotation = 0f;
            public MinMaxCurve startDelay = 0f;
            public MinMaxCurve gravityModifier = 0f;
            public MinMaxGradient startColor = Color.white;
            public float simulationSpeed = 1f;
            public int maxParticles = 1000;
            public ParticleSystemSimulationSpace simulationSpace;
            public ParticleSystemScalingMode scalingMode = ParticleSystemScalingMode.Local;
            public ParticleSystemStopAction stopAction;
            public bool emissionEnabled = true;
            public MinMaxCurve rateOverTime = 10f;
            public MinMaxCurve rateOverDistance = 0f;
            public bool shapeEnabled = true;
            public ParticleSystemShapeType shapeType = ParticleSystemShapeType.Cone;
            public float radius = 1f;
            public float angle = 25f;
            public Vector3 shapeScale = Vector3.one;
            public Vector3 shapePosition;
            public Vector3 shapeRotation;
            public bool colorOverLifetimeEnabled;
            public MinMaxGradient colorOverLifetime = Color.white;
        }

        [SerializeField] State m_State = new State();
        bool m_Playing, m_Paused, m_Emitting;
        float m_StartTime, m_PausedAt;
        int m_Emitted;

        public MainModule main { get { return new MainModule(m_State); } }
        public EmissionModule emission { get { return new EmissionModule(m_State); } }
        public ShapeModule shape { get { return new ShapeModule(m_State); } }
        public ColorOverLifetimeModule colorOverLifetime { get { return new ColorOverLifetimeModule(m_State); } }

        float Elapsed { get { return m_Playing ? ((m_Paused ? m_PausedAt : Time.time) - m_StartTime) * m_State.simulationSpeed : 0f; } }

        float MaxLifetime { get { return m_State.startLifetime.constantMax; } }

        public bool isPlaying
        {
            get
            {
                if (!m_Playing || m_Paused) return false;
                if (!m_State.loop && Elapsed >= m_State.duration + MaxLifetime) { m_Playing = false; m_Emitting = false; }
                return m_Playing;
            }
        }

        public bool isEmitting { get { return isPlaying && m_Emitting && (m_State.loop || Elapsed < m_State.duration); } }
        public bool isStopped { get { return !m_Playing && !m_Paused; } }
        public bool isPaused { get { return m_Paused; } }
        public int particleCount { get { return isPlaying || m_Paused ? Mathf.Min(m_Emitted, m_State.maxParticles) : 0; } }

        public float time
        {
            get { float e = Elapsed; return m_State.loop && m_State.duration > 0f ? e % m_State.duration : Mathf.Min(e, m_State.duration); }
            set { m_StartTime = Time.time - value / Mathf.Max(1e-6f, m_State.simulationSpeed); }
        }

        ParticleSystem[] Family(bool withChildren)
        {
            return withChildren ? GetComponentsInChildren<ParticleSystem>(true) : new[] { this };
        }

        public void Play() { Play(true); }

        public void Play(bool withChildren)
        {
            foreach (var ps in Family(withChildren))
            {
                if (ps.m_Paused) { ps.m_StartTime += Time.time - ps.m_PausedAt; ps.m_Paused = false; }
                else if (!ps.m_Playing || !ps.m_Emitting) { ps.m_StartTime = Time.time; }
                ps.m_Playing = true;
                ps.m_Emitting = true;
            }
        }

        public void Stop() { Stop(true, ParticleSystemStopBehavior.StopEmitting); }

        public void Stop(bool withChildren) { Stop(withChildren, ParticleSystemStopBehavior.StopEmitting); }

        public void Stop(bool withChildren, ParticleSystemStopBehavior stopBehavior)
        {
            foreach (var ps in Family(withChildren))
            {
                ps.m_Emitting = false;
                ps.m_Paused = false;
                ps.m_Playing = false;
                if (stopBehavior == ParticleSystemStopBehavior.StopEmittingAndClear) ps.m_Emitted = 0;
            }
        }

        public void Pause() { Pause(true); }

        public void Pause(bool withChildren)
        {
            foreach (var ps in Family(withChildren))
                if (ps.m_Playing && !ps.m_Paused) { ps.m_Paused = true; ps.m_PausedAt = Time.time; }
        }

        public void Clear() { Clear(true); }

        public void Clear(bool withChildren) { foreach (var ps in Family(withChildren)) ps.m_Emitted = 0; }

        public bool IsAlive() { return IsAlive(true); }

        public bool IsAlive(bool withChildren) { return Family(withChildren).Any(ps => ps.isPlaying || ps.m_Paused); }

        public void Emit(int count)
        {
            m_Emitted += count;
            if (!m_Playing) { m_Playing = true; m_StartTime = Time.time; }
        }

        public void Simulate(float t, bool withChildren = true, bool restart = true, bool fixedTimeStep = true)
        {
            foreach (var ps in Family(withChildren))
            {
                ps.m_Playing = true;
                ps.m_Paused = true;
                ps.m_PausedAt = Time.time;
                ps.m_StartTime = (restart ? Time.time : ps.m_StartTime) - t / Mathf.Max(1e-6f, ps.m_State.simulationSpeed);
            }
        }

        public partial struct MinMaxCurve
        {
            public ParticleSystemCurveMode mode { get; set; }
            public float constant { get { return constantMax; } set { constantMin = value; constantMax = value; } }
            public float constantMin { get; set; }
            public float constantMax { get; set; }
            public float curveMultiplier { get; set; }
            public AnimationCurve curve { get; set; }

            public MinMaxCurve(float constant) : this() { mode = ParticleSystemCurveMode.Constant; constantMin = constant; constantMax = constant; curveMultiplier = 1f; }
            public MinMaxCurve(float min, float max) : this() { mode = ParticleSystemCurveMode.TwoConstants; constantMin = min; constantMax = max; curveMultiplier = 1f; }
            public MinMaxCurve(float multiplier, AnimationCurve curve) : this() { mode = ParticleSystemCurveMode.Curve; curveMultiplier = multiplier; this.curve = curve; constantMax = multiplier; }

            public float Evaluate(float time) { return Evaluate(time, 1f); }

            public float Evaluate(float time, float lerpFactor)
            {
                if (mode == ParticleSystemCurveMode.Curve && curve != null) return curve.Evaluate(time) * curveMultiplier;
                return Mathf.Lerp(constantMin, constantMax, lerpFactor);
            }

            public static implicit operator MinMaxCurve(float constant) { return new MinMaxCurve(constant); }
        }

        public partial struct MinMaxGradient
        {
            public ParticleSystemGradientMode mode { get; set; }
            public Color color { get { return colorMax; } set { colorMin = value; colorMax = value; } }
            public Color colorMin { get; set; }
            public Color colorMax { get; set; }
            public Gradient gradient { get; set; }

            public MinMaxGradient(Color color) : this() { mode = ParticleSystemGradientMode.Color; colorMin = color; colorMax = color; }
            public MinMaxGradient(Color min, Color max) : this() { mode = ParticleSystemGradientMode.TwoColors; colorMin = min; colorMax = max; }
            public MinMaxGradient(Gradient gradient) : this() { mode = ParticleSystemGradientMode.Gradient; this.gradient = gradient; colorMin = colorMax = Color.white; }

            public Color Evaluate(float time) { return mode == ParticleSystemGradientMode.Gradient && gradient != null ? gradient.Evaluate(time) : Color.Lerp(colorMin, colorMax, time); }

            public static implicit operator MinMaxGradient(Color color) { return new MinMaxGradient(color); }
            public static implicit operator MinMaxGradient(Gradient gradient) { return new MinMaxGradient(gradient); }
        }

        public partial struct MainModule
        {
            readonly State s;
            internal MainModule(object state) { s = (State)state; }
            public float duration { get { return s.duration; } set { s.duration = value; } }
            public bool loop { get { return s.loop; } set { s.loop = value; } }
            public bool playOnAwake { get { return s.playOnAwake; } set { s.playOnAwake = value; } }
            public MinMaxCurve startLifetime { get { return s.startLifetime; } set { s.startLifetime = value; } }
            public float startLifetimeMultiplier { get { return s.startLifetime.constantMax; } set { s.startLifetime = value; } }
            public MinMaxCurve startSpeed { get { return s.startSpeed; } set { s.startSpeed = value; } }
            public float startSpeedMultiplier { get { return s.startSpeed.constantMax; } set { s.startSpeed = value; } }
            public MinMaxCurve startSize { get { return s.startSize; } set { s.startSize = value; } }
            public float startSizeMultiplier { get { return s.startSize.constantMax; } set { s.startSize = value; } }
            public MinMaxCurve startRotation { get { return s.startRotation; } set { s.startRotation = value; } }
            public MinMaxCurve startDelay { get { return s.startDelay; } set { s.startDelay = value; } }
            public MinMaxCurve gravityModifier { get { return s.gravityModifier; } set { s.gravityModifier = value; } }
            public MinMaxGradient startColor { get { return s.startColor; } set { s.startColor = value; } }
            public float simulationSpeed { get { return s.simulationSpeed; } set { s.simulationSpeed = value; } }
            public int maxParticles { get { return s.maxParticles; } set { s.maxParticles = value; } }
            public ParticleSystemSimulationSpace simulationSpace { get { return s.simulationSpace; } set { s.simulationSpace = value; } }
            public ParticleSystemScalingMode scalingMode { get { return s.scalingMode; } set { s.scalingMode = value; } }
            public ParticleSystemStopAction stopAction { get { return s.stopAction; } set { s.stopAction = value; } }
        }

        public partial struct EmissionModule
        {
            readonly State s;
            internal EmissionModule(object state) { s = (State)state; }
            public bool enabled { get { return s.emissionEnabled; } set { s.emissionEnabled = value; } }
            public MinMaxCurve rateOverTime { get { return s.rateOverTime; } set { s.rateOverTime = value; } }
            public float rateOverTimeMultiplier { get { return s.rateOverTime.constantMax; } set { s.rateOverTime = value; } }
            public MinMaxCurve rateOverDistance { get { return s.rateOverDistance; } set { s.rateOverDistance = value; } }
        }

        public partial struct ShapeModule
        {
            readonly State s;
            internal ShapeModule(object state) { s = (State)state; }
            public bool enabled { get { return s.shapeEnabled; } set { s.shapeEnabled = value; } }
            public ParticleSystemShapeType shapeType { get { return s.shapeType; } set { s.shapeType = value; } }
            public float radius { get { return s.radius; } set { s.radius = value; } }
            public float angle { get { return s.angle; } set { s.angle = value; } }
            public Vector3 scale { get { return s.shapeScale; } set { s.shapeScale = value; } }
            public Vector3 position { get { return s.shapePosition; } set { s.shapePosition = value; } }
            public Vector3 rotation { get { return s.shapeRotation; } set { s.shapeRotation = value; } }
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
