// Stand-in for UnityEngine.Collision/Collision2D and contact points: plain data that the physics step (PhysicsStep.cs) fills before calling a collision handler.
namespace UnityEngine
{
    public partial struct ContactPoint
    {
        public Vector3 point { get; set; }
        public Vector3 normal { get; set; }
    }

    public partial struct ContactPoint2D
    {
        public Vector2 point { get; set; }
        public Vector2 normal { get; set; }
        public Collider2D collider { get; set; }
        public Rigidbody2D rigidbody { get { return collider != null ? collider.attachedRigidbody : null; } }
    }

    public partial class Collision
    {
        public Collider collider { get; set; }
        public Vector3 impulse { get; set; }
        public ContactPoint[] contacts { get; set; } = new ContactPoint[0];
        public Rigidbody rigidbody { get { return collider != null ? collider.attachedRigidbody : null; } }
        // as in Unity: the object of the attached rigidbody when there is one, else the collider's
        public Transform transform { get { return gameObject != null ? gameObject.transform : null; } }
        public GameObject gameObject { get { return rigidbody != null ? rigidbody.gameObject : collider != null ? collider.gameObject : null; } }
    }

    public partial class Collision2D
    {
        public Collider2D collider { get; set; }
        public bool enabled { get; set; } = true;
        public ContactPoint2D[] contacts { get; set; } = new ContactPoint2D[0];
        public Rigidbody2D rigidbody { get { return collider != null ? collider.attachedRigidbody : null; } }
        // as in Unity: the object of the attached rigidbody when there is one, else the collider's
        public Transform transform { get { return gameObject != null ? gameObject.transform : null; } }
        public GameObject gameObject { get { return rigidbody != null ? rigidbody.gameObject : collider != null ? collider.gameObject : null; } }
    }
}
