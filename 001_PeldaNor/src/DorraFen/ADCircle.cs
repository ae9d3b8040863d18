/*
 * Approximates a circle as a regular polygon with the given number of sides and marks it as
 * recognized.
 */
using UnityEngine;

namespace DorraFen {
    public class ADCircle : ADGeometryShape {
        public ADCircle(float radius, int sides)
            : base(sides, radius) {
            RecognizedShape = true;
        }

        public override string ToString() {
            return @"Circle";
        }
    }
}
