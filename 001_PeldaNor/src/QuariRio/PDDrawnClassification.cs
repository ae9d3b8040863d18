/*
 * Turns a finished stroke into a recognised shape. After the stroke ends, the print camera renders
 * the line to an image for the store to classify, and a recognised shape replaces the line with a
 * coloured mesh, its own collider and a drag joint. Awake starts a looping draw sound and the
 * Classify coroutine, which waits for PDFreezeMoving.Freeze to drop, stops the sound and gives the
 * object a random colour and particle effect through a PDShapeCollisionDetector. Short or
 * unrecognised strokes keep their line and only take the colour.
 */
using System.Collections;
using System.Collections.Generic;
using FluxUnity;
using UnityEngine;
using UnityEngine.UI;

namespace QuariRio
{
    public class PDDrawnClassification : PDSheetGameObject
    {
        public float MaximumClosedLineDistance;
        public GameObject[] ParticleSystems;
        public Color[] Colors = { Color.red, Color.green, Color.blue, Color.magenta, Color.yellow, Color.cyan };
        /// <summary>
        /// Static, so the first Text found by any instance is shared with all later ones and shows
        /// the recognised shape name.
        /// </summary>
        private static Text _Text;

        private Camera _MainCamera;
        private PDCustomDrawingManagerSettings _Settings;
        
        private void Awake()
        {
            _MainCamera = Camera.main;
            StartCoroutine(Classify());
            FluxDispatcher<PDDispatcher>.Instance.Dispatch(new PDPlayAudioShot
            {
                Type = PDAudioType.Draw,
                Loop = true
            });
            
            _Settings = FindObjectOfType<PDCustomDrawingManagerSettings>();

            if (_Text != null) return;
            
            Text[] foundText = FindObjectsOfType<Text>();
            if (foundText.Length != 0)
            {
                _Text = foundText[0];
            }
        }

        private void OnDestroy()
        {
            FluxDispatcher<PDDispatcher>.Instance.Dispatch(new PDStopAudioShot
            {
                Type = PDAudioType.Draw
            });
            RemoveFromSheet();
        }

        IEnumerator Classify()
        {
            // Freeze is held while a stroke is in progress, so classification starts only after
            // release.
            while (PDFreezeMoving.Freeze)
            {
                yield return new WaitForEndOfFrame();
            }
            
            FluxDispatcher<PDDispatcher>.Instance.Dispatch(new PDStopAudioShot
            {
                Type = PDAudioType.Draw
            });

            int randomColorIndex = Random.Range(0, Colors.Length);
            Color myColor = Colors[randomColorIndex];
            int randomEmitterIndex = Random.Range(0, ParticleSystems.Length);

            PDShapeCollisionDetector collisionDetector = gameObject.AddComponent<PDShapeCollisionDetector>();
            collisionDetector.Color = myColor;
            collisionDetector.ParticleSystem = ParticleSystems[randomEmitterIndex];
            collisionDetector.DrawnClassification = this;
            
            LineRenderer lineRenderer = GetComponent<LineRenderer>();
            if (lineRenderer.positionCount >= 6) //A shape should have at least six vertices (two on each corner for a triangle)
            {
                // Endpoints closer than MaximumClosedLineDistance make the line loop before it is
                // printed, so the captured image shows a closed outline.
                if (Vector3.Distance(lineRenderer.GetPosition(0),
                        lineRenderer.GetPosition(lineRenderer.positionCount - 1)) <
                    MaximumClosedLineDistance)
                {
                    lineRenderer.loop = true;
                }

                PDPrintCamera printCamera = PDStore.Instance.PrintCamera;
                int oldLayer = gameObject.layer;
                // The print capture uses the print camera's target layer, so the object moves
                // there for the capture and is put back straight after.
                gameObject.layer = printCamera.TargetLayer;

                var drawnTexture = printCamera.PrintObjectToTexture();
         
                gameObject.layer = oldLayer;

                PDShape classifiedShape = PDStore.Instance.Classify(ref drawnTexture);
                if (classifiedShape.IsRecognized)
                {
                    MKExternal.MKExternalInterface.Instance.TrackAnalyticsEvent(
						PDStore.Instance.AnalyticsCategory, "Drawn Shape", classifiedShape.ToString());
                    if (_Text != null)
                    {
                        _Text.text = classifiedShape.ToString();
                    }

                    if (DrawShape(ref classifiedShape, myColor))
                    {
                        FluxDispatcher<PDDispatcher>.Instance.Dispatch(new PDPlayAudioShot
                        {
                            Type = PDAudioType.Transformation
                        });
                        
                        // Snaps the shape to the configured depth when its z differs by more than
                        // 0.01.
                        if (_Settings != null && System.Math.Abs(transform.position.z - _Settings.DrawnObjectsTargetZed) > 0.01f)
                        {
                            transform.position = new Vector3(transform.position.x, 
                                transform.position.y, _Settings.DrawnObjectsTargetZed);
                        }
                        
                        // Leaving here skips the colouring below, which applies only when no mesh
                        // replaced the line.
                        yield break;
                    }
                }
            }
            lineRenderer.startColor = myColor;
            lineRenderer.endColor = myColor;
        }

