/*
 * Classifies one drawn outline held in an OpenCV image as a shape object, and provides static
 * helpers that compare contours. Classify takes the dominant contour from RetrieveContour and
 * tests it as a circle using a coarse polygon approximation. If that fails, it approximates the
 * contour again with size-dependent factors and picks a triangle, square, rectangle, pentagon,
 * hexagon or star from the vertex count and angles. Outlines that fit none of these are drawn into
 * a padded image and tried against the registered custom definitions in order. Pixel sizes become
 * world units through the assigned camera, and the custom list exists only after Start has run.
 */
using System;
using System.Collections.Generic;
using OpenCvSharp;
using Rect = OpenCvSharp.Rect;
using Size = OpenCvSharp.Size;
using UnityEngine;

namespace QuariRio
{
    public class PDShapeEvaluator : MonoBehaviour
    {
        /// <summary>
        /// Percent of the closed perimeter used as the ApproxPolyDP tolerance for outlines whose
        /// perimeter is at least SmallPolygonLength but below BigPolygonLength.
        /// </summary>
        public float MaximumApproxPolygonFactor;

        /// <summary>
        /// Tolerance percent used instead when the perimeter is below SmallPolygonLength.
        /// </summary>
        public float SmallMaximumApproxPolygonFactor;
        public float SmallPolygonLength;
        
        /// <summary>
        /// Tolerance percent used when the perimeter is at least BigPolygonLength; this test is
        /// checked before the small one.
        /// </summary>
        public float BigMaximumApproxPolygonFactor;
        public float BigPolygonLength;

        /// <summary>
        /// Tolerance in percent shared by the angle and aspect checks: a value v accepts v% to (200
        /// - v)% of the target, so 90 accepts 81 to 99 degrees around 90.
        /// </summary>
        public float MaximumRegularPolygonApprox;
        
        /// <summary>
        /// Tolerance percent for the coarse approximation run before the circle test.
        /// </summary>
        public float MaximumApproxCirclePolygonFactor;
        /// <summary>
        /// Band for each raw contour point's distance to the centroid: 80 with a mean radius of 50
        /// px accepts 40 to 60 px.
        /// </summary>
        public float MaximumApproxCircleRadiusFactor;

        public int CircleSides;

        /// <summary>
        /// Searched in insertion order; it is created in Start, so AddCustomShape and Classify must
        /// run after Start.
        /// </summary>
        private List<PDCustomShapeDefinition> _CustomShapes;

        /// <summary>
        /// Supplies the world size of one pixel for every built-in result, so it must be assigned
        /// before those shapes are classified.
        /// </summary>
        [SerializeField] private Camera _MainCamera;

        #region MonoBehaviours

        private void Start()
        {
            _CustomShapes = new List<PDCustomShapeDefinition>();
            // The handler is static; it only unloads unused assets and forces a collection and
            // touches no evaluator state.
            Application.lowMemory += OnLowMemory;
        }

        #endregion

        #region Public Methods

        public void AddCustomShape(PDCustomShapeDefinition shape)
        {
            _CustomShapes.Add(shape);
        }

