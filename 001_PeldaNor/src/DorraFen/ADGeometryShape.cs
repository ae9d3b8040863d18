/*
 * Base for shapes built as a triangle fan over a regular polygon, with a center vertex at index 0
 * followed by the rim vertices. The constructor builds the mesh once, and the collider and the
 * area are derived from the rim vertices only, skipping the center. Subclasses can use the
 * parameterless constructor and assign Mesh themselves.
 */
using System;
using UnityEngine;

namespace DorraFen {
    public abstract class ADGeometryShape : ADShape {
        protected Mesh Mesh;

        protected ADGeometryShape() {
        }

        protected ADGeometryShape(int sides, float radius) {
            // Odd side counts start at 90 degrees so that a vertex points up; a pentagon's first
            // rim vertex is at (0, radius).
            var angle = sides % 2 == 0 ? 0f : Mathf.PI / 2;
            var vertices = Vertices(sides, radius, angle);
            var triangles = Triangles(sides);
            Mesh = new Mesh {
                vertices = vertices,
                triangles = triangles
            };
        }

        protected static Vector3[] Vertices(int sides, float radius, float angle) {
            // Rim vertices are spaced evenly counterclockwise from angle. For example, 4 sides,
            // radius 1 and angle 0 give (1,0), (0,1), (-1,0), (0,-1) after the center.
            var increment = 2 * Mathf.PI / sides;
            var vertices = new Vector3[sides + 1];
            vertices[0] = Vector3.zero;
            for (var i = 0; i < sides; i++) {
                var radian = angle + i * increment;
                vertices[i + 1] = new Vector3(radius * Mathf.Cos(radian), radius * Mathf.Sin(radian));
            }

            return vertices;
        }

        /// <summary>
        /// Produces one triangle per side, joining two consecutive rim vertices to the center. p2
        /// wraps to 1 so the last triangle closes the fan: with 3 sides the result is 2,1,0, 3,2,0,
        /// 1,3,0.
        /// </summary>
        protected static int[] Triangles(int sides) {
            // (p1, p0, p2), (p2, p0, p3), ..., (pn, p0, p1)
            var triangles = new int[3 * sides];
            var t = 0;
            var p1 = 1;
            var p2 = 2;
            while (t < triangles.Length - 2) {
                triangles[t] = p2;
                triangles[t + 1] = p1;
                triangles[t + 2] = 0;
                t += 3;
                p1++;
                p2 = p2 == sides ? 1 : p2 + 1;
            }

            return triangles;
        }

        public override Mesh ToMesh() {
            return Mesh;
        }

        public override void AddCollider(ref GameObject gameObject) {
            var collider = gameObject.AddComponent<PolygonCollider2D>();
            // The collider path has one point per rim vertex, in rim order.
            var points = new Vector2[Mesh.vertexCount - 1];
            for (var i = 1; i < Mesh.vertexCount; i++) {
                // Account off-by-one index, to exclude the center point.
                points[i - 1] = new Vector2(Mesh.vertices[i].x, Mesh.vertices[i].y);
            }

            collider.SetPath(0, points);
        }

        public override float Area() {
            // Take a copy of the vertices, excluding the center one.
            var points = new Vector3[Mesh.vertices.Length - 1];
            Array.Copy(Mesh.vertices, 1, points, 0, points.Length);
            return Shoelace(points);
        }
    }
}
