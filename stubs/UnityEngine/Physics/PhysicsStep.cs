// Stand-in for the Unity physics step: target joints pull their bodies, bodies move by velocity and gravity, colliders that begin or stop overlapping get the trigger and collision messages; a dynamic body touching a solid collider is pushed out and bounces by its materials.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public partial class Collider { public Collider() { PhysicsStep.colliders.Add(this); } }
    public partial class Collider2D { public Collider2D() { PhysicsStep.colliders.Add(this); } }
    public partial class Rigidbody { public Rigidbody() { PhysicsStep.bodies.Add(this); } }
    public partial class Rigidbody2D { public Rigidbody2D() { PhysicsStep.bodies.Add(this); } }
    public partial class TargetJoint2D { public TargetJoint2D() { PhysicsStep.joints.Add(this); } }

    internal static class PhysicsStep
    {
        internal static readonly List<Component> colliders = new List<Component>();
        internal static readonly List<Component> bodies = new List<Component>();
        internal static readonly List<TargetJoint2D> joints = new List<TargetJoint2D>();
        static readonly Dictionary<Component, (Vector3, Quaternion)> poses = new Dictionary<Component, (Vector3, Quaternion)>();
        static readonly List<(Component, Component)> touching = new List<(Component, Component)>();

        internal static void Reset() { poses.Clear(); touching.Clear(); }

        /// <summary>One fixed step, after FixedUpdate: joints, then bodies, then the messages of contacts begun or ended.</summary>
        internal static void Run(float dt)
        {
            colliders.RemoveAll(c => c.destroyed);
            joints.RemoveAll(j => j.destroyed);
            foreach (var b in bodies.Where(b => b.destroyed)) poses.Remove(b);
            bodies.RemoveAll(b => b.destroyed);
            if (bodies.Count == 0 && joints.Count == 0 && touching.Count == 0) return;

            foreach (var j in joints.ToList())
            {
                if (!j.isActiveAndEnabled) continue;
                j.transform.position += (Vector3)(j.target - (Vector2)j.transform.TransformPoint(j.anchor));
                if (j.attachedRigidbody != null) j.attachedRigidbody.velocity = Vector2.zero;
            }

            var moved = new HashSet<Component>();
            foreach (var b in bodies.ToList())
            {
                if (!b.gameObject.activeInHierarchy) continue;
                // Only dynamic 2D bodies move by velocity, so a kinematic Rigidbody2D keeps still
                // here, unlike Unity, where it moves by its velocity. Drag is not applied to
                // either kind of body, and a 3D body's angular velocity does not turn it.
                if (b is Rigidbody2D r2 && r2.simulated && r2.bodyType == RigidbodyType2D.Dynamic)
                {
                    r2.velocity += Physics2D.gravity * r2.gravityScale * dt;
                    r2.position += r2.velocity * dt;
                    if (r2.angularVelocity != 0f) r2.rotation += r2.angularVelocity * dt;
                }
                else if (b is Rigidbody r && !r.isKinematic)
                {
                    if (r.useGravity) r.velocity += Physics.gravity * dt;
                    r.position += r.velocity * dt;
                }
                var pose = (b.transform.position, b.transform.rotation);
                if (!poses.TryGetValue(b, out var old) || old != pose) moved.Add(b);
                poses[b] = pose;
            }

            // A contact that lasts only gets the collision response again. No Stay message is
            // sent, unlike Unity, which sends OnTriggerStay and OnCollisionStay each step.
            foreach (var pair in touching.ToList())
                if (!Usable(pair.Item1) || !Usable(pair.Item2) || !Overlaps(pair.Item1, pair.Item2))
                {
                    touching.Remove(pair);
                    Send(pair.Item1, pair.Item2, "Exit");
                }
                else Respond(pair.Item1, pair.Item2);
            if (moved.Count == 0) return;

            var all = colliders.Where(Usable).Select(c => (c, Body(c))).ToList();
            for (int i = 0; i < all.Count; i++)
            {
                var (a, ra) = all[i];
                if (ra == null || !moved.Contains(ra)) continue;
                for (int k = 0; k < all.Count; k++)
                {
                    var (b, rb) = all[k];
                    if (k == i || rb == ra || (k < i && rb != null && moved.Contains(rb))) continue;
                    if (!Pairs(a, ra, b, rb) || touching.Contains((a, b)) || touching.Contains((b, a)) || !Overlaps(a, b)) continue;
                    touching.Add((a, b));
                    Respond(a, b);
                    Send(a, b, "Enter");
                }
            }
        }

        /// <summary>
        /// The collision response, before the messages: the first dynamic body of a solid contact is pushed out along the
        /// contact's normal (to a skin's depth, so that the contact lasts while it rests) and the normal part of its velocity
        /// toward the other is reflected by the bounciness (2D: the larger of the two; 3D: their average; 0 without a material).
        /// </summary>
        static void Respond(Component a, Component b)
        {
            if (Trigger(a) || Trigger(b)) return;
            Component ra = Body(a), rb = Body(b);
            // Only one body is pushed and bounced. When both are dynamic, the other keeps its
            // position and velocity, unlike Unity, which resolves both.
            if (ra == null || !Dynamic(ra)) { if (rb == null || !Dynamic(rb)) return; (a, b, ra) = (b, a, rb); }
            Contact(a, b, out var point, out var normal);
            Vector3 c = a is Collider a3 ? a3.bounds.center : ((Collider2D)a).bounds.center;
            float depth = Vector3.Dot(point - c, normal) + Reach(a, c, normal) - 0.005f;
            if (depth > 0f) ra.transform.position += normal * depth;
            float bounce = a is Collider c3 ? (Bounciness(c3.sharedMaterial) + Bounciness(((Collider)b).sharedMaterial)) / 2f
                : Mathf.Max(Bounciness(((Collider2D)a).sharedMaterial ?? ((Rigidbody2D)ra).sharedMaterial), Bounciness(((Collider2D)b).sharedMaterial ?? ((Collider2D)b).attachedRigidbody?.sharedMaterial));
            if (ra is Rigidbody r && Vector3.Dot(r.velocity, normal) < 0f) r.velocity -= normal * (1f + bounce) * Vector3.Dot(r.velocity, normal);
            if (ra is Rigidbody2D r2 && Vector2.Dot(r2.velocity, normal) < 0f) r2.velocity -= (Vector2)normal * (1f + bounce) * Vector2.Dot(r2.velocity, normal);
        }

        static float Bounciness(Object material) { return material is PhysicsMaterial2D m2 ? m2.bounciness : material is PhysicMaterial m3 ? m3.bounciness : 0f; }

        /// <summary>How far the collider reaches from its centre against the normal.</summary>
        static float Reach(Component c, Vector3 centre, Vector3 n)
        {
            if (c is Collider c3) { var e = c3.bounds.extents; return Mathf.Abs(n.x) * e.x + Mathf.Abs(n.y) * e.y + Mathf.Abs(n.z) * e.z; }
            if (c is CircleCollider2D circle) return circle.WorldRadius;
            var c2 = (Collider2D)c;
            return c2.WorldPolygon().Max(v => Vector2.Dot((Vector2)centre - v, n)) + c2.EdgeRadius;
        }

        static bool Usable(Component c)
        {
            if (c.destroyed || !c.gameObject.activeInHierarchy) return false;
            if (c is Collider c3) return c3.enabled;
            var c2 = (Collider2D)c;
            return c2.enabled && (c2.attachedRigidbody == null || c2.attachedRigidbody.simulated);
        }

        static Component Body(Component c) { return c is Collider c3 ? (Component)c3.attachedRigidbody : ((Collider2D)c).attachedRigidbody; }

        static bool Dynamic(Component body) { return body is Rigidbody r ? !r.isKinematic : body is Rigidbody2D r2 && r2.bodyType == RigidbodyType2D.Dynamic; }

        static bool Trigger(Component c) { return c is Collider c3 ? c3.isTrigger : ((Collider2D)c).isTrigger; }

        /// <summary>Same kind of collider, layers not ignored, and a trigger, or a dynamic body for a collision.</summary>
        static bool Pairs(Component a, Component ra, Component b, Component rb)
        {
            if ((a is Collider) != (b is Collider)) return false;
            if (a is Collider2D && Physics2D.IgnoresLayers(a.gameObject.layer, b.gameObject.layer)) return false;
            return Trigger(a) || Trigger(b) || Dynamic(ra) || (rb != null && Dynamic(rb));
        }

        static bool Overlaps(Component a, Component b)
        {
            // 3D colliders overlap by their axis-aligned world bounds, not their shapes, unlike
            // Unity.
            if (a is Collider a3) return a3.bounds.Intersects(((Collider)b).bounds);
            var a2 = (Collider2D)a;
            var b2 = (Collider2D)b;
            if (a2 is CircleCollider2D ca) return b2.DistanceTo(ca.Center) <= ca.WorldRadius;
            if (b2 is CircleCollider2D cb) return a2.DistanceTo(cb.Center) <= cb.WorldRadius;
            Bounds ba = a2.bounds, bb = b2.bounds;
            if (ba.min.x > bb.max.x || bb.min.x > ba.max.x || ba.min.y > bb.max.y || bb.min.y > ba.max.y) return false;
            Vector2[] pa = a2.WorldPolygon(), pb = b2.WorldPolygon();
            if (pa == null || pb == null || pa.Length == 0 || pb.Length == 0) return false;
            if (pa.Any(p => b2.DistanceTo(p) <= a2.EdgeRadius) || pb.Any(p => a2.DistanceTo(p) <= b2.EdgeRadius)) return true;
            for (int i = 0; i < (a2.Closed ? pa.Length : pa.Length - 1); i++)
                for (int k = 0; k < (b2.Closed ? pb.Length : pb.Length - 1); k++)
                    if (Cross(pa[i], pa[(i + 1) % pa.Length], pb[k], pb[(k + 1) % pb.Length])) return true;
            return false;
        }

        static float Side(Vector2 a, Vector2 b, Vector2 p) { return (b.x - a.x) * (p.y - a.y) - (b.y - a.y) * (p.x - a.x); }

        static bool Cross(Vector2 a1, Vector2 a2, Vector2 b1, Vector2 b2)
        {
            return Side(a1, a2, b1) * Side(a1, a2, b2) <= 0f && Side(b1, b2, a1) * Side(b1, b2, a2) <= 0f;
        }

        /// <summary>The other collider's surface point nearest to this one's centre, and the normal from it toward this one.</summary>
        static void Contact(Component self, Component other, out Vector3 point, out Vector3 normal)
        {
            Vector3 c = self is Collider s3 ? s3.bounds.center : (Vector3)(Vector2)((Collider2D)self).bounds.center;
            if (other is Collider o3)
                point = o3.bounds.ClosestPoint(c);
            else if (other is CircleCollider2D circle)
                point = circle.Center + ((Vector2)c - circle.Center).normalized * circle.WorldRadius;
            else
                {
                var poly = ((Collider2D)other).WorldPolygon();
                point = poly == null || poly.Length == 0 ? (Vector2)c : Collider2D.NearestPoint(poly, ((Collider2D)other).Closed, c);
            }
            bool inside = other is Collider2D o2 ? o2.OverlapPoint(c) : false;
            normal = (inside ? point - c : c - point).normalized;
            if (normal == Vector3.zero) normal = (c - other.transform.position).normalized;
            if (other is Collider2D) { point.z = 0f; normal.z = 0f; }
        }

        static void Send(Component a, Component b, string phase)
        {
            bool trigger = Trigger(a) || Trigger(b);
            string message = (trigger ? "OnTrigger" : "OnCollision") + phase + (a is Collider2D ? "2D" : "");
            SendTo(a, b, message, trigger, phase);
            SendTo(b, a, message, trigger, phase);
        }

        /// <summary>To the behaviours of the collider's object and of its body's object.</summary>
        static void SendTo(Component self, Component other, string message, bool trigger, string phase)
        {
            if (self.destroyed) return;
            object arg = other;
            if (!trigger)
            {
                Vector3 point = Vector3.zero, normal = Vector3.zero;
                if (phase == "Enter") Contact(self, other, out point, out normal);
                // A collision carries one contact point on Enter and leaves impulse at zero,
                // unlike Unity, which can report several contacts and sets the impulse.
                if (other is Collider o3)
                    arg = new Collision { collider = o3, contacts = phase == "Enter" ? new[] { new ContactPoint { point = point, normal = normal } } : new ContactPoint[0] };
                else
                    arg = new Collision2D { collider = (Collider2D)other, contacts = phase == "Enter" ? new[] { new ContactPoint2D { point = point, normal = normal, collider = (Collider2D)other } } : new ContactPoint2D[0] };
            }
            var body = Body(self);
            foreach (var go in new[] { self.gameObject, body != null ? body.gameObject : null }.Distinct())
                if (go != null && !go.destroyed && go.activeInHierarchy)
                    foreach (var mb in go.GetComponents<MonoBehaviour>())
                        if (!mb.destroyed) EngineHost.SendTo(mb, message, arg);
        }
    }
}