        /// <summary>
        /// shape is passed by ref because debug mode replaces it with a colour drawing of the
        /// approximation that decided the result; without debug the Mat is left as given.
        /// </summary>
        public PDShape Classify(ref Mat shape, bool debug = false)
        {
            Point[] contour;
            RetrieveContour(ref shape, out contour);

            Point[] approxPoly;
            // With a small length of 0 and a big length of 10000, any contour under 10000 px of
            // perimeter uses MaximumApproxCirclePolygonFactor; longer ones get a tolerance of
            // zero.
            RetrieveApproxPoly(ref contour, out approxPoly,
                MaximumApproxCirclePolygonFactor, 0.0f, 0.0f, 10000, 0.0f);
            // A smooth curve keeps many vertices after approximation, so only outlines with more
            // than nine vertices are tested as circles; everything else falls through.
            if (approxPoly.Length > 9)
            {
                var centroidV2 = CentroidVector(ref approxPoly);

                if (debug)
                {
                    shape = Mat.Zeros(shape.Size(), MatType.CV_8UC3);
                    // The colour index runs from 1 to 7, and its three bits choose which channels
                    // get 127.5. For example, 5 (binary 101) gives (127.5, 0, 127.5). Zero is
                    // never used, so no edge is black on the black canvas.
                    for (int i = 0, color = 1; i < approxPoly.Length; i++)
                    {
                        Cv2.Line(shape,
                            approxPoly[i], approxPoly[(i + 1) % approxPoly.Length],
                            new Scalar((color / 4 % 2) * 127.5, (color / 2 % 2) * 127.5,
                                (color % 2) * 127.5),
                            3);
                        color = 1 + ((i + 1) % 7);
                    }

                    foreach (var point in approxPoly)
                        Cv2.Circle(shape,
                            point,
                            8, Scalar.White, 8);
                }

                // The radius is averaged over the approximated vertices, but the band test below
                // checks every raw contour point, so a single bulge or dent rejects the circle.
                var radius = MeanRadius(ref approxPoly, centroidV2);

                var isCircle = true;
                var radiusA = radius * MaximumApproxCircleRadiusFactor / 100.0f;
                var radiusB = radius * (200.0f - MaximumApproxCircleRadiusFactor) / 100.0f;
                for (var i = 0; i < contour.Length; i++)
                {
                    var p = new Vector2(contour[i].X, contour[i].Y);
                    var r = Vector2.Distance(centroidV2, p);
                    if (r < radiusA || r > radiusB)
                    {
                        isCircle = false;
                        break;
                    }
                }

                if (isCircle) return new PDCircle(ConvertPixelToWorldUnit(radius), CircleSides);
            }

            // This pass uses the perimeter-dependent factors, and its vertex count drives all the
            // checks below.
            RetrieveApproxPoly(ref contour, out approxPoly);

            if (debug)
            {
                shape = Mat.Zeros(shape.Size(), MatType.CV_8UC3);
                for (int i = 0, color = 1; i < approxPoly.Length; i++)
                {
                    Cv2.Line(shape,
                        approxPoly[i], approxPoly[(i + 1) % approxPoly.Length],
                        new Scalar((color / 4 % 2) * 127.5, (color / 2 % 2) * 127.5, (color % 2) * 127.5),
                        3);
                    color = 1 + ((i + 1) % 7);
                }

                foreach (var point in approxPoly)
                    Cv2.Circle(shape,
                        point,
                        8, Scalar.White, 8);
            }

            // Both arrays follow vertex order; angles[i] is the angle at vertex i between its two
            // neighbours, from 0 to 180 degrees.
            ComputePolyDimensionsAndAngles(ref approxPoly, out var dimensions, out var angles);

            if (approxPoly.Length == 3)
                return new PDTriangle(ConvertPointToWorldVector(ref approxPoly));

            // With MaximumRegularPolygonApprox at 90, all four corners must lie between 81 and 99
            // degrees.
            if (approxPoly.Length == 4 && RegularPolygon(ref angles, 90.0f))
            {
                var rotatedRect = Cv2.MinAreaRect(approxPoly);
                var width = rotatedRect.Size.Width;
                var height = rotatedRect.Size.Height;
                // The ratio width/height must lie in v% to (200 - v)%. With 90, a 100x108 box
                // (ratio 0.93) becomes a square of side 104 px, while a 100x120 box becomes a
                // rectangle. Both results get the negated rect angle.
                if (width / height >= (MaximumRegularPolygonApprox / 100.0f) &&
                    width / height <= ((200 - MaximumRegularPolygonApprox) / 100.0f))
                    return new PDSquare(ConvertPixelToWorldUnit((width + height) / 2.0f), -rotatedRect.Angle);

                return new PDRectangle(ConvertPixelToWorldUnit(width), ConvertPixelToWorldUnit(height),
                    -rotatedRect.Angle);
            }

            // The convexity check keeps concave five-vertex outlines out even when their angles
            // pass the 105-degree band.
            if (approxPoly.Length == 5 && Cv2.IsContourConvex(approxPoly) && RegularPolygon(ref angles, 105.0f))
            {
                var centroidV2 = CentroidVector(ref approxPoly);
                var radius = MeanRadius(ref approxPoly, centroidV2);
                // Vector2.Angle is unsigned, so the rotation is 0 to 180 degrees from straight
                // down to the first vertex and does not record which side that vertex is on.
                var rotation = Vector2.Angle(Vector2.down,
                    new Vector2(approxPoly[0].X - centroidV2.x, approxPoly[0].Y - centroidV2.y));
                return new PDPentagon(ConvertPixelToWorldUnit(radius), rotation);
            }

            if (approxPoly.Length == 6 && Cv2.IsContourConvex(approxPoly) && RegularPolygon(ref angles, 120.0f))
            {
                var centroidV2 = CentroidVector(ref approxPoly);
                var radius = MeanRadius(ref approxPoly, centroidV2);
                // The hexagon's rotation is measured from the right-pointing axis instead, using
                // the same unsigned angle to vertex 0.
                var rotation = Vector2.Angle(Vector2.right,
                    new Vector2(approxPoly[0].X - centroidV2.x, approxPoly[0].Y - centroidV2.y));
                return new PDHexagon(ConvertPixelToWorldUnit(radius), rotation);
            }

            // Only non-convex ten-vertex outlines are tried as stars, which excludes convex
            // ten-sided polygons.
            if (approxPoly.Length == 10 && !Cv2.IsContourConvex(approxPoly))
            {
                bool iRegular = true, pRegular = true;
                // The band here is asymmetric: with 90 it is 13.5 to 46.5 degrees (15 x 0.9 and 30
                // x 1.55), and only one of the two alternating vertex sets has to fall inside it.
                float minAngle = (15.0f) * MaximumRegularPolygonApprox / 100.0f;
                float maxAngle = (30.0f) * (200 - MaximumRegularPolygonApprox*0.5f) / 100.0f;

                for (int i = 0; i < 10; i += 2)
                {
                    if (angles[i] < minAngle || angles[i] > maxAngle)
                    {
                        iRegular = false;
                        break;
                    }
                }
                
                for (int i = 1; i < 10; i += 2)
                {
                    if (angles[i] < minAngle || angles[i] > maxAngle)
                    {
                        pRegular = false;
                        break;
                    }
                }

                if (pRegular || iRegular)
                {
                    // Even-indexed vertices go to p and odd ones to i. Which set holds the tips
                    // depends on where the approximation started, so the two radii are ordered
                    // with Min and Max afterwards.
                    var p = new Point[5];
                    var i = new Point[5];

                    for (int n = 0; n < 5; n++)
                    {
                        p[n] = approxPoly[2 * n];
                        i[n] = approxPoly[2 * n + 1];
                    }

                    var centroid = CentroidVector(ref approxPoly);
                    // The rotation uses the centroid of all ten vertices and vertex 0, which may
                    // be a tip or an inner corner.
                    var rotation = Vector2.Angle(Vector2.down,
                        new Vector2(approxPoly[0].X - centroid.x, approxPoly[0].Y - centroid.y));

                    var radiusIn = ConvertPixelToWorldUnit(MeanRadius(ref p, CentroidVector(ref p)));
                    var radiusOut = ConvertPixelToWorldUnit(MeanRadius(ref i, CentroidVector(ref i)));

                    return new PDStar(Mathf.Min(radiusIn, radiusOut), Mathf.Max(radiusIn, radiusOut), rotation);
                }
            }

            // Custom shapes are only tried once at least one is registered; with none,
            // any outline that failed the built-in tests returns a plain PDShape.
            if (_CustomShapes.Count == 0)
            {
                return new PDShape();
            }

            // The outline is moved so its bounding box starts at (5,5) in an image 10 px larger.
            // For example, a box at (100,40) sized 30x20 gives a 40x30 image with points shifted
            // by (-95,-35).
            var rect = Cv2.BoundingRect(contour);
            var img = new Mat(new Size(rect.Size.Width + 10, rect.Size.Height + 10), MatType.CV_8UC1,
                new Scalar(0, 0, 0));
            Cv2.DrawContours(img, new[] {contour}, 0, new Scalar(255, 255, 255), 1, LineTypes.Link8, null,
                Int32.MaxValue, new Point(-1 * rect.TopLeft.X + 5, -1 * rect.TopLeft.Y + 5));

            // The first matching definition wins. Each try resizes the padded outline to that
            // definition's Size and extracts a new contour, so Match sees a contour at the
            // definition's scale.
            foreach (var customShape in _CustomShapes)
            {
                var matchImg = new Mat();
                Cv2.Resize(img, matchImg, customShape.Size, 0, 0, InterpolationFlags.Linear);
                RetrieveContour(ref matchImg, out var matchContour);

                var match = customShape.Match(ref matchContour);
                if (match)
                {
                    if (!debug)
                        return customShape.BuildShape();

                    // In debug mode, shape is replaced by the matched contour at the definition's
                    // size before the same result is returned.
                    shape = Mat.Zeros(matchImg.Size(), MatType.CV_8UC3);
                    for (int i = 0, color = 1; i < matchContour.Length; i++)
                    {
                        Cv2.Line(shape,
                            matchContour[i], matchContour[(i + 1) % matchContour.Length],
                            new Scalar((color / 4 % 2) * 127.5, (color / 2 % 2) * 127.5,
                                (color % 2) * 127.5),
                            3);
                        color = 1 + ((i + 1) % 7);
                    }

                    return customShape.BuildShape();
                }
            }

            // Reached when every registered definition rejects the outline.
            return new PDShape();
        }

