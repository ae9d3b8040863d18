// Stand-in for UnityEngine.Rigidbody and Rigidbody2D: body state kept; forces change the velocity, which the physics step (PhysicsStep.cs) moves them by.
namespace UnityEngine
{
    public enum ForceMode { Force = 0, Acceleration = 5, Impulse = 1, VelocityChange = 2 }

    public enum ForceMode2D { Force = 0, Impulse = 1 }

    public enum RigidbodyType2D { Dynamic = 0, Kinematic = 1, Static = 2 }

    public partial class Rigidbody : Component
    {
        public Vector3 velocity { get; set; }
        public Vector3 angularVelocity { get; set; }
        [field: SerializeField] public float mass { get; set; } = 1f;
        [field: SerializeField] public float drag { get; set; }
        [field: SerializeField] public bool useGravity { get; set; } = true;
        [field: SerializeField] public bool isKinematic { get; set; }
        [field: SerializeField] public Vector3 centerOfMass { get; set; }
        public Vector3 position { get { return transform.position; } set { transform.position = value; } }
        public Quaternion rotation { get { return transform.rotation; } set { transform.rotation = value; } }
        public Vector3 worldCenterOfMass { get { return transform.TransformPoint(centerOfMass); } }

        /// <summary>
        /// Torque also goes through this mass-based conversion, whereas Unity turns torque into
        /// spin through the inertia tensor, so spin rates here differ from Unity's for the same
        /// torque.
        /// </summary>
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
            // Velocity changes at once here; in Unity, Force and Acceleration are applied only
            // during the next physics step, so velocity read right after AddForce differs.
            velocity += DeltaV(force, mode);
        }

        public void AddForce(float x, float y, float z, ForceMode mode = ForceMode.Force) { AddForce(new Vector3(x, y, z), mode); }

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
            // Unity's upwardsModifier shifts the apparent explosion point downwards; this stub
            // instead adds it to the push direction.
            AddForce((d.normalized + Vector3.up * upwardsModifier).normalized * explosionForce * k, mode);
        }
    }

    public partial class Rigidbody2D : Component
    {
        [SerializeField] RigidbodyType2D m_BodyType;

        public Vector2 velocity { get; set; }
        public float angularVelocity { get; set; }
        [field: SerializeField] public float mass { get; set; } = 1f;
        [field: SerializeField] public float drag { get; set; }
        [field: SerializeField] public float gravityScale { get; set; } = 1f;
        [field: SerializeField] public bool simulated { get; set; } = true;
        [field: SerializeField] public Vector2 centerOfMass { get; set; }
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
        }

        public void AddForceAtPosition(Vector2 force, Vector2 position, ForceMode2D mode = ForceMode2D.Force)
        {
            AddForce(force, mode);
            Vector2 r = position - worldCenterOfMass;
            AddTorque(r.x * force.y - r.y * force.x, mode);
        }

        public void AddTorque(float torque, ForceMode2D mode = ForceMode2D.Force)
        {
            if (!Moves) return;
            // Torque is not divided by the body's inertia as it is in Unity, so only the Rad2Deg
            // conversion links it to angularVelocity.
            angularVelocity += (mode == ForceMode2D.Impulse ? torque : torque * Time.fixedDeltaTime) * Mathf.Rad2Deg;
        }
    }
}
