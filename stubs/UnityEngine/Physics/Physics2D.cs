// Stand-in for UnityEngine.Physics2D: settings and queries (the step is PhysicsStep.cs); point, circle and ray queries are tested against the enabled 2D colliders' shapes.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public partial class Physics2D
    {
        public const int IgnoreRaycastLayer = 4;
        public const int DefaultRaycastLayers = ~IgnoreRaycastLayer;
        public const int AllLayers = ~0;

        public static Vector2 gravity { get; set; } = new Vector2(0f, -9.81f);
        public static bool queriesHitTriggers { get; set; } = true;

        static readonly HashSet<long> s_IgnoredLayerPairs = new HashSet<long>();

        internal static void ResetSettings()
        {
            gravity = new Vector2(0f, -9.81f);
            queriesHitTriggers = true;
            s_IgnoredLayerPairs.Clear();
        }

        public static void IgnoreLayerCollision(int layer1, int layer2, bool ignore = true)
        {
            if (layer1 < 0 || layer2 < 0) return; // as Unity refuses a layer out of 0-31 (an unnamed layer, -1)
            long key = System.Math.Min(layer1, layer2) * 64L + System.Math.Max(layer1, layer2);
            if (ignore) s_IgnoredLayerPairs.Add(key); else s_IgnoredLayerPairs.Remove(key);
        }

        internal static bool IgnoresLayers(int layer1, int layer2) { return s_IgnoredLayerPairs.Contains(System.Math.Min(layer1, layer2) * 64L + System.Math.Max(layer1, layer2)); }

        static IEnumerable<Collider2D> Colliders(int layerMask, float minDepth, float maxDepth)
        {
            foreach (var c in Object.FindObjectsOfType<Collider2D>())
            {
                if (c == null || !c.enabled || !c.gameObject.activeInHierarchy) continue;
                if ((layerMask & (1 << c.gameObject.layer)) == 0) continue;
                if (c.isTrigger && !queriesHitTriggers) continue;
                float z = c.transform.position.z;
                if (z < minDepth || z > maxDepth) continue;
                if (c.attachedRigidbody != null && !c.attachedRigidbody.simulated) continue;
                yield return c;
            }
        }

        public static Collider2D OverlapCircle(Vector2 point, float radius, int layerMask = DefaultRaycastLayers, float minDepth = -Mathf.Infinity, float maxDepth = Mathf.Infinity)
        {
            return OverlapCircleAll(point, radius, layerMask, minDepth, maxDepth).FirstOrDefault();
        }

        public static Collider2D[] OverlapCircleAll(Vector2 point, float radius, int layerMask = DefaultRaycastLayers, float minDepth = -Mathf.Infinity, float maxDepth = Mathf.Infinity)
        {
            return Colliders(layerMask, minDepth, maxDepth).Where(c => c.DistanceTo(point) <= radius).ToArray();
        }

        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction) { return Raycast(origin, direction, Mathf.Infinity, DefaultRaycastLayers); }

        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance) { return Raycast(origin, direction, distance, DefaultRaycastLayers); }

        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance, int layerMask, float minDepth = -Mathf.Infinity, float maxDepth = Mathf.Infinity)
        {
            var all = RaycastAll(origin, direction, distance, layerMask, minDepth, maxDepth);
            return all.Length > 0 ? all[0] : default(RaycastHit2D);
        }

        /// <summary>The outward normal at a hit point: the mean direction, around the point, in which the collider is not.</summary>
        static Vector2 SurfaceNormal(Collider2D c, Vector2 p, Vector2 dir)
        {
            // The normal is estimated from 16 sample directions taken 0.01 units from the hit
            // point, so near corners or thin parts it can differ from the exact surface normal
            // Unity reports. When no outside sample faces back along the ray, it falls back to the
            // reverse of the ray.
            const int samples = 16;
            float eps = 0.01f;
            Vector2 sum = Vector2.zero;
            for (int i = 0; i < samples; i++)
            {
                float a = i * Mathf.PI * 2f / samples;
                var d = new Vector2(Mathf.Cos(a), Mathf.Sin(a));
                if (!c.OverlapPoint(p + d * eps)) sum += d;
            }
            return sum.sqrMagnitude > 1e-6f && Vector2.Dot(sum, dir) < 0f ? sum.normalized : -dir;
        }

        /// <summary>Reports, per collider, where the ray first meets it (the origin when it starts inside); hits sorted by distance, then by depth.</summary>
        public static RaycastHit2D[] RaycastAll(Vector2 origin, Vector2 direction, float distance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, float minDepth = -Mathf.Infinity, float maxDepth = Mathf.Infinity)
        {
            var hits = new List<RaycastHit2D>();
            Vector2 dir = direction.sqrMagnitude > 0f ? direction.normalized : Vector2.zero;
            foreach (var c in Colliders(layerMask, minDepth, maxDepth))
            {
                float t;
                if (!c.FirstInside(origin, dir, distance, out t)) continue;
                var p = origin + dir * t;
                var n = dir == Vector2.zero ? Vector2.zero : SurfaceNormal(c, p, dir);
                hits.Add(new RaycastHit2D { point = p, normal = n, distance = t, collider = c });
            }
            hits.Sort((a, b) => a.distance != b.distance ? a.distance.CompareTo(b.distance) : a.collider.transform.position.z.CompareTo(b.collider.transform.position.z));
            return hits.ToArray();
        }

        public static RaycastHit2D GetRayIntersection(Ray ray, float distance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
        {
            var all = GetRayIntersectionAll(ray, distance, layerMask);
            return all.Length > 0 ? all[0] : default(RaycastHit2D);
        }

        public static RaycastHit2D[] GetRayIntersectionAll(Ray ray, float distance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
        {
            var hits = new List<RaycastHit2D>();
            foreach (var c in Colliders(layerMask, -Mathf.Infinity, Mathf.Infinity))
            {
                // intersect the ray with the collider's plane (z of its transform), then test the point
                float z = c.transform.position.z;
                float t = Mathf.Abs(ray.direction.z) < 1e-6f ? 0f : (z - ray.origin.z) / ray.direction.z;
                if (t < 0f || t > distance) continue;
                Vector3 p = ray.GetPoint(t);
                if (!c.OverlapPoint(p)) continue;
                hits.Add(new RaycastHit2D { point = p, normal = -(Vector2)ray.direction, distance = t, collider = c });
            }
            hits.Sort((a, b) => a.distance.CompareTo(b.distance));
            return hits.ToArray();
        }
    }

    public partial struct RaycastHit2D
    {
        public Vector2 point { get; set; }
        public Vector2 normal { get; set; }
        public float distance { get; set; }
        public Collider2D collider { get; set; }
        /// <summary>
        /// This gives the collider's transform even when a rigidbody is attached, unlike Unity,
        /// which then gives the rigidbody's transform.
        /// </summary>
        public Transform transform { get { return collider != null ? collider.transform : null; } }
        public Rigidbody2D rigidbody { get { return collider != null ? collider.attachedRigidbody : null; } }

        public static implicit operator bool(RaycastHit2D hit) { return hit.collider != null; }
    }
}
