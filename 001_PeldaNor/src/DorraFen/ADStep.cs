/*
 * Describes one target shape and scores how closely a drawn contour matches it. The shape comes
 * from a texture: ComputeContour copies it into a readable texture, reduces it to black and white
 * by alpha, and passes it to ADShapeEvaluator for an OpenCV contour, which can optionally be
 * replaced by its convex hull. The coroutine pauses whenever ADFreezeMoving.Freeze is set. Contour
 * and Classify run it synchronously if no contour exists yet. Classify turns either three
 * shape-match values or a Hausdorff distance into a score from 0 to 100.
 */
namespace DorraFen
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using OpenCvSharp;
    using UnityEngine;
    using Rect = UnityEngine.Rect;

    [Serializable]
    public class ADStep
    {
        public enum MatchAlgorythm
        {
            MatchShapes,
            Distance
        }

        /// <summary>
        /// Cached contour; it stays null until ComputeContour has finished.
        /// </summary>
        private Point[] _contour;

        public List<LineRenderer> DrawnSteps;

        [SerializeField]
        private string name;

        [SerializeField]
        private Texture2D texture;

        [SerializeField]
        private MatchAlgorythm algorythm = MatchAlgorythm.Distance;

        [SerializeField]
        private bool compareConvexHull;

        /// <summary>
        /// Scale for each match value. Zero or less makes that value score 100, so it never lowers
        /// the minimum.
        /// </summary>
        [SerializeField]
        private float matchI1Value = 0.04f;

        [SerializeField]
        private float matchI2Value;

        [SerializeField]
        private float matchI3Value = 0.04f;

        /// <summary>
        /// Distance at which the Distance score falls to 50. Zero or less scores every distance of
        /// 0.1 or more as 0.
        /// </summary>
        [SerializeField]
        private float maxDistance = 10f;

        public string Name =>
            name;

        public Texture2D Texture =>
            texture;

        public MatchAlgorythm Algorythm =>
            algorythm;

        public bool CompareCovexHull =>
            compareConvexHull;

        public Point[] Contour
        {
            get
            {
                if (_contour == null)
                {
                    ComputeContourNow();
                }
                return _contour;
            }
        }

        public IEnumerator ComputeContour(bool deleteTexture = false)
        {
            // Works on a GPU copy, so GetPixel works even if the asset is not marked readable, and
            // the asset itself is left unchanged.
            Texture2D clone = this.DuplicateTexture(this.texture);

            while (ADFreezeMoving.Freeze)
            {
                yield return new WaitForEndOfFrame();
            }

            for (int x = 0; x < clone.width; x++)
            {
                for (int y = 0; y < clone.height; y++)
                {
                    Color c = clone.GetPixel(x, y);
                    // Alpha under 0.1 becomes white and anything more opaque becomes black. Alpha
                    // 0.05 gives |0.05 − 1| = 0.95 > 0.9, so white; alpha 0.5 gives 0.5, so black.
                    if (Math.Abs(c.a - 1) > 0.9f)
                    {
                        c = Color.white;
                    }
                    else
                    {
                        c = Color.black;
                    }
                    clone.SetPixel(x, y, c);

                    // Freeze is checked per pixel so a long texture scan waits while a stroke is
                    // in progress.
                    while (ADFreezeMoving.Freeze)
                    {
                        yield return new WaitForEndOfFrame();
                    }
                }
            }

            clone.Apply();

            // Only the field is cleared; the contour is taken from the black-and-white copy.
            if (deleteTexture)
            {
                this.texture = null;
            }
            
            while (ADFreezeMoving.Freeze)
            {
                yield return new WaitForEndOfFrame();
            }
            
            Mat stepTexture = OpenCvSharp.Unity.TextureToMat(clone);
            ADShapeEvaluator.RetrieveContour(ref stepTexture, out this._contour);
            if (compareConvexHull)
            {
                this._contour = Cv2.ConvexHull(this._contour);
            }
        }

        public float Classify(ref Point[] draw, bool scale, out Mat result)
        {
            if (_contour == null)
            {
                ComputeContourNow();
            }
            
            switch (this.algorythm)
            {
                case MatchAlgorythm.MatchShapes:
                    float[] results = ADShapeEvaluator.MatchShapes(ref draw, ref this._contour, out result);
                    // The score is the worst of the three enabled match values.
                    float result1 = matchI1Value > 0 ? ResultInterpolation(results[0], this.matchI1Value) : 100;
                    float result2 = matchI2Value > 0 ? ResultInterpolation(results[1], this.matchI2Value) : 100;
                    float result3 = matchI3Value > 0 ? ResultInterpolation(results[2], this.matchI3Value) : 100;
                    return Mathf.Min(result1, result2, result3);
                case MatchAlgorythm.Distance:
                    float distance = ADShapeEvaluator.GetHausdorffDistance(ref draw, ref this._contour, scale, out result);
                    // A near-zero distance is treated as an exact match.
                    if (Math.Abs(distance) < 0.1f)
                    {
                        return 100;
                    }
                    if (this.maxDistance > 0)
                    {
                        return ResultInterpolation(distance, this.maxDistance);
                    }
                    return 0;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Public form of the Distance scoring for a precomputed value, using the same thresholds.
        /// </summary>
        public float ResultInterpolation(float value)
        {
            if (Math.Abs(value) < 0.1f)
            {
                return 100;
            }
            if (this.maxDistance > 0)
            {
                return ResultInterpolation(value, this.maxDistance);
            }
            return 0;
        }

        private static float ResultInterpolation(float value, float classification)
        {
            // Computes 100 − 50·(value/scale)², floored at 0. Value 5 with scale 10 gives 87.5,
            // value 10 gives 50, and anything past about 14.1 gives 0.
            return Mathf.Max(0, (100 - Mathf.Pow((value / classification), 2) * 50));
        }
        
        /// <summary>
        /// Runs the ComputeContour coroutine to completion on the calling thread.
        /// </summary>
        private void ComputeContourNow()
        {
            IEnumerator routine = ComputeContour();
            while (routine.MoveNext())
            {
            }
        }

        private Texture2D DuplicateTexture(Texture source)
        {
            RenderTexture renderTex = RenderTexture.GetTemporary(
                source.width,
                source.height,
                0,
                RenderTextureFormat.Default,
                RenderTextureReadWrite.Linear);

            // Blits into a temporary render target and reads it back into a new Texture2D. It then
            // restores the previous active target and releases the temporary one.
            Graphics.Blit(source, renderTex);
            RenderTexture previous = RenderTexture.active;
            RenderTexture.active = renderTex;
            Texture2D readableText = new Texture2D(source.width, source.height);
            readableText.ReadPixels(new Rect(0, 0, renderTex.width, renderTex.height), 0, 0);
            readableText.Apply();
            RenderTexture.active = previous;
            RenderTexture.ReleaseTemporary(renderTex);
            return readableText;
        }
    }
}