        /// <summary>
        /// Returns OpenCV's three Hu-moment comparison scores for modes I1, I2 and I3, in that
        /// order, with 0 for identical moments. In debug mode both outlines are centred on a canvas
        /// as large as the bigger bounding box in each dimension, a in green and b in red (BGR
        /// order).
        /// </summary>
        public static float[] MatchShapes(ref Point[] a, ref Point[] b, out Mat debugMat, bool debug = false)
        {
            debugMat = null;

            if (debug)
            {
                var rectA = Cv2.BoundingRect(a);
                var rectB = Cv2.BoundingRect(b);
                var size = new Size(Mathf.Max(rectA.Width, rectB.Width), Mathf.Max(rectA.Height, rectB.Height));
                debugMat = new Mat(size, MatType.CV_8UC3, new Scalar(0, 0, 0));
                Cv2.DrawContours(debugMat, new[] {a}, 0, new Scalar(0, 255, 0),
                    5, LineTypes.Link8, null, Int32.MaxValue,
                    new Point(-rectA.X + (size.Width - rectA.Width) / 2,
                        -rectA.Y + (size.Height - rectA.Height) / 2));
                Cv2.DrawContours(debugMat, new[] {b}, 0, new Scalar(0, 0, 255),
                    5, LineTypes.Link8, null, Int32.MaxValue,
                    new Point(-rectB.X + (size.Width - rectB.Width) / 2,
                        -rectB.Y + (size.Height - rectB.Height) / 2));
            }

            var i1 = Cv2.MatchShapes(a, b, ShapeMatchModes.I1, 0.0);
            var i2 = Cv2.MatchShapes(a, b, ShapeMatchModes.I2, 0.0);
            var i3 = Cv2.MatchShapes(a, b, ShapeMatchModes.I3, 0.0);

            return new[] {Convert.ToSingle(i1), Convert.ToSingle(i2), Convert.ToSingle(i3)};
        }

