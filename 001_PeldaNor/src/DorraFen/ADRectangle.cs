/*
 * Axis-aligned rectangle centered on the origin, marked as recognized on construction. Its
 * collider is a box of the same size and its area is width times height. The rotation is stored
 * but is not applied to the mesh or the collider.
 */
using UnityEngine;

namespace DorraFen {
    public class ADRectangle : ADShape {
        private readonly float _width;
        private readonly float _height;

        public ADRectangle(float width, float height, float rotation = 0) {
            RecognizedShape = true;
            _width = width;
            _height = height;
            Rotation = rotation;
        }

        public override string ToString() {
            return @"Rectangle";
        }

        /// <summary>
        /// Creates a new Mesh on each call; width 4 and height 2 give corners at (±2, ±1), listed
        /// counterclockwise from the bottom left.
        /// </summary>
        public override Mesh ToMesh() {
            var halfWidth = _width / 2;
            var halfHeight = _height / 2;
            var vertices = new Vector3[4];
            vertices[0] = new Vector3(-halfWidth, -halfHeight);
            vertices[1] = new Vector3(halfWidth, -halfHeight);
            vertices[2] = new Vector3(halfWidth, halfHeight);
            vertices[3] = new Vector3(-halfWidth, halfHeight);
            // Two triangles split along the diagonal from vertex 0 to vertex 2, wound clockwise
            // like the polygon fans.
            var triangles = new[] {2, 1, 0, 3, 2, 0};
            return new Mesh {
                vertices = vertices,
                triangles = triangles
            };
        }

        public override void AddCollider(ref GameObject gameObject) {
            var collider = gameObject.AddComponent<BoxCollider2D>();
            collider.size = new Vector2(_width, _height);
        }

        public override float Area() {
            return _height * _width;
        }
    }
}
