using System.Collections.Generic;
using UnityEngine;

namespace DorraFen { 
    /// <summary>
    /// This is the base for every shape. Each default answers "Unknown", a null mesh, no collider,
    /// zero area and a zero centroid.
    /// </summary>
    public class ADShape {
        // Used to determine if, a contour was recognized as a Shape in ADStore.
        protected bool RecognizedShape;

        // Used to rotate the Drawing.
        protected float Rotation;

        public bool IsRecognized {
            get { return RecognizedShape; }
        }

        public float ShapeRotation {
            get { return Rotation; }
        }

        public override string ToString() {
            return "Unknown";
        }

        /// <summary>
        /// Returns a Mesh of ADShape. 
        /// </summary>
        /// <returns>
        /// Mesh object that represents the ADShape.
        /// </returns>
        public virtual Mesh ToMesh() {
            return null;
        }

        /// <summary>
        /// Adds a 2D collider component to gameObject.
        /// </summary>
        public virtual void AddCollider(ref GameObject gameObject) {
            // NO-OP
        }

        /// <summary>
        /// Retrieves the area of the ADShape.
        /// </summary>
        /// <returns>
        /// The area of the ADShape, in points.
        /// </returns>
        public virtual float Area() {
            return 0;
        }

        /// <summary>
        /// Implementation of Shoelace Algorithm.
        /// Retrieves the area of points, given the enclosing polygon is simple (it doesn't self intersect).
        /// <see cref="https://en.wikipedia.org/wiki/Shoelace_formula"/>
        /// </summary>
        /// <returns>
        /// Area of a given points, given the this polygon is ordered anticlockwise or clockwise.
        /// </returns>
        protected static float Shoelace(IList<Vector3> points) {
            float r1 = 0, r2 = 0;
            for (var i = 0; i < points.Count; i++) {
                r1 += points[i].x * points[(i + 1) % points.Count].y;
                r2 += points[i].y * points[(i + 1) % points.Count].x;
            }

            return Mathf.Abs(r1 - r2) / 2;
        }

        /// <summary>
        /// Retrieves the centroid of the ADShape.
        /// </summary>
        /// <returns>
        /// The centroid of the ADShape.
        /// </returns>
        public virtual Vector2 Centroid() {
            return Vector2.zero;
        }
    }
}