        /// <summary>
        /// Computes the symmetric Hausdorff distance after moving both point sets so their area
        /// centroids meet at the centre of a shared canvas. With scale set, a is first multiplied
        /// by the larger of the width and height ratios: a at 50x100 against b at 100x100 gives a
        /// factor of 2. The inputs stay unchanged, and shifted copies are compared.
        /// </summary>
        public static float GetHausdorffDistance(ref Point[] a, ref Point[] b, bool scale, out Mat debugMat, bool debug = false)
        {
            debugMat = null;
            
            var aRect = Cv2.BoundingRect(a);
            var bRect = Cv2.BoundingRect(b);

            var aNew = new Point[a.Length];
            var bNew = new Point[b.Length];
            
            if (scale)
            {
                var scaleFactor = Math.Max((double)bRect.Width / aRect.Width,
                    (double)bRect.Height / aRect.Height);
                for (var i = 0; i < a.Length; i++)
                {
                    aNew[i].X = (int)Math.Round(a[i].X * scaleFactor);
                    aNew[i].Y = (int)Math.Round(a[i].Y * scaleFactor);
                }

                aRect = Cv2.BoundingRect(aNew);
            }
            
            // The centroids come from moments, so they are area centres rather than vertex
            // averages.
            var aCenter = scale ? CentroidPoint(ref aNew) : CentroidPoint(ref a);
            var bCenter = CentroidPoint(ref b);
            
            // centerMax is half the larger bounding box in each dimension; it is where both
            // centroids are placed and also the middle of the debug canvas.
            var centerMax = new Point(Mathf.Max(aRect.Width, bRect.Width) / 2, Mathf.Max(aRect.Height, bRect.Height) / 2);
            var aOffset = centerMax - aCenter;
            var bOffset = centerMax - bCenter;
            
            for (var i = 0; i < a.Length; i++)
            {
                aNew[i].X = scale ? aNew[i].X + aOffset.X : a[i].X + aOffset.X;
                aNew[i].Y = scale ? aNew[i].Y + aOffset.Y : a[i].Y + aOffset.Y;
            }

            for (var i = 0; i < b.Length; i++)
            {
                bNew[i].X = b[i].X + bOffset.X;
                bNew[i].Y = b[i].Y + bOffset.Y;
            }

            // The two directed distances can differ, so the larger of the two is returned.
            if (!debug) return Mathf.Max(HausdorffDistance(aNew, bNew), HausdorffDistance(bNew, aNew));
            debugMat = new Mat(new Size(centerMax.X * 2, centerMax.Y * 2), MatType.CV_8UC3,
                new Scalar(0, 0, 0));
            Cv2.DrawContours(debugMat, new[] {aNew}, 0, new Scalar(0, 255, 0),
                3);
            Cv2.DrawContours(debugMat, new[] {bNew}, 0, new Scalar(0, 0, 255),
                3);

            return Mathf.Max(HausdorffDistance(aNew, bNew), HausdorffDistance(bNew, aNew));
        }

