using System;
using OpenCvSharp;
using UnityEngine;

namespace QuariRio
{
    /// <summary>
    /// A shape outside the built-in set, defined by a reference picture and the Hu-moment limits a
    /// drawn contour must stay under to match it.
    /// </summary>
    [Serializable]
    public class PDCustomShapeDefinition
    {
        [SerializeField] private Texture2D Texture;
        [SerializeField] private float MaxI1Value;
        [SerializeField] private float MaxI2Value;
        [SerializeField] private float MaxI3Value;
        [SerializeField] private bool IsConvex;
        [SerializeField] private int ApproxPolyMinimumSides;
        [SerializeField] private string ShapeName;

        private Point[] _Contour;
        private Size _Size;

        /// <summary>
        /// The size of the reference picture, to which a drawn outline is resized before matching.
        /// </summary>
        public Size Size
        {
            get
            {
                LoadContour();
                return _Size;
            }
        }

        public bool Match(ref Point[] contour)
        {
            LoadContour();
            if (contour == null || _Contour == null) return false;

            PDStore.Instance.RetrieveApproxPoly(ref contour, out var approxPoly);
            if (IsConvex != Cv2.IsContourConvex(approxPoly) || approxPoly.Length < ApproxPolyMinimumSides) return false;

            // Each limit above zero must be beaten; a limit of zero or less is not checked.
            if (MaxI1Value > 0 && Cv2.MatchShapes(contour, _Contour, ShapeMatchModes.I1) >= MaxI1Value) return false;
            if (MaxI2Value > 0 && Cv2.MatchShapes(contour, _Contour, ShapeMatchModes.I2) >= MaxI2Value) return false;
            return !(MaxI3Value > 0 && Cv2.MatchShapes(contour, _Contour, ShapeMatchModes.I3) >= MaxI3Value);
        }

        public PDShape BuildShape()
        {
            return new PDCustomShape(ShapeName);
        }

        private void LoadContour()
        {
            if (_Contour != null || Texture == null) return;

            var mat = OpenCvSharp.Unity.TextureToMat(Texture);
            _Size = mat.Size();
            PDShapeEvaluator.RetrieveContour(ref mat, out _Contour);
        }
    }
}
