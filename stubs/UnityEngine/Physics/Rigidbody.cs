// Stand-in for UnityEngine.Rigidbody and Rigidbody2D: body state kept; forces change the velocity, nothing is integrated or moved by itself.
namespace UnityEngine
{
    public enum ForceMode { Force = 0, Acceleration = 5, Impulse = 1, VelocityChange = 2 }

    public enum ForceMode2D { Force = 0, Impulse = 1 }

    public enum RigidbodyType2D { Dynamic = 0, Kinematic = 1, Static = 2 }

    public enum RigidbodyInterpolation { None = 0, Interpolate = 1, Extrapolate = 2 }

    public enum RigidbodyInterpolation2D { None = 0, Interpolate = 1, Extrapolate = 2 }

    public enum CollisionDetectionMode { Discrete = 0, Continuous = 1, ContinuousDynamic = 2, ContinuousSpeculative = 3 }

    public enum CollisionDetectionMode2D { None = 0, Discrete = 0, Continuous = 1 }

    public enum RigidbodySleepMode2D { NeverSleep = 0, StartAwake = 1, StartAsleep = 2 }

    [System.Flags]
    public enum RigidbodyConstraints
    {
        None = 0, FreezePositionX = 2, FreezePositionY = 4, FreezePositionZ = 8, FreezeRotationX = 16, FreezeRotationY = 32, FreezeRotationZ = 64,
        FreezePosition = 14, FreezeRotation = 112, FreezeAll = 126
    }

    [System.Flags]
    public enum RigidbodyConstraints2D { None = 0, FreezePositionX = 1, FreezePositionY = 2, FreezePosition = 3, FreezeRotation = 4, FreezeAll = 7 }

    public partial class Rigidbody : Component
    {
        bool m_Sleeping;

        public Vector3 velocity { get; set; }
        public Vector3 angularVelocity { get; set; }
        [field: SerializeField] public float mass { get; set; } = 1f;
        [field: SerializeField] public float drag { get; set; }
        [field: SerializeField] public float angularDrag { get; set; } = 0.05f;
        [field: SerializeField] public bool useGravity { get; set; } = true;
        [field: SerializeField] public bool isKinematic { get; set; }
        [field: SerializeField] public bool freezeRotation { get; set; }
        [field: SerializeField] public bool detectCollisions { get; set; } = true;
        [field: SerializeField] public float maxAngularVelocity { get; set; } = 7f;
        [field: SerializeField] public Vector3 centerOfMass { get; set; }
        [field: SerializeField] public RigidbodyConstraints constraints { get; set; }
        [field: SerializeField] public RigidbodyInterpolation interpolation { get; set; }
        [field: SerializeField] public CollisionDetectionMode collisionDetectionMode { get; set; }
        public Vector3 position { get { return transform.position; } set { transform.position = value; } }
        public Quaternion rotation { get { return transform.rotation; } set { transform.rotation = value; } }
        public Vector3 worldCenterOfMass { get { return transform.TransformPoint(centerOfMass); } }

        Vector3 DeltaV(Vector3 force, ForceMode mode)
        {
            float m = mass > 0f ? mass : 1f;
            switch (mode)
            {
                case ForceMode.Impulse: return force / m;
                case ForceMode.VelocityChange: return force;
                case ForceMode.Acceleration: return force * Time.fixedDeltaTime;
                default: return force / m * Time.fixedDeltaTime;
            }
        }

        public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force)
        {
            if (isKinematic) return;
            velocity += DeltaV(force, mode);
            m_Sleeping = false;
        }

        public void AddForce(float x, float y, float z, ForceMode mode = ForceMode.Force) { AddForce(new Vector3(x, y, z), mode); }

        public void AddRelativeForce(Vector3 force, ForceMode mode = ForceMode.Force) { AddForce(transform.TransformDirection(force), mode); }

        public void AddForceAtPosition(Vector3 force, Vector3 position, ForceMode mode = ForceMode.Force)
        {
            AddForce(force, mode);
            AddTorque(Vector3.Cross(position - worldCenterOfMass, force), mode);
        }

        public void AddTorque(Vector3 torque, ForceMode mode = ForceMode.Force)
        {
            if (isKinematic) return;
            angularVelocity += DeltaV(torque, mode);
        }

        public void AddTorque(float x, float y, float z, ForceMode mode = ForceMode.Force) { AddTorque(new Vector3(x, y, z), mode); }

        public void AddExplosionForce(float explosionForce, Vector3 explosionPosition, float explosionRadius, float upwardsModifier = 0f, ForceMode mode = ForceMode.Force)
        {
            Vector3 d = position - explosionPosition;
            if (explosionRadius > 0f && d.magnitude > explosionRadius) return;
            float k = explosionRadius > 0f ? 1f - d.magnitude / explosionRadius : 1f;
            AddForce((d.normalized + Vector3.up * upwardsModifier).normalized * explosionForce * k, mode);
        }