        /// <summary>
        /// Applies the same idea to groups of contours, but a and b are modified in place. Every
        /// point of a is scaled by the larger width/height ratio, and both groups are shifted so
        /// their bounding-box centres meet. Scaling always happens here, and alignment uses box
        /// centres, not moments.
        /// </summary>
        public static float GetHausdorffDistance(Point[][] a, Point[][] b, out int[] abRelation, out float[] abClassification, out Mat debugMat, bool debug = false)
        {
            var aRect = new Rect();
            var bRect = new Rect();

            var aContour = new Point[0];
            var bContour = new Point[0];

            // Each group is joined into one array for its bounding box and for the overall
            // distance.
            foreach (var contour in a)
            {
                var offset = aContour.Length;
                Array.Resize(ref aContour, offset + contour.Length);
                Array.Copy(contour, 0, aContour, offset, contour.Length);
            }

            foreach (var contour in b)
            {
                var offset = bContour.Length;
                Array.Resize(ref bContour, offset + contour.Length);
                Array.Copy(contour, 0, bContour, offset, contour.Length);
            }

            aRect = Cv2.BoundingRect(aContour);
            bRect = Cv2.BoundingRect(bContour);

            var scaleFactor = Math.Max((double)bRect.Width / aRect.Width,
                (double)bRect.Height / aRect.Height);

            // aContour is walked with a running index in the order it was built, so it stays
            // point-for-point equal to the jagged a.
            var index = 0;
            for (var i = 0; i < a.Length; i++)
            {
                for (var j = 0; j < a[i].Length; j++)
                {
                    a[i][j].X = (int) Math.Round(a[i][j].X * scaleFactor);
                    a[i][j].Y = (int) Math.Round(a[i][j].Y * scaleFactor);

                    aContour[index].X = (int) Math.Round(aContour[index].X * scaleFactor);
                    aContour[index].Y = (int) Math.Round(aContour[index].Y * scaleFactor);
                    index++;
                }
            }
            
            // Scaling is about the origin, so the original box centre times the factor matches
            // where the scaled points now lie.
            var aCenter = new Point((aRect.X + aRect.Width / 2) * scaleFactor, 
                (aRect.Y + aRect.Height / 2) * scaleFactor);
            var bCenter = new Point(bRect.X + bRect.Width / 2, 
                bRect.Y + bRect.Height / 2);

            var centerMax = new Point(Math.Max(aRect.Width*scaleFactor, bRect.Width) / 2,
                Math.Max(aRect.Height*scaleFactor, bRect.Height) / 2);
            var aOffset = centerMax - aCenter;
            var bOffset = centerMax - bCenter;
            
            index = 0;
            for (var i = 0; i < a.Length; i++)
            {
                for (var j = 0; j < a[i].Length; j++)
                {
                    a[i][j].X += aOffset.X;
                    a[i][j].Y += aOffset.Y;

                    aContour[index].X += aOffset.X;
                    aContour[index].Y += aOffset.Y;
                    index++;
                }
            }
            
            index = 0;
            for (var i = 0; i < b.Length; i++)
            {
                for (var j = 0; j < b[i].Length; j++)
                {
                    b[i][j].X += bOffset.X;
                    b[i][j].Y += bOffset.Y;

                    bContour[index].X += bOffset.X;
                    bContour[index].Y += bOffset.Y;
                    index++;
                }
            }

            // abRelation[i] holds the index of the b contour with the smallest directed distance
            // from a[i], and a tie keeps the lower index. b must hold at least one contour because
            // b[0] seeds the search.
            abRelation = new int[a.Length];
            abClassification = new float[a.Length];
            
            for (int i = 0; i < a.Length; i++)
            {
                abClassification[i] = HausdorffDistance(a[i], b[0]);
                abRelation[i] = 0;
                for (int j = 1; j < b.Length; j++)
                {
                    float dist = HausdorffDistance(a[i], b[j]);
                    if (dist < abClassification[i])
                    {
                        abClassification[i] = dist;
                        abRelation[i] = j;
                    }
                }
            }
            
            if (!debug)
            {
                debugMat = null;
                // The returned distance is between the combined groups, independent of the
                // per-contour pairing above.
                return Mathf.Max(HausdorffDistance(aContour, bContour), HausdorffDistance(bContour, aContour));
            }

            debugMat = new Mat(
                new Size(Math.Max(aRect.Width*scaleFactor, bRect.Width), 
                    Math.Max(aRect.Height*scaleFactor, bRect.Height)), MatType.CV_8UC3,
                new Scalar(0, 0, 0));
            for (int i = 0; i < a.Length; i++)
                Cv2.DrawContours(debugMat, a, i, new Scalar(0, 255, 0), 3);
            for (int i = 0; i < b.Length; i++)
                Cv2.DrawContours(debugMat, b, i, new Scalar(0, 0, 255), 3);

            return Mathf.Max(HausdorffDistance(aContour, bContour), HausdorffDistance(bContour, aContour));
        }
        