        /// <summary>
        /// Builds a child holding the classified mesh, rotated by the shape's rotation and given
        /// its collider. It aligns the child with the stroke by matching the minimum x and y of the
        /// stroke points with those of the rotated mesh vertices. Returns false, leaving the stroke
        /// untouched, when ToMesh gives null. Otherwise the line and polygon collider are removed,
        /// and a disabled TargetJoint2D anchored at the centroid and a PDDraggableObject are added.
        /// </summary>
        private bool DrawShape(ref PDShape pdShape, Color myColor)
        {
            Mesh mesh = pdShape.ToMesh();
            if (mesh == null) return false;

            GameObject shapeGameObject = new GameObject("Shape");
            shapeGameObject.transform.parent = transform;
            shapeGameObject.transform.Rotate(0, 0, pdShape.ShapeRotation);
            shapeGameObject.tag = gameObject.tag;
            shapeGameObject.layer = LayerMask.NameToLayer("Drawing");

            MeshFilter filter = shapeGameObject.AddComponent<MeshFilter>();
            shapeGameObject.AddComponent<MeshRenderer>().material = new Material(PDStore.Instance.UnlitShader) {color = myColor};

            filter.mesh = mesh;
            pdShape.AddCollider(ref shapeGameObject);

            LineRenderer lineRenderer = GetComponent<LineRenderer>();
            Vector3[] positions = new Vector3[lineRenderer.positionCount];
            lineRenderer.GetPositions(positions);

            Vector2 ulCorner = GetTopLeft(positions, 0);
            Vector2 ulVertex = GetTopLeft(mesh.vertices, pdShape.ShapeRotation);

            // For a stroke corner (1, 2) and a mesh corner (−0.5, −0.5) the child sits at (1.5,
            // 2.5).
            shapeGameObject.transform.position = ulCorner - ulVertex;

            GetComponent<PDShapeCollisionDetector>().Size = pdShape.Area();

            Destroy(lineRenderer);
            Destroy(GetComponent<PolygonCollider2D>());

            TargetJoint2D targetJoint = gameObject.AddComponent<TargetJoint2D>();
            targetJoint.anchor = ulCorner - ulVertex + pdShape.Centroid();
            targetJoint.autoConfigureTarget = false;
            targetJoint.enabled = false;
            
            gameObject.AddComponent<PDDraggableObject>();
            
            return true;
        }

        /// <summary>
        /// Returns the smallest x and y among the points after rotating them by angle degrees about
        /// the origin; the search starts from three times the world position of the screen's
        /// top-right corner as an upper bound.
        /// </summary>
        private Vector3 GetTopLeft(IEnumerable<Vector3> points, float angle)
        {
            float rad = angle * ((float) System.Math.PI / 180.0f);
            float cosA = Mathf.Cos(rad);
            float sinA = Mathf.Sin(rad);

            Vector3 screenSize3 = 3.0f * _MainCamera.ScreenToWorldPoint(new Vector3(Screen.width, Screen.height));
            float minX = screenSize3.x;
            float minY = screenSize3.y;

            foreach (Vector3 point in points)
            {
                float rotX = point.x * cosA - point.y * sinA;
                // Rotates the point by the angle, matching the z rotation applied to the shape.
                float rotY = point.y * cosA + point.x * sinA;

                minX = Mathf.Min(minX, rotX);
                minY = Mathf.Min(minY, rotY);
            }

            return new Vector3(minX, minY);
        }
    }
}
