/*
 * Triangle defined by exactly three given points and marked as recognized. The mesh uses the
 * points directly as vertices, and the collider uses their x and y. The area comes from the
 * shoelace formula, and the centroid is the average of the vertices.
 */
using System;
using UnityEngine;

namespace DorraFen {
    public class ADTriangle : ADShape {
        private readonly Vector3[] _points;

        public ADTriangle(Vector3[] points) {
            // Any count other than three throws; a null array fails on the Length access.
            if (points.Length != 3) {
                throw new ArgumentException("The number of points must be equal to three.");
            }

            RecognizedShape = true;
            _points = points;
        }

        public override string ToString() {
            return @"Triangle";
        }

        public override Mesh ToMesh() {
            // Indices are listed in reverse order, so which side faces the camera depends on the
            // winding of the given points.
            var triangles = new[] {2, 1, 0};
            return new Mesh {
                vertices = _points,
                triangles = triangles
            };
        }

        public override void AddCollider(ref GameObject gameObject) {
            var collider = gameObject.AddComponent<PolygonCollider2D>();
            collider.points = new[] {
                new Vector2(_points[0].x, _points[0].y),
                new Vector2(_points[1].x, _points[1].y),
                new Vector2(_points[2].x, _points[2].y)
            };
        }

        public override float Area() {
            return Shoelace(_points);
        }

        public override Vector2 Centroid() {
            // For example, (0,0), (3,0), (0,3) gives (1,1); z is dropped when the sum converts to
            // Vector2.
            return (1f / 3f) * (_points[0] + _points[1] + _points[2]);
        }
    }
}
