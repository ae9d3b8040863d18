// Stand-in for UnityEngine's 2D joints and effectors: settings kept as state, nothing simulated.
namespace UnityEngine
{
    public enum EffectorSelection2D { Rigidbody = 0, Collider = 1 }

    public enum EffectorForceMode2D { Constant = 0, InverseLinear = 1, InverseSquared = 2 }

    public partial class Joint2D : Behaviour
    {
        public Rigidbody2D connectedBody { get; set; }
        public bool enableCollision { get; set; }
        public float breakForce { get; set; } = Mathf.Infinity;
        public float breakTorque { get; set; } = Mathf.Infinity;
        public Rigidbody2D attachedRigidbody { get { return GetComponent<Rigidbody2D>(); } }
    }

    public partial class AnchoredJoint2D : Joint2D
    {
        public Vector2 anchor { get; set; }
        public Vector2 connectedAnchor { get; set; }
        public bool autoConfigureConnectedAnchor { get; set; } = true;
    }

    public partial class TargetJoint2D : Joint2D
    {
        public Vector2 anchor { get; set; }
        public Vector2 target { get; set; }
        public bool autoConfigureTarget { get; set; } = true;
        public float maxForce { get; set; } = 1000f;
        public float dampingRatio { get; set; } = 0.7f;
        public float frequency { get; set; } = 5f;
    }

    public partial class SpringJoint2D : AnchoredJoint2D
    {
        public bool autoConfigureDistance { get; set; } = true;
        public float distance { get; set; } = 1f;
        public float dampingRatio { get; set; }
        public float frequency { get; set; } = 1f;
    }

    public partial class Effector2D : Behaviour
    {
        public bool useColliderMask { get; set; }
        public int colliderMask { get; set; } = -1;
    }

    public partial class AreaEffector2D : Effector2D
    {
        public float forceAngle { get; set; }
        public bool useGlobalAngle { get; set; }
        public float forceMagnitude { get; set; }
        public float forceVariation { get; set; }
        public float drag { get; set; }
        public float angularDrag { get; set; }
        public EffectorSelection2D forceTarget { get; set; }
    }

    public partial class PointEffector2D : Effector2D
    {
        public float forceMagnitude { get; set; }
        public float forceVariation { get; set; }
        public float distanceScale { get; set; } = 1f;
        public float drag { get; set; }
        public float angularDrag { get; set; }
        public EffectorSelection2D forceSource { get; set; }
        public EffectorSelection2D forceTarget { get; set; }
        public EffectorForceMode2D forceMode { get; set; }
    }
}
