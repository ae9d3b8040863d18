/*
 * Turns a finished stroke into a recognized physics shape, or just colors the stroke when
 * recognition fails. Awake starts the Classify coroutine and a looping draw sound. Classify waits
 * while the shared ADFreezeMoving.Freeze flag is set, stops the sound, attaches an
 * ADShapeCollisionDetector with a random color and particle prefab, closes strokes whose ends
 * nearly meet, prints the stroke through the store's print camera and asks the store to classify
 * that image. On success DrawShape builds a child mesh in place of the LineRenderer, adds a
 * disabled TargetJoint2D and makes the object draggable. OnDestroy stops the draw sound and
 * detaches the object from its sheet.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using FluxUnity;
using UnityEngine;
using UnityEngine.UI;

namespace DorraFen
{
    public class ADDrawnClassification : ADSheetGameObject
    {
        public float MaximumClosedLineDistance;
        public GameObject[] ParticleSystems;

        /// <summary>
        /// Static, so one label is shared by every instance; Awake fills it from the first Text the
        /// scene search returns and skips the search once it is set.
        /// </summary>
        private static Text _Text;

        private Camera _MainCamera;
        private ADCustomDrawingManagerSettings _Settings;

        public Color[] Colors = {Color.red, Color.green, Color.blue, Color.magenta, Color.yellow, Color.cyan};

        private void Awake()
        {
            _MainCamera = Camera.main;
            StartCoroutine(Classify());

            // Play draw audio shot on loop!
            FluxDispatcher<ADDispatcher>.Instance.Dispatch(new ADPlayAudioShot
            {
                Type = ADAudioType.Draw,
                Loop = true
            });

            // The settings object may be absent; Classify moves the object to the target depth
            // only when it was found.
            _Settings = FindObjectOfType<ADCustomDrawingManagerSettings>();
            if (_Text != null) return;

            Text[] texts = FindObjectsOfType<Text>();
            if (texts.Length == 0) return;
            _Text = texts[0];
        }

        private void OnDestroy()
        {
            FluxDispatcher<ADDispatcher>.Instance.Dispatch(new ADStopAudioShot
            {
                Type = ADAudioType.Draw,
            });

            // Drops this object from its sheet's tracked list so the sheet no longer holds a
            // destroyed object.
            RemoveFromSheet();
        }

        IEnumerator Classify()
        {
            // Freezing if another drawing is being processed so it can still be read
            while (ADFreezeMoving.Freeze) yield return new WaitForEndOfFrame();

            // Stop draw audio on loop!
            FluxDispatcher<ADDispatcher>.Instance.Dispatch(new ADStopAudioShot
            {
                Type = ADAudioType.Draw,
            });

            // Random color and particle system to play
            int randomColorIndex = UnityEngine.Random.Range(0, Colors.Length);
            Color myColor = Colors[randomColorIndex];
            // Random.Range with int bounds excludes its upper bound, so any index from 0 to Length
            // - 1 can come out for either array.
            int randomParticleSystem = UnityEngine.Random.Range(0, ParticleSystems.Length);

            // The detector gets the same color as the stroke's final rendering, and only shapes of
            // equal color react to each other on collision.
            ADShapeCollisionDetector cd = gameObject.AddComponent<ADShapeCollisionDetector>();
            cd.Color = myColor;
            cd.ParticleSystem = ParticleSystems[randomParticleSystem];
            cd.DrawnClassification = this;

            LineRenderer lineRenderer = GetComponent<LineRenderer>();
            // Strokes with fewer than six points skip closing and recognition and fall through to
            // plain coloring at the end.
            if (lineRenderer.positionCount >= 6)
            {
                //  Closing polygon so it can be drawn
                if (Vector3.Distance(lineRenderer.GetPosition(0), lineRenderer.GetPosition(lineRenderer.positionCount - 1)) < MaximumClosedLineDistance)
                {
                    // Example: with MaximumClosedLineDistance 0.5, a stroke from (0, 0) ending at
                    // (0.3, 0.2) has ends about 0.36 apart and is closed into a loop.
                    lineRenderer.loop = true;
                }

                ADStore store = FluxBaseMonoBehaviourStore<ADStore>.Instance;

                // Change layer to print camera target layer, so it can be printed later
                ADPrintCamera printCamera = store.PrintCamera;
                // The print camera's culling mask includes TargetLayer, so the stroke must sit on
                // that layer while printing; the old layer is put back right after so the main
                // view keeps showing it.
                int oldLayer = gameObject.layer;
                gameObject.layer = printCamera.TargetLayer;
                OpenCvSharp.Mat proPrinted = printCamera.PrintObjectToTexture();
                //  Restoring drawing layers
                gameObject.layer = oldLayer;

                // Recognize form based at printed image
                ADShape proResult = store.Classify(ref proPrinted, false);

                // An unrecognized result leaves the LineRenderer in place and reaches the coloring
                // at the end.
                if (proResult.IsRecognized)
                {
                    // Show predicted shape
                    if (_Text != null)
                    {
                        _Text.text = proResult.ToString();
                    }

                    // DrawShape returns false when the shape yields no mesh; the stroke is then
                    // colored like an unrecognized one.
                    if (DrawShape(ref proResult, myColor))
                    {
                        FluxDispatcher<ADDispatcher>.Instance.Dispatch(new ADPlayAudioShot {Type = ADAudioType.Transformation});

                        if (_Settings != null)
                        {
                            // Only moves the object when its z differs from the configured depth
                            // by more than 0.01; x and y are kept.
                            if (Math.Abs(transform.position.z - _Settings.DrawnObjectsTargetZed) > 0.01f)
                            {
                                transform.position = new Vector3(transform.position.x, transform.position.y, _Settings.DrawnObjectsTargetZed);
                            }
                        }

                        // Ends the coroutine so a recognized shape skips the stroke coloring
                        // below.
                        yield break;
                    }
                }
            }

            lineRenderer.startColor = myColor;
            lineRenderer.endColor = myColor;
        }

        /// <summary>
        /// Draw shape of the object
        /// </summary>
        private bool DrawShape(ref ADShape pdShape, Color myColor)
        {
            // Returns false before anything is created or removed when the shape has no mesh.
            Mesh mesh = pdShape.ToMesh();
            if (mesh == null) return false;

            GameObject go = new GameObject("Shape");
            go.transform.parent = transform;
            // ShapeRotation is applied in degrees about z; GetTopLeft below uses the same angle
            // for the mesh corner.
            go.transform.Rotate(0, 0, pdShape.ShapeRotation);
            go.tag = gameObject.tag;
            go.layer = LayerMask.NameToLayer("Drawing");

            MeshFilter mf = go.AddComponent<MeshFilter>();
            MeshRenderer mr = go.AddComponent<MeshRenderer>();
            mr.material = new Material(FluxBaseMonoBehaviourStore<ADStore>.Instance.UnlitShader) {color = myColor};
            mf.mesh = mesh;

            pdShape.AddCollider(ref go);

            // Position shape
            LineRenderer lineRenderer = GetComponent<LineRenderer>();
            Vector3[] points = new Vector3[lineRenderer.positionCount];
            lineRenderer.GetPositions(points);
            Vector2 pointsTopLeft = GetTopLeft(points, 0);
            Vector2 meshTopLeft = GetTopLeft(mesh.vertices, pdShape.ShapeRotation);
            // The stroke corner is taken unrotated and the mesh corner with the child's rotation,
            // so the subtraction lays the rotated mesh's minimum corner on the stroke's; Vector2
            // drops z, so the child lands at z 0. Example: stroke minimum (2, 1) and mesh minimum
            // (-0.5, -0.5) give (2.5, 1.5).
            go.transform.position = pointsTopLeft - meshTopLeft;

            // Collider Stuff
            GetComponent<ADShapeCollisionDetector>().Size = pdShape.Area();
            // With the mesh in place the stroke's line and polygon collider are removed; the
            // shape's area, set just above, is the Size that scales explosions.
            Destroy(lineRenderer);
            Destroy(GetComponent<PolygonCollider2D>());

            TargetJoint2D joint = gameObject.AddComponent<TargetJoint2D>();
            // The anchor is the child offset plus the shape centroid; the joint starts disabled,
            // and with automatic target off its target stays unset here.
            joint.anchor = pointsTopLeft - meshTopLeft + pdShape.Centroid();
            joint.autoConfigureTarget = false;
            joint.enabled = false;

            // Draggable Object
            gameObject.AddComponent<ADDraggableObject>();

            return true;
        }

        /// <summary>
        /// Rotates each point by angle degrees about the origin and returns the smallest rotated x
        /// and y, with z 0. Three times the world point of the screen's top-right corner gives the
        /// starting values, which are returned as they are for an empty input. Example: angle 90
        /// maps (1, 2) to (-2, 1).
        /// </summary>
        private Vector3 GetTopLeft(IEnumerable<Vector3> points, float angle)
        {
            float asRadians = angle * Mathf.PI / 180.0f;
            float cosTheta = Mathf.Cos(asRadians);
            float sinTheta = Mathf.Sin(asRadians);

            Vector3 screenSize = 3 * _MainCamera.ScreenToWorldPoint(new Vector3(Screen.width, Screen.height));
            float left = screenSize.x;
            float top = screenSize.y;

            // Go over all points to get the extreme values right
            foreach (Vector3 point in points)
            {
                float left1 = point.x * cosTheta - point.y * sinTheta;
                float top1 = point.y * cosTheta + point.x * sinTheta;
                left = Mathf.Min(left, left1);
                top = Mathf.Min(top, top1);
            }

            return new Vector3(left, top);
        }
    }
}
