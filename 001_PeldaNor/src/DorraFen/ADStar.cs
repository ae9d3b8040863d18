/*
 * Builds a five-pointed star mesh from a central pentagon fan plus five tip triangles. Vertices 0
 * to 5 are the center and an inner pentagon pointing down, and vertices 6 to 10 are an outer
 * pentagon pointing up, so each outer tip lies between two inner vertices. The collider path and
 * the area both walk the outline, alternating inner and outer vertices.
 */
using System;
using UnityEngine;

namespace DorraFen {
    public class ADStar : ADGeometryShape {
        public ADStar(float innerRadius, float outerRadius, float rotation = 0) {
            var innerVertices = Vertices(5, innerRadius, -(Mathf.PI / 2));
            var outerVertices = Vertices(5, outerRadius, Mathf.PI / 2);
            var innerVerticesCount = innerVertices.Length;
            // Appends the outer rim after the inner fan and drops the outer center, giving 11
            // vertices.
            Array.Resize(ref innerVertices, innerVerticesCount + outerVertices.Length - 1);
            for (var i = 1; i < outerVertices.Length; i++) {
                innerVertices[innerVerticesCount + i - 1] = outerVertices[i];
            }
            var triangles = Triangles(5);
            var trianglesCount = triangles.Length;
            Array.Resize(ref triangles, trianglesCount + 3 * 5);
            // (outer1, inner1, inner2), (outer2, inner2, inner3), ..., (outerN, innerN, inner1)
            var t = trianglesCount;
            var p1 = 1;
            var p2 = 2;
            // Starts at outer vertex 9, at -54 degrees, which lies between inner vertices 1 (-90)
            // and 2 (-18). p3 wraps from 10 to 6 while p2 wraps from 5 to 1, giving tips (9,1,2),
            // (10,2,3), (6,3,4), (7,4,5), (8,5,1).
            var p3 = 9;
            while (t < triangles.Length - 2) {
                triangles[t] = p3;
                triangles[t + 1] = p1;
                triangles[t + 2] = p2;
                t += 3;
                p1++;
                p2 = p2 == 5 ? 1 : p2 + 1;
                p3 = p3 == 10 ? 6 : p3 + 1;
            }

            Mesh = new Mesh {
                vertices = innerVertices,
                triangles = triangles
            };

            RecognizedShape = true;
            // The rotation is stored only and does not change the mesh.
            Rotation = rotation;
        }

        public override string ToString() {
            return @"Star";
        }

        public override void AddCollider(ref GameObject gameObject) {
            var collider = gameObject.AddComponent<PolygonCollider2D>();
            var points = new Vector2[Mesh.vertexCount - 1];
            // Builds a ten-point outline in the order 1, 9, 2, 10, 3, 6, 4, 7, 5, 8, alternating
            // inner and outer vertices.
            int t = 0, p1 = 1, p2 = 9;
            while (t < Mesh.vertexCount - 1) {
                points[t] = new Vector2(Mesh.vertices[p1].x, Mesh.vertices[p1].y);
                points[t + 1] = new Vector2(Mesh.vertices[p2].x, Mesh.vertices[p2].y);
                t += 2;
                p1++;
                p2 = p2 == 10 ? 6 : p2 + 1;
            }

            collider.SetPath(0, points);
        }

        /// <summary>
        /// Uses the same alternating outline as the collider, excluding the center, so Shoelace
        /// gets a simple polygon.
        /// </summary>
        public override float Area() {
            var points = new Vector3[10];
            var i = 1;
            var j = 9;
            while (i < 6) {
                points[2 * (i - 1)] = Mesh.vertices[i];
                points[2 * (i - 1) + 1] = Mesh.vertices[j];
                i++;
                j = j == 10 ? 6 : j + 1;
            }

            return Shoelace(points);
        }
    }
}
