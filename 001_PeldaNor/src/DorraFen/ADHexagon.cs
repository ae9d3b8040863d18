/*
 * Regular six-sided recognized shape; the rotation is stored but is not applied to the mesh.
 */
using UnityEngine;

namespace DorraFen {
    public class ADHexagon : ADGeometryShape {
        public ADHexagon(float radius, float rotation)
            : base(6, radius) {
            RecognizedShape = true;
            Rotation = rotation;
        }

        public override string ToString() {
            return @"Hexagon";
        }
    }
}
