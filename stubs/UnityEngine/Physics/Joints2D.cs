// Stand-in for UnityEngine's 2D joints and effectors: settings kept as state, nothing simulated.
namespace UnityEngine
{
    public enum EffectorSelection2D { Rigidbody = 0, Collider = 1 }

    public enum EffectorForceMode2D { Constant = 0, InverseLinear = 1, InverseSquared = 2 }

    public partial class Joint2D : Behaviour
    {
        [field: SerializeField] public Rigidbody2D connectedBody { get; set; }
        [field: SerializeField] public bool enableCollision { get; set; }
        [field: SerializeField] public float breakForce { get; set; } = Mathf.Infinity;
        [field: SerializeField] public float breakTorque { get; set; } = Mathf.Infinity;
        public Rigidbody2D attachedRigidbody { get { return GetComponent<Rigidbody2D>(); } }
    }

    public partial class AnchoredJoint2D : Joint2D
    {
        [field: SerializeField] public Vector2 anchor { get; set; }
        [field: SerializeField] public Vector2 connectedAnchor { get; set; }
        [field: SerializeField] public bool autoConfigureConnectedAnchor { get; set; } = true;
    }

    public partial class TargetJoint2D : Joint2D
    {
        [field: SerializeField] public Vector2 anchor { get; set; }
        [field: SerializeField] public Vector2 target { get; set; }
        [field: SerializeField] public bool autoConfigureTarget { get; set; } = true;
        [field: SerializeField] public float maxForce { get; set; } = 1000f;
        [field: SerializeField] public float dampingRatio { get; set; } = 0.7f;
        [field: SerializeField] public float frequency { get; set; } = 5f;
    }

    public partial class SpringJoint2D : AnchoredJoint2D
    {
        [field: SerializeField] public bool autoConfigureDistance { get; set; } = true;
        [field: SerializeField] public float distance { get; set; } = 1f;
        [field: SerializeField] public float dampingRatio { get; set; }
        [field: SerializeField] public float frequency { get; set; } = 1f;
    }

    public partial class Effector2D : Behaviour
    {
        [field: SerializeField] public bool useColliderMask { get; set; }
        [field: SerializeField] public int colliderMask { get; set; } = -1;
    }

    public partial class AreaEffector2D : Effector2D
    {
        [field: SerializeField] public float forceAngle { get; set; }
        [field: SerializeField] public bool useGlobalAngle { get; set; }
        [field: SerializeField] public float forceMagnitude { get; set; }
        [field: SerializeField] public float forceVariation { get; set; }
        [field: SerializeField] public float drag { get; set; }
        [field: SerializeField] public float angularDrag { get; set; }
        [field: SerializeField] public EffectorSelection2D forceTarget { get; set; }
    }

    public partial class PointEffector2D : Effector2D
    {
        [field: SerializeField] public float forceMagnitude { get; set; }
        [field: SerializeField] public float forceVariation { get; set; }
        [field: SerializeField] public float distanceScale { get; set; } = 1f;
        [field: SerializeField] public float drag { get; set; }
        [field: SerializeField] public float angularDrag { get; set; }
        [field: SerializeField] public EffectorSelection2D forceSource { get; set; }
        [field: SerializeField] public EffectorSelection2D forceTarget { get; set; }
        [field: SerializeField] public EffectorForceMode2D forceMode { get; set; }
    }
}
