/*
 * Holds an Inspector-configured reference shape and tests candidate contours against it.
 * Initialize extracts the reference contour from the texture once, through the store's contour
 * retrieval, and records the texture size. Match first rejects a candidate whose approximated
 * polygon differs in convexity or has too few sides. It then compares the candidate with the
 * reference using OpenCV Hu-moment matching in modes I1, I2 and I3. BuildShape produces a
 * recognized shape that carries the configured name.
 */
using FluxUnity;
using OpenCvSharp;
using UnityEngine;
using System;

namespace DorraFen {
    [Serializable]
    public class ADCustomShapeDefinition {
        [SerializeField]
        private Texture2D Texture;

        [SerializeField]
        private float MaxI1Value;

        [SerializeField]
        private float MaxI2Value;

        [SerializeField]
        private float MaxI3Value;

        [SerializeField]
        private bool IsConvex;

        [SerializeField]
        private int ApproxPolyMinimumSides;

        [SerializeField]
        private string ShapeName;

        private Point[] _contour;

        public string Description => ShapeName;

        public Size Size { get; private set; }

        /// <summary>
        /// Runs at most once. A contour that is already extracted, or a missing texture, leaves the
        /// state unchanged, so Match keeps returning false while no texture is set.
        /// </summary>
        public void Initialize() {
            if (_contour != null || Texture == null) {
                return;
            }

            _contour = GetContour(Texture, true);
        }

        public bool Match(ref Point[] contour) {
            if (contour == null || _contour == null) {
                return false;
            }

            FluxBaseMonoBehaviourStore<ADStore>.Instance.RetrieveApproxPoly(ref contour, out var approxPoly);
            if (IsConvex != Cv2.IsContourConvex(approxPoly) || approxPoly.Length < ApproxPolyMinimumSides) {
                return false;
            }

            // A threshold of zero or less disables its mode. Otherwise the score must be strictly
            // below the threshold: with MaxI1Value 0.2, a score of exactly 0.2 fails.
            var valueI1 = MaxI1Value > 0
                ? Cv2.MatchShapes(contour, _contour, ShapeMatchModes.I1)
                : 0;
            if (MaxI1Value > 0 && valueI1 >= MaxI1Value) {
                return false;
            }

            var valueI2 = MaxI2Value > 0
                ? Cv2.MatchShapes(contour, _contour, ShapeMatchModes.I2)
                : 0;
            if (MaxI2Value > 0 && valueI2 >= MaxI2Value) {
                return false;
            }

            var valueI3 = MaxI3Value > 0
                ? Cv2.MatchShapes(contour, _contour, ShapeMatchModes.I3)
                : 0;
            // Passes when I3 is disabled or its score is below MaxI3Value.
            return !(MaxI3Value > 0) || !(valueI3 >= MaxI3Value);
        }

        public ADCustomShape BuildShape() {
            return new ADCustomShape(ShapeName);
        }

        /// <summary>
        /// Only the main call records the texture's size in Size.
        /// </summary>
        private Point[] GetContour(Texture2D text, bool main = false) {
            var mat = OpenCvSharp.Unity.TextureToMat(text);
            if (main) {
                Size = mat.Size();
            }

            FluxBaseMonoBehaviourStore<ADStore>.Instance.RetrieveContour(ref mat, out var contour, false);
            return contour;
        }
    }
}
