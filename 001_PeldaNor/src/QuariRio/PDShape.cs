/*
 * Wraps the animated drawings' shape types so the physics drawings have their own shape hierarchy.
 * Each PDShape holds one ADShape and forwards recognition state, rotation, mesh, collider, area
 * and centroid to it. Each subclass only picks the matching ADShape constructor.
 */
using DorraFen;
using UnityEngine;

namespace QuariRio
{
    /// <summary>
    /// A recognised shape of the physics drawings. The geometry is the animated drawings' shape
    /// it wraps; a plain PDShape is an unrecognised outline.
    /// </summary>
    public class PDShape
    {
        private readonly ADShape _Shape;

        /// <summary>
        /// Subclasses use the protected constructor; this public one gives a shape with no specific
        /// geometry.
        /// </summary>
        public PDShape() : this(new ADShape())
        {
        }

        protected PDShape(ADShape shape)
        {
            // The wrapped shape is fixed at construction because the field is readonly, and every
            // member below reads it.
            _Shape = shape;
        }

        public bool IsRecognized => _Shape.IsRecognized;

        public float ShapeRotation => _Shape.ShapeRotation;

        public override string ToString()
        {
            return _Shape.ToString();
        }

        public Mesh ToMesh()
        {
            return _Shape.ToMesh();
        }

        public void AddCollider(ref GameObject gameObject)
        {
            // The GameObject is passed by ref straight through, so any change the ADShape makes to
            // it is what the caller sees.
            _Shape.AddCollider(ref gameObject);
        }

        public float Area()
        {
            return _Shape.Area();
        }

        public Vector2 Centroid()
        {
            return _Shape.Centroid();
        }
    }

    public class PDCircle : PDShape
    {
        public PDCircle(float radius, int sides) : base(new ADCircle(radius, sides)) { }
    }

    public class PDTriangle : PDShape
    {
        public PDTriangle(Vector3[] points) : base(new ADTriangle(points)) { }
    }

    public class PDSquare : PDShape
    {
        public PDSquare(float side, float rotation) : base(new ADSquare(side, rotation)) { }
    }

    public class PDRectangle : PDShape
    {
        public PDRectangle(float width, float height, float rotation) : base(new ADRectangle(width, height, rotation)) { }
    }

    public class PDPentagon : PDShape
    {
        public PDPentagon(float radius, float rotation) : base(new ADPentagon(radius, rotation)) { }
    }

    public class PDHexagon : PDShape
    {
        public PDHexagon(float radius, float rotation) : base(new ADHexagon(radius, rotation)) { }
    }

    public class PDCustomShape : PDShape
    {
        public PDCustomShape(string description) : base(new ADCustomShape(description)) { }
    }

    public class PDStar : PDShape
    {
        public PDStar(float innerRadius, float outerRadius, float rotation) : base(new ADStar(innerRadius, outerRadius, rotation)) { }
    }
}
