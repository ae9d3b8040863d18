/*
 * Axis-aligned square centered on the origin, marked as recognized on construction. Its collider
 * is a box of side by side and its area is side squared. The rotation is stored but is not applied
 * to the mesh or the collider.
 */
using UnityEngine;

namespace DorraFen { 
    public class ADSquare : ADShape {
        private readonly float _side;

        public ADSquare(float side, float rotation = 0) {
            RecognizedShape = true;
            _side = side;
            Rotation = rotation;
        }

        public override string ToString() {
            return @"Square";
        }

        /// <summary>
        /// Creates a new Mesh on each call; side 2 gives corners at (±1, ±1).
        /// </summary>
        public override Mesh ToMesh() {
            var halfSide = _side / 2;
            var vertices = new Vector3[4];
            vertices[0] = new Vector3(-halfSide, -halfSide);
            vertices[1] = new Vector3(halfSide, -halfSide);
            vertices[2] = new Vector3(halfSide, halfSide);
            vertices[3] = new Vector3(-halfSide, halfSide);
            var triangles = new[] {2, 1, 0, 3, 2, 0};
            return new Mesh {
                vertices = vertices,
                triangles = triangles
            };
        }

        public override void AddCollider(ref GameObject gameObject) {
            var collider = gameObject.AddComponent<BoxCollider2D>();
            collider.size = new Vector2(_side, _side);
        }

        public override float Area() {
            // Side 3 gives an area of 9.
            return Mathf.Pow(_side, 2);
        }
    }
}
