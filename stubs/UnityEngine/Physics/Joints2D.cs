// Stand-in for UnityEngine's 2D joints and effectors: settings kept as state; the physics step moves a TargetJoint2D's object to its target.
namespace UnityEngine
{
    public partial class Joint2D : Behaviour
    {
        [field: SerializeField] public bool enableCollision { get; set; }
        public Rigidbody2D attachedRigidbody { get { return GetComponent<Rigidbody2D>(); } }
    }

    public partial class AnchoredJoint2D : Joint2D
    {
        [field: SerializeField] public Vector2 anchor { get; set; }
        [field: SerializeField] public Vector2 connectedAnchor { get; set; }
    }

    public partial class TargetJoint2D : Joint2D
    {
        [field: SerializeField] public Vector2 anchor { get; set; }
        [field: SerializeField] public Vector2 target { get; set; }
        [field: SerializeField] public bool autoConfigureTarget { get; set; } = true;
        /// <summary>
        /// The step ignores dampingRatio and frequency. It moves the object straight onto the
        /// target and zeroes its velocity, unlike Unity, where the joint pulls like a damped
        /// spring.
        /// </summary>
        [field: SerializeField] public float dampingRatio { get; set; } = 0.7f;
        [field: SerializeField] public float frequency { get; set; } = 5f;
    }

    public partial class SpringJoint2D : AnchoredJoint2D
    {
        [field: SerializeField] public float distance { get; set; } = 1f;
        [field: SerializeField] public float dampingRatio { get; set; }
        [field: SerializeField] public float frequency { get; set; } = 1f;
    }

    public partial class Effector2D : Behaviour
    {
    }

    public partial class AreaEffector2D : Effector2D
    {
        [field: SerializeField] public float forceAngle { get; set; }
        [field: SerializeField] public float forceMagnitude { get; set; }
        [field: SerializeField] public float drag { get; set; }
        [field: SerializeField] public float angularDrag { get; set; }
    }

    public partial class PointEffector2D : Effector2D
    {
        [field: SerializeField] public float forceMagnitude { get; set; }
        [field: SerializeField] public float drag { get; set; }
        [field: SerializeField] public float angularDrag { get; set; }
    }
}
