/*
 * Sorts one binary or colour shape image into a circle, triangle, square, rectangle, pentagon,
 * hexagon, star or registered custom shape, and also offers static helpers that compare point
 * sets. Classify takes one outline from RetrieveContour. It simplifies that outline coarsely with
 * the circle factor and tests how round it is. It then simplifies it again with
 * perimeter-dependent factors and checks vertex count, convexity and interior angles in a fixed
 * order, where the first test that passes decides the result. Pixel sizes go to world units
 * through the serialized camera. Start creates the custom-shape list, so AddCustomShape and
 * Classify depend on Start having run.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using OpenCvSharp;
using UnityEngine.Rendering;
using UnityEngine.UI;
using Rect = OpenCvSharp.Rect;

namespace DorraFen
{
    /// <summary>
    /// Most tuning fields are percentages. They set either an ApproxPolyDP epsilon as a share of
    /// the perimeter or a tolerance band around an ideal value.
    /// </summary>
    public class ADShapeEvaluator : MonoBehaviour
    {
        /// <summary>
        /// Epsilon percentage for perimeters from SmallPolygonLength up to BigPolygonLength.
        /// Example: a perimeter of 400 px with factor 2 gives an epsilon of 8 px.
        /// </summary>
        public float MaximumApproxPolygonFactor;
        /// <summary>
        /// Used when the perimeter is below SmallPolygonLength.
        /// </summary>
        public float SmallMaximumApproxPolygonFactor;
        public float SmallPolygonLength;
        /// <summary>
        /// Used when the perimeter is at least BigPolygonLength. That check runs first, so it wins
        /// if the two length limits overlap.
        /// </summary>
        public float BigMaximumApproxPolygonFactor;
        public float BigPolygonLength;
        /// <summary>
        /// Band half-width in percent. A value f accepts ideal*f/100 up to ideal*(200-f)/100. For
        /// example, f=90 around 90° accepts 81°..99°. The same band limits the width/height ratio
        /// that counts as a square, and it also sets the star angle limits.
        /// </summary>
        public float MaximumRegularPolygonApprox;

        public float MaximumApproxCirclePolygonFactor;
        /// <summary>
        /// With value r, every raw contour point must lie within r% to (200-r)% of the mean radius.
        /// For example, r=80 with a mean radius of 50 px accepts 40..60 px.
        /// </summary>
        public float MaximumApproxCircleRadiusFactor;
        /// <summary>
        /// Passed through unchanged to the ADCircle that is built.
        /// </summary>
        public int CircleSides;

        /// <summary>
        /// Stays null until Start runs. Definitions are tried in the order they were added.
        /// </summary>
        private List<ADCustomShapeDefinition> _CustomShapes;

        /// <summary>
        /// Must be assigned. Every pixel-to-world conversion reads it.
        /// </summary>
        [SerializeField]
        private UnityEngine.Camera _MainCamera;

        void Start()
        {
            this._CustomShapes = new List<ADCustomShapeDefinition>();
            // The handler is static, so the subscription needs no instance.
            Application.lowMemory += OnLowMemory;
        }

        /// <summary>
        /// Needs Start to have created the list first.
        /// </summary>
        public void AddCustomShape(ADCustomShapeDefinition shape)
        {
            this._CustomShapes.Add(shape);
        }

        /// <summary>
        /// shape is passed by ref because debug mode replaces it with a drawing of the approximated
        /// outline. When no test matches, a plain ADShape comes back.
        /// </summary>
        public ADShape Classify(ref Mat shape, bool debug = false)
        {
            Point[] unapproxContour;
            RetrieveContour(ref shape, out unapproxContour);
            Point[] approx;
            // The static overload is called with only the circle factor. Its defaults (small
            // length 0, big length 10000) make the circle factor apply to every perimeter below
            // 10000 px.
            RetrieveApproxPoly(ref unapproxContour, out approx, MaximumApproxCirclePolygonFactor);

            // More than nine vertices only marks a circle candidate. If the radius check below
            // fails, control falls through to the polygon tests, so a ten-vertex star can still be
            // recognised later.
            if (approx.Length > 9)
            {
                // Circle
                Vector2 centroid = CentroidVector(ref approx);

                if (debug)
                {
                    shape = new Mat(shape.Size(), MatType.CV_8UC3, new Scalar(0, 0, 0));
                    // color cycles through 1..7. Its three bits choose which of B, G and R get
                    // 127.5, so color 5 (binary 101) draws (127.5, 0, 127.5).
                    for (int i = 0, color = 1; i < approx.Length; i++, color = 1 + (i % 7))
                    {
                        Cv2.Line(shape, approx[i], approx[(i + 1) % approx.Length], new Scalar((color / 4 % 2) * 127.5, (color / 2 % 2) * 127.5, (color % 2) * 127.5), 3);
                    }
                    // Each vertex gets a white dot.
                    foreach (Point p in approx) Cv2.Circle(shape, p, 8, new Scalar(255, 255, 255), 8);
                }
                
                float meanRadius = MeanRadius(ref approx, centroid);
                bool circleMatch = true;
                float minThreshold = (meanRadius * MaximumApproxCircleRadiusFactor / 100);
                float maxThreshold = (meanRadius * (200 - MaximumApproxCircleRadiusFactor) / 100);
                // Every raw boundary point is tested, not only the approximated vertices, so a
                // single point outside the band rejects the circle.
                for (int i = 0; i < unapproxContour.Length; i++)
                {
                    Vector2 point = new Vector2(unapproxContour[i].X, unapproxContour[i].Y);
                    float difference = Vector2.Distance(centroid, point);
                    if (difference < minThreshold || difference > maxThreshold)
                    {
                        circleMatch = false;
                        break;
                    }
                }
                if (circleMatch)
                {
                    return new ADCircle(this.ConvertPixelToWorldUnit(meanRadius), CircleSides);
                }
            }

            // Replaces the coarse approximation with the perimeter-dependent one that all the
            // polygon tests below use.
            this.RetrieveApproxPoly(ref unapproxContour, out approx);
            if (debug)
            {
                shape = new Mat(shape.Size(), MatType.CV_8UC3, new Scalar(0, 0, 0));
                for (int i = 0, color = 1; i < approx.Length; i++, color = 1 + (i % 7))
                {
                    Cv2.Line(shape, approx[i], approx[(i+1)%approx.Length], new Scalar((color/4%2) * 127.5, (color / 2 %2) * 127.5, (color %2) * 127.5), 3);
                }
                foreach (Point p in approx) Cv2.Circle(shape, p, 8, new Scalar(255, 255, 255), 8);
            }

            float[] vertices;
            float[] angles;            
            // angles[i] is the unsigned angle at vertex i between the edges to its previous and
            // next vertices, in the range 0..180°.
            ComputePolyDimensionsAndAngles(ref approx, out vertices, out angles);

            // Any three-vertex outline becomes a triangle without an angle check. Its vertices are
            // converted to world coordinates with y flipped.
            if (approx.Length == 3)
            {
                // Triangle
                return new ADTriangle(this.ConvertPointToWorldVector(ref approx));
            }

            // Square, rectangle
            if (approx.Length == 4 && this.RegularPolygon(ref angles, 90))
            {
                // MinAreaRect supplies the side lengths and the tilt angle. The tilt is negated
                // before it is handed to the shape.
                RotatedRect rect = Cv2.MinAreaRect(approx);
                float width = rect.Size.Width;
                float height = rect.Size.Height;

                // Example: with MaximumRegularPolygonApprox=90, width 100 and height 95 give a
                // ratio of 1.05, which falls inside 0.9..1.1, so the result is a square. Width 100
                // and height 60 give 1.67, so the result is a rectangle.
                if (width / height >= MaximumRegularPolygonApprox / 100 && width / height <= (200 - MaximumRegularPolygonApprox) / 100)
                {
                    // The square's side is the mean of the two measured sides.
                    return new ADSquare(this.ConvertPixelToWorldUnit((width + height) / 2), -rect.Angle);
                }
                else
                {
                    return new ADRectangle(this.ConvertPixelToWorldUnit(width), this.ConvertPixelToWorldUnit(height), -rect.Angle);
                }
            }
            // Convexity is required here, and every angle must fall in the band around 105°.
            if (approx.Length == 5 && Cv2.IsContourConvex(approx) && this.RegularPolygon(ref angles, 105)) {
                Vector2 center = CentroidVector(ref approx);
                float meanRadius = MeanRadius(ref approx, center);
                // Vector2.SignedAngle keeps the direction; y is negated because image rows grow
                // downward while world y grows upward.
                float rotation = Vector2.SignedAngle(Vector2.up, new Vector2(approx[0].X - center.x, -(approx[0].Y - center.y)));

                // The pentagon's size is the mean distance from its centroid to its vertices. Its
                // rotation is the signed angle from world up to the first vertex.
                return new ADPentagon(this.ConvertPixelToWorldUnit(meanRadius), rotation);
            }
            // Hexagon
            if (approx.Length == 6 && Cv2.IsContourConvex(approx) && this.RegularPolygon(ref angles, 120))
            {
                // Hexagon rotation is measured from world right, whereas the pentagon and star
                // measure from up.
                Vector2 centroid = CentroidVector(ref approx);
                float meanRadius = MeanRadius(ref approx, centroid);
                float rotation = Vector2.SignedAngle(Vector2.right, new Vector2(approx[0].X - centroid.x, -(approx[0].Y - centroid.y)));

                return new ADHexagon(this.ConvertPixelToWorldUnit(meanRadius), rotation);
            }

            // Star
            if (approx.Length == 10 && !Cv2.IsContourConvex(approx))
            {
                bool starMatch1 = true;
                bool starMatch2 = true;
                // Example: with f=90 the accepted tip angles are 13.5°..46.5°.
                float minThreshold = 15 * MaximumRegularPolygonApprox / 100;
                float maxThreshold = 30 * (200 - MaximumRegularPolygonApprox * 0.5f) / 100;
                // Tips and notches alternate. Depending on which vertex ApproxPolyDP lists first,
                // the tips sit at even or odd indices, so each parity is tested separately and
                // passing either one is enough.
                for (int i = 0; i < 10; i += 2)
                {
                    if (angles[i] < minThreshold || angles[i] > maxThreshold)
                    {
                        starMatch1 = false;
                        break;
                    }
                }
                for (int i = 1; i < 10; i += 2)
                {
                    if (angles[i] < minThreshold || angles[i] > maxThreshold)
                    {
                        starMatch2 = false;
                        break;
                    }
                }

                if (starMatch2 || starMatch1)
                {
                    // Splits the outline into the even-index and odd-index vertex sets, which are
                    // the tips and the notches in whichever order.
                    Point[] polygon1 = new Point[5];
                    Point[] polygon2 = new Point[5];
                    for (int i = 0; i < 5; i++)
                    {
                        polygon1[i] = approx[2 * i];
                        polygon2[i] = approx[2 * i + 1];
                    }

                    Vector2 center = CentroidVector(ref approx);
                    // approx[0] may be a tip or a notch, so the rotation depends on where the
                    // outline starts.
                    float rotation = Vector2.SignedAngle(Vector2.up, new Vector2(approx[0].X - center.x, -(approx[0].Y - center.y)));
                    // Each set's radius is measured around its own centroid. Min and Max then turn
                    // the pair into inner and outer radii, whatever the parity of the tips.
                    float meanRadius1 = ConvertPixelToWorldUnit(MeanRadius(ref polygon1, CentroidVector(ref polygon1)));
                    float meanRadius2 = ConvertPixelToWorldUnit(MeanRadius(ref polygon2, CentroidVector(ref polygon2)));

                    return new ADStar(Mathf.Min(meanRadius1, meanRadius2), Mathf.Max(meanRadius1, meanRadius2), rotation);
                }
            }

            // Custom shapes are matched only when at least one is registered; otherwise
            // unmatched outlines return a plain ADShape.
            if (this._CustomShapes.Count == 0)
            {
                // Custom matching runs only when at least one definition is registered.
                return new ADShape();
            }

            // Custom Shape
            Rect rectangle = Cv2.BoundingRect(unapproxContour);

            // A black single-channel canvas, 5 px larger than the bounding box on each side. The
            // offset in DrawContours moves the box's top-left corner to (5,5), and the outline is
            // drawn 1 px wide in white.
            Mat normalizedMat = new Mat(new Size(rectangle.Size.Width + 10, rectangle.Size.Height + 10), MatType.CV_8UC1, new Scalar(0, 0, 0));
            Cv2.DrawContours(normalizedMat, new Point[][] { unapproxContour }, 0, new Scalar(255, 255, 255), 1, LineTypes.Link8, null, int.MaxValue, new Point(-1 * rectangle.TopLeft.X + 5, -1 * rectangle.TopLeft.Y + 5));            

            foreach (ADCustomShapeDefinition shapeDefinition in this._CustomShapes)
            {
                Mat resizedMat = new Mat();
                // Each definition rescales the canvas to its own size, then re-extracts the
                // outline. The image is single-channel, so RetrieveContour uses it without
                // thresholding.
                Cv2.Resize(normalizedMat, resizedMat, shapeDefinition.Size, 0, 0, InterpolationFlags.Linear);
                Point[] contour;
                RetrieveContour(ref resizedMat, out contour);

                // The first definition that matches wins. In debug mode the image is replaced
                // before returning.
                if (shapeDefinition.Match(ref contour))
                {
                    if (!debug)
                    {
                        return shapeDefinition.BuildShape();
                    }

                    shape = new Mat(resizedMat.Size(), MatType.CV_8UC3, new Scalar(0, 0, 0));
                    for (int i = 0, color = 1; i < contour.Length; i++, color = 1 + (i % 7))
                    {
                        Cv2.Line(shape, contour[i], contour[(i + 1) % contour.Length], new Scalar((color / 4 % 2) * 127.5, (color / 2 % 2) * 127.5, (color % 2) * 127.5), 3);
                    }

                    return shapeDefinition.BuildShape();
                }
            }            

            return new ADShape();
        }

        /// <summary>
        /// Returns the three Hu-moment comparison scores in the order I1, I2, I3, where 0 means an
        /// identical shape. In debug mode a is drawn green and b red on a canvas as large as the
        /// larger bounding box.
        /// </summary>
        public static float[] MatchShapes(ref Point[] a, ref Point[] b, out Mat debugMat, bool debug = false)
        {
            debugMat = null;
            if (debug)
            {
                Rect aRect = Cv2.BoundingRect(a);
                Rect bRect = Cv2.BoundingRect(b);

                Size dimensions = new Size(Mathf.Max(aRect.Width, bRect.Width), Mathf.Max(aRect.Height, bRect.Height));

                debugMat = new Mat(dimensions, MatType.CV_8UC3, new Scalar(0, 0, 0));

                // Shifts each outline so that its bounding box is centred in the shared canvas.
                Point offset = new Point(-aRect.X + (dimensions.Width - aRect.Width) / 2, -aRect.Y + (dimensions.Height - aRect.Height) / 2);
                Cv2.DrawContours(debugMat, new Point[][] { a }, 0, new Scalar(0, 255, 0), 5, LineTypes.Link8, null, int.MaxValue, offset);

                offset = new Point(-bRect.X + (dimensions.Width - bRect.Width) / 2, -bRect.Y + (dimensions.Height - bRect.Height) / 2);
                Cv2.DrawContours(debugMat, new Point[][] { b }, 0, new Scalar(0, 0, 255), 5, LineTypes.Link8, null, int.MaxValue, offset);
            }

            float match1 = Convert.ToSingle(Cv2.MatchShapes(a, b, ShapeMatchModes.I1));
            float match2 = Convert.ToSingle(Cv2.MatchShapes(a, b, ShapeMatchModes.I2));
            float match3 = Convert.ToSingle(Cv2.MatchShapes(a, b, ShapeMatchModes.I3));

            return new float[] { match1, match2, match3 };
        }

        /// <summary>
        /// Returns the symmetric Hausdorff distance, meaning the larger of the two directed
        /// distances. Before measuring, a can optionally be scaled, and both sets are moved so that
        /// their moment centroids meet at one centre. The input arrays are copied, not changed.
        /// </summary>
        public static float GetHausdorffDistance(ref Point[] a, ref Point[] b, bool scale, out Mat debugMat, bool debug = false)
        {
            debugMat = null;

            Rect aRect = Cv2.BoundingRect(a);
            Rect bRect = Cv2.BoundingRect(b);

            Point[] aScaled = new Point[a.Length];
            Point[] bScaled = new Point[b.Length];

            if (scale)
            {
                // The larger of the two ratios is used. Example: a is 50x100 and b is 100x150,
                // giving ratios 2 and 1.5, so a is scaled by 2 to 100x200.
                double scaleFactor = Math.Max(((double)bRect.Width / aRect.Width), ((double)bRect.Height / aRect.Height));
                for (int i = 0; i < a.Length; i++)
                {
                    aScaled[i].X = (int)Math.Round(a[i].X * scaleFactor);
                    aScaled[i].Y = (int)Math.Round(a[i].Y * scaleFactor);
                }

                // Recomputed so that the shared centre below uses a's scaled size.
                aRect = Cv2.BoundingRect(aScaled);
            }            

            Point aCentroid = scale ? CentroidPoint(ref aScaled) : CentroidPoint(ref a);
            Point bCentroid = CentroidPoint(ref b);

            // The centre is half of the larger width and height, using integer arithmetic.
            Point center = new Point(Mathf.Max(aRect.Width, bRect.Width) / 2, Mathf.Max(aRect.Height, bRect.Height) / 2);
            Point aOffset = center - aCentroid;
            Point bOffset = center - bCentroid;

            // Fills aScaled either from the already scaled points or from the original a, adding
            // the offset in both cases.
            for (int i = 0; i < a.Length; i++)
            {
                aScaled[i].X = scale ? aScaled[i].X + aOffset.X : a[i].X + aOffset.X;
                aScaled[i].Y = scale ? aScaled[i].Y + aOffset.Y : a[i].Y + aOffset.Y;
            }

            for (int i = 0; i < b.Length; i++)
            {
                bScaled[i].X = b[i].X + bOffset.X;
                bScaled[i].Y = b[i].Y + bOffset.Y;
            }

            if (!debug)
            {
                return Mathf.Max(HausdorffDistance(aScaled, bScaled), HausdorffDistance(bScaled, aScaled));
            }

            // The canvas is twice the centre, which equals the larger bounding box, rounded down
            // to even values.
            debugMat = new Mat(new Size(center.X * 2, center.Y * 2), MatType.CV_8UC3, new Scalar(0, 0, 0));
            Cv2.DrawContours(debugMat, new Point[][] { aScaled }, 0, new Scalar(0, 255, 0), 3);
            Cv2.DrawContours(debugMat, new Point[][] { bScaled }, 0, new Scalar(0, 0, 255), 3);

            return Mathf.Max(HausdorffDistance(aScaled, bScaled), HausdorffDistance(bScaled, aScaled));
        }

        /// <summary>
        /// Combines all contours of each set and scales every contour of a by a factor taken from
        /// the combined bounding boxes. It aligns the boxes' centres, not their moments. The points
        /// inside the caller's a and b arrays are changed in place. b must contain at least one
        /// contour because b[0] is read. abRelation and abClassification get one entry per contour
        /// in a.
        /// </summary>
        public static float GetHausdorffDistance(Point[][] a, Point[][] b, out int[] abRelation, out float[] abClassification, out Mat debugMat, bool debug = false)
        {
            // Each set's contours are joined in order, so index k in the loop below walks aPoints
            // in step with a[i][j].
            Point[] aPoints = new Point[0], bPoints = new Point[0];
            foreach (Point[] points in a)
            {
                int oldLength = aPoints.Length;
                Array.Resize(ref aPoints, oldLength + points.Length);
                Array.Copy(points, 0, aPoints, oldLength, points.Length);
            }
            foreach (Point[] points in b)
            {
                int oldLength = bPoints.Length;
                Array.Resize(ref bPoints, oldLength + points.Length);
                Array.Copy(points, 0, bPoints, oldLength, points.Length);
            }

            Rect aRect = Cv2.BoundingRect(aPoints);
            Rect bRect = Cv2.BoundingRect(bPoints);

            // Same rule as the single-set overload: the larger of the two width and height ratios.
            double scaleFactor = Math.Max(((double)bRect.Width / aRect.Width), ((double)bRect.Height / aRect.Height));
            for (int i = 0, k = 0; i < a.Length; i++)
            {
                for (int j = 0; j < a[i].Length; j++, k++)
                {
                    a[i][j].X = (int)Math.Round(a[i][j].X * scaleFactor);
                    a[i][j].Y = (int)Math.Round(a[i][j].Y * scaleFactor);
                    aPoints[k].X = (int)Math.Round(aPoints[k].X * scaleFactor);
                    aPoints[k].Y = (int)Math.Round(aPoints[k].Y * scaleFactor);
                }
            }

            // The centre of a's unscaled bounding box, scaled afterwards. The halving is integer
            // division, so it happens before the scaling.
            Point aCentroid = new Point((aRect.X + aRect.Width / 2) * scaleFactor, (aRect.Y + aRect.Height / 2) * scaleFactor);
            Point bCentroid = new Point(bRect.X + bRect.Width / 2, bRect.Y + bRect.Height / 2);

            // The shared centre is half of the larger scaled size.
            Point center = new Point(Math.Max(aRect.Width * scaleFactor, bRect.Width) / 2, Math.Max(aRect.Height * scaleFactor, bRect.Height) / 2);
            Point aOffset = center - aCentroid;
            Point bOffset = center - bCentroid;

            for (int i = 0, k = 0; i < a.Length; i++)
            {
                for (int j = 0; j < a[i].Length; j++, k++)
                {
                    a[i][j].X += aOffset.X;
                    a[i][j].Y += aOffset.Y;
                    aPoints[k].X += aOffset.X;
                    aPoints[k].Y += aOffset.Y;
                }
            }

            for (int i = 0, k = 0; i < b.Length; i++)
            {
                for (int j = 0; j < b[i].Length; j++, k++)
                {
                    b[i][j].X += bOffset.X;
                    b[i][j].Y += bOffset.Y;
                    bPoints[k].X += bOffset.X;
                    bPoints[k].Y += bOffset.Y;
                }
            }

            abRelation = new int[a.Length];
            abClassification = new float[a.Length];
            // For each contour of a, finds the contour of b with the smallest directed distance
            // from a[i] to b[j]. Because the test is strict, a tie keeps the lower index.
            for (int i = 0; i < a.Length; i++)
            {
                abClassification[i] = HausdorffDistance(a[i], b[0]);
                abRelation[i] = 0;   

                for (int j = 1; j < b.Length; j++)
                {
                    float distance = HausdorffDistance(a[i], b[j]);
                    if (distance < abClassification[i])
                    {
                        abClassification[i] = distance;
                        abRelation[i] = j;
                    }
                }
            }

            if (!debug)
            {
                debugMat = null;
                return Mathf.Max(HausdorffDistance(aPoints, bPoints), HausdorffDistance(bPoints, aPoints));
            }

            // The debug canvas covers the larger of a's scaled box and b's box. Contours of a are
            // drawn green and contours of b red.
            debugMat = new Mat(new Size(Math.Max(aRect.Width * scaleFactor, bRect.Width), Math.Max(aRect.Height * scaleFactor, bRect.Height)), MatType.CV_8UC3, new Scalar(0, 0, 0));
            for (int i = 0; i < a.Length; i++)
            {
                Cv2.DrawContours(debugMat, a, i, new Scalar(0, 255, 0), 3);
            }
            for (int i = 0; i < b.Length; i++)
            {
                Cv2.DrawContours(debugMat, b, i, new Scalar(0, 0, 255), 3);
            }
            return Mathf.Max(HausdorffDistance(aPoints, bPoints), HausdorffDistance(bPoints, aPoints));
        }

        /// <summary>
        /// Every angle must fall in the band. With 90° and f=90, that means 81°..99°.
        /// </summary>
        private bool RegularPolygon(ref float[] angles, float regularAngle)
        {
            float minThreshold = regularAngle * MaximumRegularPolygonApprox / 100;
            float maxThreshold = regularAngle * (200 - MaximumRegularPolygonApprox) / 100;
            foreach (float f in angles) if (f < minThreshold || f > maxThreshold) return false;
            return true;
        }

        /// <summary>
        /// Images with three or more channels become grayscale and are inverse-thresholded at 127,
        /// so dark shapes on a light background turn white. Other images are cloned unchanged. List
        /// mode also returns inner outlines as candidates. The result is an empty array when
        /// nothing is found.
        /// </summary>
        public static void RetrieveContour(ref Mat mat, out Point[] contour, bool debug = false)
        {
            Mat normalizedImage;
            if (mat.Channels() > 2)
            {
                Mat grayscale = new Mat();
                Cv2.CvtColor(mat, grayscale, ColorConversionCodes.BGR2GRAY);
                normalizedImage = new Mat();
                Cv2.Threshold(grayscale, normalizedImage, 127, 255, ThresholdTypes.BinaryInv);
            }
            else
            {
                normalizedImage = mat.Clone();
            }
            HierarchyIndex[] hierarchyIndexes;
            // ApproxNone keeps every boundary pixel, and Classify's radius test checks each one of
            // them.
            Cv2.FindContours(normalizedImage, out var contours, out hierarchyIndexes, RetrievalModes.List, ContourApproximationModes.ApproxNone);
            
            if(contours.Length == 0)
            {
                contour = new Point[0];
            } else
            {
                contour = contours[0];
            }

            if (debug)
            {
                // In debug mode mat is replaced by a black image, with each found contour drawn in
                // a random colour.
                mat = new Mat(mat.Size(), MatType.CV_8UC3, new Scalar(0, 0, 0));
                Cv2.DrawContours(mat, contours, 0, new Scalar(UnityEngine.Random.Range(0, 255), UnityEngine.Random.Range(0, 255), UnityEngine.Random.Range(0, 255)), 3);
            }

            if (contours.Length > 1)
            {
                // Ranking by convex-hull perimeter ignores concave detail, so a ragged outline
                // counts only by its outer extent. Because the comparison is strict, the earlier
                // contour wins a tie.
                double biggestArcLength = Cv2.ArcLength(Cv2.ConvexHull(contour), true);
                for (int i = 1; i < contours.Length; i++)
                {
                    if (debug)
                    {
                        Cv2.DrawContours(mat, contours, i, new Scalar(UnityEngine.Random.Range(0, 255), UnityEngine.Random.Range(0, 255), UnityEngine.Random.Range(0, 255)), 3);
                    }
                    double currentArcLength = Cv2.ArcLength(Cv2.ConvexHull(contours[i]), true);
                    if (currentArcLength > biggestArcLength)
                    {
                        biggestArcLength = currentArcLength;
                        contour = contours[i];
                    }
                }
            }
        }

        /// <summary>
        /// Chooses the epsilon percentage from the closed perimeter. Example: with limits 100 and
        /// 1000, a perimeter of 300 uses approximationFactor, 50 uses smallApproximationFactor and
        /// 1200 uses bigApproximationFactor.
        /// </summary>
        private static void RetrieveApproxPoly(ref Point[] contour, out Point[] approxPoly, float approximationFactor, float smallPolygonLength = 0, float smallApproximationFactor = 0, float bigPolygonLength = 10000, float bigApproximationFactor = 0)
        {
            double arcLength = Cv2.ArcLength(contour, true);
            if (arcLength >= bigPolygonLength)
            {
                approxPoly = Cv2.ApproxPolyDP(contour, arcLength * bigApproximationFactor / 100, true);
            } 
            else if (arcLength >= smallPolygonLength)
            {
                approxPoly = Cv2.ApproxPolyDP(contour, arcLength * approximationFactor / 100, true);
            } else
            {
                approxPoly = Cv2.ApproxPolyDP(contour, arcLength * smallApproximationFactor / 100, true);
            }            
        }

        /// <summary>
        /// Instance form that supplies the Inspector settings. Classify uses it for the polygon
        /// tests.
        /// </summary>
        public void RetrieveApproxPoly(ref Point[] contour, out Point[] approxPoly)
        {
            RetrieveApproxPoly(ref contour, out approxPoly, this.MaximumApproxPolygonFactor, this.SmallPolygonLength, this.SmallMaximumApproxPolygonFactor, this.BigPolygonLength, this.BigMaximumApproxPolygonFactor);
        }

        /// <summary>
        /// dimensions[i] is the length of the edge from vertex i to vertex i+1, wrapping at the
        /// end. points must not be empty, since the last element is read first.
        /// </summary>
        private static void ComputePolyDimensionsAndAngles(ref Point[] points, out float[] dimensions, out float[] angles)
        {
            dimensions = new float[points.Length];
            angles = new float[points.Length];

            // a starts at the last vertex so that vertex 0 has a previous neighbour. The loop then
            // slides the window (a, b, c) forward by one vertex each step.
            Vector2 a = new Vector2(points[points.Length - 1].X, points[points.Length - 1].Y);
            Vector2 b = new Vector2(points[0].X, points[0].Y);
            for (int i = 0; i < points.Length; i++)
            {
                Vector2 c = new Vector2(points[(i + 1) % points.Length].X, points[(i + 1) % points.Length].Y);

                dimensions[i] = Vector2.Distance(b, c);

                Vector2 ba = a - b;
                Vector2 bc = c - b;

                float angle = Vector2.Angle(ba, bc);
                angles[i] = angle;

                a = b;
                b = c;
            }
        }

        /// <summary>
        /// The scale is the world distance between screen points (0,0,0) and (1,0,0), and it is
        /// multiplied by the pixel count.
        /// </summary>
        private float ConvertPixelToWorldUnit(float pixels)
        {
            Vector3 origin = _MainCamera.ScreenToWorldPoint(Vector3.zero);
            Vector3 v = _MainCamera.ScreenToWorldPoint(Vector3.right);
            return pixels * Vector3.Distance(origin, v);
        }

        private Vector3[] ConvertPointToWorldVector(ref Point[] points)
        {
            Vector3[] points2 = new Vector3[points.Length];
            for (int i = 0; i < points.Length; i++)
            {
                // y is negated for the same reason given in Classify, and z stays 0.
                points2[i] = new Vector3(this.ConvertPixelToWorldUnit(points[i].X), -this.ConvertPixelToWorldUnit(points[i].Y));
            }
            return points2;
        }

        /// <summary>
        /// The centroid of the area enclosed by the points, computed from their moments as M10/M00
        /// and M01/M00.
        /// </summary>
        private static Point CentroidPoint(ref Point[] approxPoly)
        {
            Moments m = Cv2.Moments(approxPoly);
            return new Point(m.M10 / m.M00, m.M01 / m.M00);
        }

        private static Vector2 CentroidVector(ref Point[] approxPoly)
        {
            Moments m = Cv2.Moments(approxPoly);
            return new Vector2(Convert.ToSingle(m.M10 / m.M00), Convert.ToSingle(m.M01 / m.M00));
        }

        /// <summary>
        /// The arithmetic mean distance from the points to the given centroid, in pixels.
        /// </summary>
        private static float MeanRadius(ref Point[] approxPoly, Vector2 centroid)
        {
            float mean = 0;
            for (int i = 0; i < approxPoly.Length; i++)
            {
                Vector2 p = new Vector2(approxPoly[i].X, approxPoly[i].Y);
                float d = Vector2.Distance(centroid, p);
                mean += d;
            }

            mean /= approxPoly.Length;

            return mean;
        }

        /// <summary>
        /// Registered in Start. It logs, unloads unused assets and forces a garbage collection.
        /// </summary>
        static void OnLowMemory()
        {
            Debug.Log("[ShapeEvaluator] OnLowMemory LOW MEMORY!");
            Resources.UnloadUnusedAssets();
            GC.Collect();

        }

        // Hausdorff distance computation from point set A to point set B
        // Naive O(n^2) implementation
        private static float HausdorffDistance(IEnumerable<Point> a, Point[] b)
        {
            // The directed distance is the largest, over the points of a, of each point's distance
            // to its nearest point in b. If b is empty, each point of a keeps the starting value
            // 1000000. If a is empty, the result is 0.
            float minDistance;
            float maxMinDistance = 0;
            foreach (var pointa in a)
            {
                minDistance = 1000000;
                foreach (var pointb in b)
                {
                    int dx = pointa.X - pointb.X;
                    int dy = pointa.Y - pointb.Y;
                    float distance = Mathf.Sqrt(dx * dx + dy * dy);
                    if (distance < minDistance)
                    {
                        minDistance = distance;
                    }
                    // No need to continue if it's the minimum distance possible
                    if (Math.Abs(minDistance) < float.Epsilon)
                    {
                        break;
                    }
                }
                maxMinDistance = Math.Max(maxMinDistance, minDistance);
            }
            return maxMinDistance;
        }
    }
}
