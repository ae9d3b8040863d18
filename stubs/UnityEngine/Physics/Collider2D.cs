// Stand-in for UnityEngine's 2D colliders: shapes kept as state, with world-space point/ray tests for the Physics2D queries.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public partial class PhysicsMaterial2D : Object
    {
        public PhysicsMaterial2D() { }
        public PhysicsMaterial2D(string name) { this.name = name; }
        public float bounciness { get; set; }
        public float friction { get; set; } = 0.4f;
    }

    public partial class Collider2D : Behaviour
    {
        [field: SerializeField] public bool isTrigger { get; set; }
        [field: SerializeField] public float density { get; set; } = 1f;
        [field: SerializeField] public Vector2 offset { get; set; }
        [field: SerializeField] public PhysicsMaterial2D sharedMaterial { get; set; }
        public Rigidbody2D attachedRigidbody { get { return GetComponentInParent<Rigidbody2D>(); } }

        /// <summary>The shape's outline in world space (closed polygon); null for circles.</summary>
        internal virtual Vector2[] WorldPolygon() { return null; }

        internal virtual bool Closed { get { return true; } }

        internal virtual float EdgeRadius { get { return 0f; } }

        internal Vector2 WorldPoint(Vector2 local) { return transform.TransformPoint(local + offset); }

        public Bounds bounds
        {
            get
            {
                var poly = WorldPolygon();
                if (poly == null || poly.Length == 0) return new Bounds(transform.position, Vector3.zero);
                Vector2 min = poly[0], max = poly[0];
                foreach (var p in poly) { min = Vector2.Min(min, p); max = Vector2.Max(max, p); }
                var b = new Bounds();
                b.SetMinMax(new Vector3(min.x - EdgeRadius, min.y - EdgeRadius, transform.position.z), new Vector3(max.x + EdgeRadius, max.y + EdgeRadius, transform.position.z));
                return b;
            }
        }

        public virtual bool OverlapPoint(Vector2 point)
        {
            var poly = WorldPolygon();
            if (poly == null || poly.Length == 0) return false;
            if (!Closed || poly.Length < 3) return SegmentDistance(poly, false, point) <= EdgeRadius;
            bool inside = false;
            for (int i = 0, j = poly.Length - 1; i < poly.Length; j = i++)
            {
                if ((poly[i].y > point.y) != (poly[j].y > point.y) &&
                    point.x < (poly[j].x - poly[i].x) * (point.y - poly[i].y) / (poly[j].y - poly[i].y) + poly[i].x)
                    inside = !inside;
            }
            return inside || (EdgeRadius > 0f && SegmentDistance(poly, true, point) <= EdgeRadius);
        }

        internal virtual float DistanceTo(Vector2 point)
        {
            if (OverlapPoint(point)) return 0f;
            var poly = WorldPolygon();
            if (poly == null || poly.Length == 0) return float.MaxValue;
            return Mathf.Max(0f, SegmentDistance(poly, Closed, point) - EdgeRadius);
        }

        internal virtual bool FirstInside(Vector2 origin, Vector2 dir, float maxDistance, out float t)
        {
            t = 0f;
            if (OverlapPoint(origin)) return true;
            if (dir == Vector2.zero) return false;
            var poly = WorldPolygon();
            if (poly == null || poly.Length < 2) return false;
            float best = float.MaxValue;
            int n = Closed ? poly.Length : poly.Length - 1;
            for (int i = 0; i < n; i++)
            {
                Vector2 a = poly[i], b = poly[(i + 1) % poly.Length];
                Vector2 e = b - a;
                float den = dir.x * e.y - dir.y * e.x;
                if (Mathf.Abs(den) < 1e-9f) continue;
                Vector2 ao = a - origin;
                float s = (ao.x * e.y - ao.y * e.x) / den;
                float u = (ao.x * dir.y - ao.y * dir.x) / den;
                if (s >= 0f && u >= 0f && u <= 1f && s < best) best = s;
            }
            if (best > maxDistance || best == float.MaxValue) return false;
            t = best;
            return true;
        }

        static float SegmentDistance(Vector2[] poly, bool closed, Vector2 p) { return Vector2.Distance(p, NearestPoint(poly, closed, p)); }

        /// <summary>The point of the outline (its edges, closed or not) nearest to p.</summary>
        internal static Vector2 NearestPoint(Vector2[] poly, bool closed, Vector2 p)
        {
            Vector2 best = poly[0];
            int n = closed ? poly.Length : poly.Length - 1;
            for (int i = 0; i < n; i++)
            {
                Vector2 a = poly[i], ab = poly[(i + 1) % poly.Length] - a;
                var q = a + ab * (ab.sqrMagnitude > 0f ? Mathf.Clamp01(Vector2.Dot(p - a, ab) / ab.sqrMagnitude) : 0f);
                if ((q - p).sqrMagnitude < (best - p).sqrMagnitude) best = q;
            }
            return best;
        }
    }

    public partial class BoxCollider2D : Collider2D
    {
        [field: SerializeField] public Vector2 size { get; set; } = Vector2.one;

        internal override Vector2[] WorldPolygon()
        {
            Vector2 h = size * 0.5f;
            return new[] { WorldPoint(new Vector2(-h.x, -h.y)), WorldPoint(new Vector2(h.x, -h.y)), WorldPoint(new Vector2(h.x, h.y)), WorldPoint(new Vector2(-h.x, h.y)) };
        }
    }

    public partial class CircleCollider2D : Collider2D
    {
        [field: SerializeField] public float radius { get; set; } = 0.5f;

        internal Vector2 Center { get { return WorldPoint(Vector2.zero); } }

        internal float WorldRadius
        {
            get
            {
                var s = transform.lossyScale;
                return radius * Mathf.Max(Mathf.Abs(s.x), Mathf.Abs(s.y));
            }
        }

        internal override Vector2[] WorldPolygon()
        {
            var c = Center;
            float r = WorldRadius;
            return new[] { c + new Vector2(-r, -r), c + new Vector2(r, -r), c + new Vector2(r, r), c + new Vector2(-r, r) };
        }

        public override bool OverlapPoint(Vector2 point) { return Vector2.Distance(point, Center) <= WorldRadius; }

        internal override float DistanceTo(Vector2 point) { return Mathf.Max(0f, Vector2.Distance(point, Center) - WorldRadius); }

        internal override bool FirstInside(Vector2 origin, Vector2 dir, float maxDistance, out float t)
        {
            t = 0f;
            if (OverlapPoint(origin)) return true;
            if (dir == Vector2.zero) return false;
            Vector2 oc = origin - Center;
            float b = Vector2.Dot(oc, dir);
            float c = oc.sqrMagnitude - WorldRadius * WorldRadius;
            float disc = b * b - c;
            if (disc < 0f) return false;
            t = -b - Mathf.Sqrt(disc);
            return t >= 0f && t <= maxDistance;
        }
    }

    public partial class PolygonCollider2D : Collider2D
    {
        [SerializeField] Vector2[] m_Points = new Vector2[0];

        public Vector2[] points { get { return m_Points; } set { m_Points = value ?? new Vector2[0]; } }

        /// <summary>Only one path is kept: path 0 is the collider's points.</summary>
        public void SetPath(int index, Vector2[] points) { if (index == 0) this.points = points; }

        internal override Vector2[] WorldPolygon() { return points.Select(WorldPoint).ToArray(); }
    }

    public partial class EdgeCollider2D : Collider2D
    {
        [SerializeField] Vector2[] m_Points = { new Vector2(-0.5f, 0f), new Vector2(0.5f, 0f) };

        public Vector2[] points { get { return m_Points; } set { m_Points = value ?? new Vector2[0]; } }
        internal override bool Closed { get { return false; } }

        internal override Vector2[] WorldPolygon() { return m_Points.Select(WorldPoint).ToArray(); }
    }
}
