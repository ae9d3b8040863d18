/*
 * Regular five-sided recognized shape with a vertex pointing up; the rotation is only stored.
 */
using UnityEngine;

namespace DorraFen {
    public class ADPentagon : ADGeometryShape {
        public ADPentagon(float radius, float rotation = 0)
            : base(5, radius) {
            RecognizedShape = true;
            Rotation = rotation;
        }

        public override string ToString() {
            return @"Pentagon";
        }
    }
}