        public void MovePosition(Vector3 position) { transform.position = position; }
        public void MoveRotation(Quaternion rot) { transform.rotation = rot; }
        public void Sleep() { m_Sleeping = true; velocity = Vector3.zero; angularVelocity = Vector3.zero; }
        public void WakeUp() { m_Sleeping = false; }
        public bool IsSleeping() { return m_Sleeping; }
    }

    public partial class Rigidbody2D : Component
    {
        bool m_Sleeping;
        [SerializeField] RigidbodyType2D m_BodyType;

        public Vector2 velocity { get; set; }
        public float angularVelocity { get; set; }
        [field: SerializeField] public float mass { get; set; } = 1f;
        [field: SerializeField] public float drag { get; set; }
        [field: SerializeField] public float angularDrag { get; set; } = 0.05f;
        [field: SerializeField] public float gravityScale { get; set; } = 1f;
        [field: SerializeField] public float inertia { get; set; } = 1f;
        [field: SerializeField] public bool simulated { get; set; } = true;
        [field: SerializeField] public bool useAutoMass { get; set; }
        [field: SerializeField] public bool freezeRotation { get; set; }
        [field: SerializeField] public bool useFullKinematicContacts { get; set; }
        [field: SerializeField] public Vector2 centerOfMass { get; set; }
        [field: SerializeField] public RigidbodyConstraints2D constraints { get; set; }
        [field: SerializeField] public RigidbodyInterpolation2D interpolation { get; set; }
        [field: SerializeField] public CollisionDetectionMode2D collisionDetectionMode { get; set; }
        [field: SerializeField] public RigidbodySleepMode2D sleepMode { get; set; } = RigidbodySleepMode2D.StartAwake;
        [field: SerializeField] public PhysicsMaterial2D sharedMaterial { get; set; }

        public RigidbodyType2D bodyType
        {
            get { return m_BodyType; }
            set
            {
                m_BodyType = value;
                if (value == RigidbodyType2D.Static) { velocity = Vector2.zero; angularVelocity = 0f; }
            }
        }

        public bool isKinematic
        {
            get { return m_BodyType == RigidbodyType2D.Kinematic; }
            set { bodyType = value ? RigidbodyType2D.Kinematic : RigidbodyType2D.Dynamic; }
        }

        public Vector2 position { get { return transform.position; } set { var p = transform.position; transform.position = new Vector3(value.x, value.y, p.z); } }
        public float rotation { get { return transform.eulerAngles.z; } set { var e = transform.eulerAngles; transform.eulerAngles = new Vector3(e.x, e.y, value); } }
        public Vector2 worldCenterOfMass { get { return transform.TransformPoint(centerOfMass); } }

        bool Moves { get { return simulated && m_BodyType == RigidbodyType2D.Dynamic; } }

        public void AddForce(Vector2 force, ForceMode2D mode = ForceMode2D.Force)
        {
            if (!Moves) return;
            float m = mass > 0f ? mass : 1f;
            velocity += mode == ForceMode2D.Impulse ? force / m : force / m * Time.fixedDeltaTime;
            m_Sleeping = false;
        }

        public void AddRelativeForce(Vector2 relativeForce, ForceMode2D mode = ForceMode2D.Force) { AddForce(transform.TransformDirection(relativeForce), mode); }

        public void AddForceAtPosition(Vector2 force, Vector2 position, ForceMode2D mode = ForceMode2D.Force)
        {
            AddForce(force, mode);
            Vector2 r = position - worldCenterOfMass;
            AddTorque(r.x * force.y - r.y * force.x, mode);
        }

        public void AddTorque(float torque, ForceMode2D mode = ForceMode2D.Force)
        {
            if (!Moves) return;
            float i = inertia > 0f ? inertia : 1f;
            angularVelocity += (mode == ForceMode2D.Impulse ? torque / i : torque / i * Time.fixedDeltaTime) * Mathf.Rad2Deg;
        }

        public void MovePosition(Vector2 position) { this.position = position; }
        public void MoveRotation(float angle) { rotation = angle; }
        public void Sleep() { m_Sleeping = true; }
        public void WakeUp() { m_Sleeping = false; }
        public bool IsSleeping() { return m_Sleeping; }
        public bool IsAwake() { return !m_Sleeping; }
        public Vector2 GetPoint(Vector2 point) { return transform.InverseTransformPoint(point); }
        public Vector2 GetRelativePoint(Vector2 relativePoint) { return transform.TransformPoint(relativePoint); }
        public Vector2 GetPointVelocity(Vector2 point) { return velocity; }
    }
}