        #endregion

        #region Agent Shape Detection

        /// <summary>
        /// Returns true only if every angle lies between regularAngle*v/100 and
        /// regularAngle*(200-v)/100. An empty array passes.
        /// </summary>
        private bool RegularPolygon(ref float[] angles, float regularAngle)
        {
            float minAngle = (regularAngle) * MaximumRegularPolygonApprox / 100.0f;
            float maxAngle = (regularAngle) * (200 - MaximumRegularPolygonApprox) / 100.0f;

            foreach (var angle in angles)
            {
                if (angle < minAngle || angle > maxAngle)
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Returns the contour with the longest convex-hull perimeter in the image, or an empty
        /// array when there is none. Input with more than two channels is converted to grey and
        /// thresholded inversely at 127, so pixels at or below 127 become the foreground. One- and
        /// two-channel input is used as a copy.
        /// </summary>
        public static void RetrieveContour(ref Mat mat, out Point[] contour, bool debug = false)
        {
            Mat o;
            if (mat.Channels() > 2)
            {
                var gray = new Mat();
                Cv2.CvtColor(mat, gray, ColorConversionCodes.BGR2GRAY);
                o = new Mat();
                Cv2.Threshold(gray, o, 127, 255, ThresholdTypes.BinaryInv);
            }
            else o = mat.Clone();

            // List mode returns every contour without hierarchy. ApproxNone keeps every boundary
            // pixel, and the circle band test in Classify checks those pixels one by one.
            Cv2.FindContours(o, out var contours, out var _, RetrievalModes.List, ContourApproximationModes.ApproxNone);

            
            contour =  contours.Length == 0 ? new Point[0] : contour = contours[0];

            // In debug mode, mat is replaced by the found contours drawn in random colours.
            if (debug)
            {
                mat = Mat.Zeros(mat.Size(), MatType.CV_8UC3);
                Cv2.DrawContours(mat, contours, 0,
                    new Scalar(UnityEngine.Random.Range(0, 255), UnityEngine.Random.Range(0, 255), UnityEngine.Random.Range(0, 255)),
                    3);
            }

            if (contours.Length <= 1) return;

            /**
             * Convex hull algorithm
             ***/
            
            var contourLength = Cv2.ArcLength(Cv2.ConvexHull(contour), true);
            // The hull perimeter ignores dents and zig-zags, so contours are ranked by overall
            // extent. A contour must be strictly longer to replace the current one, so ties keep
            // the earlier contour.
            for (int i = 1; i < contours.Length; i++)
            {
                if (debug)
                    Cv2.DrawContours(mat, contours, i,
                        new Scalar(UnityEngine.Random.Range(0, 255), UnityEngine.Random.Range(0, 255), UnityEngine.Random.Range(0, 255)),
                        3);
                
                var length = Cv2.ArcLength(Cv2.ConvexHull(contours[i]), true);
                if (length <= contourLength) continue;
                contourLength = length;
                contour = contours[i];
            }
        }

        /// <summary>
        /// The tolerance is a percent of the closed perimeter and is picked by size: at least
        /// bigPolygonLength uses the big factor, otherwise at least smallPolygonLength uses
        /// approximationFactor, otherwise the small factor. For example, a perimeter of 400 with a
        /// factor of 2 gives an epsilon of 8 px.
        /// </summary>
        private static void RetrieveApproxPoly(ref Point[] contour, out Point[] approxPoly,
            float approximationFactor, float smallPolygonLength = 0.0f, float smallApproximationFactor = 0.0f,
            float bigPolygonLength = 10000.0f, float bigApproximationFactor = 0.0f)
        {
            var arcLength = Cv2.ArcLength(contour, true);
            approxPoly = arcLength >= bigPolygonLength
                ? Cv2.ApproxPolyDP(contour, arcLength * bigApproximationFactor / 100.0,
                    true)
                : arcLength >= smallPolygonLength
                    ? Cv2.ApproxPolyDP(contour, arcLength * approximationFactor / 100,
                        true)
                    : Cv2.ApproxPolyDP(contour, arcLength * smallApproximationFactor / 100,
                        true);
        }

        /// <summary>
        /// This overload supplies the size bands and factors from the serialized fields.
        /// </summary>
        public void RetrieveApproxPoly(ref Point[] contour, out Point[] approxPoly)
        {
            RetrieveApproxPoly(ref contour, out approxPoly, MaximumApproxPolygonFactor, SmallPolygonLength, SmallMaximumApproxPolygonFactor, BigPolygonLength, BigMaximumApproxPolygonFactor);
        }

        /// <summary>
        /// dimensions[i] is the length of the edge from vertex i to vertex i+1, wrapping at the
        /// end.
        /// </summary>
        private static void ComputePolyDimensionsAndAngles(ref Point[] points, out float[] dimensions,
            out float[] angles)
        {
            dimensions = new float[points.Length];
            angles = new float[points.Length];

            // prev starts at the last vertex so that vertex 0's angle uses its wrap-around
            // neighbour.
            Vector2 prev = new Vector2(points[points.Length - 1].X, points[points.Length - 1].Y);
            Vector2 current = new Vector2(points[0].X, points[0].Y);
            for (int i = 0; i < points.Length; ++i)
            {
                Vector2 next = new Vector2(points[(i + 1) % points.Length].X, points[(i + 1) % points.Length].Y);

                dimensions[i] = Vector2.Distance(current, next);
                Vector2 a = prev - current;
                Vector2 b = next - current;
                angles[i] = Vector2.Angle(a, b);

                prev = current;
                current = next;
            }
        }

        /// <summary>
        /// Multiplies by the world distance between the points that screen pixels (0,0) and (1,0)
        /// map to, so it converts lengths only. The same factor is used for both axes.
        /// </summary>
        private float ConvertPixelToWorldUnit(float pixels)
        {
            var a = _MainCamera.ScreenToWorldPoint(Vector3.zero);
            var b = _MainCamera.ScreenToWorldPoint(Vector3.right);

            return pixels * Vector3.Distance(a, b);
        }

        /// <summary>
        /// Vertices are only scaled, not translated, and Y is negated to flip the image's downward
        /// row axis.
        /// </summary>
        private Vector3[] ConvertPointToWorldVector(ref Point[] points)
        {
            var v = new Vector3[points.Length];
            for (int i = 0; i < points.Length; i++)
                v[i] = new Vector3(ConvertPixelToWorldUnit(points[i].X), -ConvertPixelToWorldUnit(points[i].Y));
            return v;
        }

        /// <summary>
        /// The centroid is M10/M00 and M01/M00, the centre of the enclosed area.
        /// </summary>
        private static Point CentroidPoint(ref Point[] approxPoly)
        {
            var m = Cv2.Moments(approxPoly);
            return new Point(m.M10 / m.M00, m.M01 / m.M00);
        }

        private static Vector2 CentroidVector(ref Point[] approxPoly)
        {
            var m = Cv2.Moments(approxPoly);
            return new Vector2(Convert.ToSingle(m.M10 / m.M00), Convert.ToSingle(m.M01 / m.M00));
        }

        /// <summary>
        /// Returns the plain average distance from each vertex to the given centroid.
        /// </summary>
        private static float MeanRadius(ref Point[] approxPoly, Vector2 centroid)
        {
            var radius = 0.0f;
            for (int i = 0; i < approxPoly.Length; i++)
            {
                Vector2 polyPoint = new Vector2(approxPoly[i].X, approxPoly[i].Y);
                radius += Vector2.Distance(centroid, polyPoint);
            }

            radius /= approxPoly.Length;
            return radius;
        }

        /// <summary>
        /// Logs the event, releases unused assets and forces a garbage collection.
        /// </summary>
        private static void OnLowMemory()
        {
            Debug.Log("[ShapeEvaluator] OnLowMemory LOW MEMORY!");
            Resources.UnloadUnusedAssets();
            GC.Collect();
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Returns the directed distance: over all points of a, the largest distance to the nearest
        /// point of b. The inner loop stops early on an exact hit. An empty a gives 0, and an empty
        /// b leaves each minimum at its starting value of 1000000.
        /// </summary>
        private static float HausdorffDistance(IEnumerable<Point> a, Point[] b)
        {
            float maxDist = 0;

            foreach (var p1 in a)
            {
                float minDist = 1000000;
                foreach (var p2 in b)
                {
                    int x = p1.X - p2.X;
                    int y = p1.Y - p2.Y;

                    float dist = Mathf.Sqrt(x * x + y * y);
                    if (dist < minDist)
                        minDist = dist;

                    if (dist == 0)
                        break;
                }

                maxDist = Math.Max(maxDist, minDist);
            }
            
            return maxDist;
        }
        
        #endregion
    }
}
