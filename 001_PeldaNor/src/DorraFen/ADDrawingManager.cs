/*
 * Turns mouse strokes into physics objects. A pointer object is pulled toward the mouse through
 * its TargetJoint2D on each FixedUpdate. Pressing the button spawns a clone of the Path prefab.
 * Holding it extends the clone's LineRenderer and its edge or polygon collider whenever the
 * pointer moves farther than verticesDistance. Releasing finishes the collider, sets mass and
 * centre of mass, and makes the body dynamic or static. ADFreezeMoving.Freeze is raised for the
 * duration of a stroke. Strokes that start on UI in layerMask or with a listed tag are ignored,
 * and finished strokes that are too short or have zero width are destroyed.
 */
namespace DorraFen
{
    using System.Collections.Generic;
    using FluxUnity;
    using UnityEngine;
    using UnityEngine.EventSystems;
    using UnityEngine.UI;

    public class ADDrawingManager : MonoBehaviour
    {
        public Camera camera;
        private LineRenderer pathLineRenderer;
        private EdgeCollider2D pathEdgeCollider;
        private PolygonCollider2D pathPolygonCollider;
        private Rigidbody2D pathRigidbody;
        private Color c1;
        private Color c2;
        /// <summary>
        /// Index of the last visible point in newVerticies_ and the LineRenderer.
        /// </summary>
        private int posCount;
        private float destroyCounter;
        public int CloneNumber;
        /// <summary>
        /// Kept as a field so that a vertex which skips the angle step reuses the previous
        /// segment's angle.
        /// </summary>
        private float colliderAngle;
        public GameObject Path;
        public GameObject massCenter;
        [HideInInspector] public GameObject mousePointer;
        private GameObject massCenterClone;
        private GameObject clone;
        /// <summary>
        /// Collider path relative to the clone; it stops growing once mouseHit latches.
        /// </summary>
        [HideInInspector] public List<Vector2> NewVertices = new List<Vector2>();
        /// <summary>
        /// Polygon outline built from NewVertices, with one offset point per side for each vertex.
        /// </summary>
        private List<Vector2> newVerticies2 = new List<Vector2>();
        /// <summary>
        /// Every visible point, added even after mouseHit; the spacing check measures from its last
        /// entry.
        /// </summary>
        private List<Vector2> newVerticies_ = new List<Vector2>();
        [HideInInspector] public Vector2 centerOfMass = Vector2.zero;
        /// <summary>
        /// Number of midpoint samples summed into centerOfMass; it divides that sum at release.
        /// </summary>
        private int centerOfMassCount;
        private RaycastHit2D hit;
        private RaycastHit2D mouseRay;
        private bool canDraw = true;
        public LayerMask layerMask;
        /// <summary>
        /// Latches true once the pointer raycast hits in Cut_After_Collision mode, and is cleared
        /// on release.
        /// </summary>
        private bool mouseHit;

        [Header("Line Settings")]
        public Color colorStart;
        public Color colorEnd;

        public PhysicsMaterial2D material;
        [Range(0f, 10f)] public float WidthStart;
        [Range(0f, 10f)] public float WidthEnd;
        [Range(0f, 5f)] public float verticesDistance;
        public bool fixedPosition;

        public bool IsPermanent;
        public float LifeTime;
        
        public ADColliderTypeChoices _AdColliderType;
        public bool showMassCenter;
        public int massCenterPrecision;

        public bool dynamicMass;
        [Range(0f, 10f)] public float massScale;
        [Range(-10f, 10f)] public float gravityScale;

        public ADOverlapHandlingChoices OverlapHandling;

        public bool FreezeWhileDrawing;

        [Header("Ex.: Wall,Groung,RedArea")]
        [Header("Tags divided by comma ',' where you can't draw.")]
        public string tagCantDraw = "";

        private string[] tagsCantdraw;

        public GraphicRaycaster Raycaster;
        
        
        private void Start()
        {
            Input.simulateMouseWithTouches = true;
            // Objects on the OnDraw layer don't collide with each other.
            Physics2D.IgnoreLayerCollision(LayerMask.NameToLayer("OnDraw"), LayerMask.NameToLayer("OnDraw"));
            mousePointer = GameObject.Find("MousePointer");
            // This and the following assignments override inspector values on every Start;
            // ADCustomDrawingManagerSettings reapplies its own values after one physics step.
            this.CloneNumber = 0;
            this.colorStart = Color.black;
            this.colorEnd = Color.black;
            this._AdColliderType = ADColliderTypeChoices.Polygon_Collider;
            this.IsPermanent = true;
            this.fixedPosition = false;
            this.showMassCenter = false;
            this.massCenterPrecision = 100;
            this.dynamicMass = true;
            this.massScale = 1;
            this.gravityScale = 1;
            this.OverlapHandling = ADOverlapHandlingChoices.Follow_The_Edge;
            this.FreezeWhileDrawing = true;
            // An empty tagCantDraw yields one empty entry, which the tag check skips.
            this.tagsCantdraw = tagCantDraw.Split(',');
            pathLineRenderer = Path.GetComponent<LineRenderer>();
            pathLineRenderer.useWorldSpace = false;
            pathLineRenderer.material = new Material(ADStore.Instance.PreMultiplyShader);
            pathLineRenderer.startColor = colorStart;
            pathLineRenderer.endColor = colorEnd;
            pathLineRenderer.startWidth = WidthStart;
            pathLineRenderer.endWidth = WidthEnd;
            posCount = 0;
        }

        private void FixedUpdate()
        {
            // The pointer is driven through its joint, so its position lags the mouse, and stroke
            // vertices follow that body rather than the raw cursor.
            mousePointer.GetComponent<TargetJoint2D>().target = camera.ScreenToWorldPoint(Input.mousePosition);
        }

        private void Update()
        {
            // A zero-direction raycast acts as a point test for layerMask colliders under the
            // pointer. It is used to cut the stroke.
            if (this.OverlapHandling == ADOverlapHandlingChoices.Cut_After_Collision)
            {
                //Gets mouse position raycast
                hit = Physics2D.Raycast(mousePointer.transform.position, Vector2.zero, Mathf.Infinity, layerMask);
            }
            
            if (Input.GetMouseButtonDown(0))
            {
                ADFreezeMoving.Freeze = true;
                if (EventSystem.current != null)
                {
                    PointerEventData pointerData = new PointerEventData(EventSystem.current) { position = Input.mousePosition };

                    var list = new List<RaycastResult>();
                    
                    // This UI raycast decides whether the stroke may draw. Any result on a
                    // layerMask layer or with a listed tag blocks it until release resets canDraw.
                    this.Raycaster.Raycast(pointerData, list);
                    foreach (var item in list)
                    {
                        if ((1 << item.gameObject.layer & this.layerMask) != 0)
                        {
                            canDraw = false;
                        }

                        foreach (string tag in this.tagsCantdraw)
                        {
                            if(string.IsNullOrEmpty(tag))
                                continue;
                            if(string.IsNullOrEmpty(item.gameObject.tag))
                                continue;
                            if (item.gameObject.CompareTag(tag))
                            {
                                canDraw = false;
                            }
                        }
                    }
                }
            
                if (canDraw)
                {
                    // The pointer is teleported to the cursor so the stroke starts there instead
                    // of where physics left it.
                    mousePointer.transform.position = camera.ScreenToWorldPoint(Input.mousePosition);
                    if (this.OverlapHandling == ADOverlapHandlingChoices.Cut_After_Collision)
                        mousePointer.GetComponent<CircleCollider2D>().isTrigger = false;
                    mousePointer.transform.localScale = new Vector3(WidthEnd, WidthEnd, WidthEnd);
                    
                    StartPrefab();
                    centerOfMassCount = 0;
                    centerOfMass = Vector2.zero;
                }
            }
            
            if (Input.GetMouseButton(0) && this.canDraw)
            {
                // mouseHit latches here and stays set until release, so later points extend only
                // the visible line.
                if (hit.collider!= null)
                {
                    mouseHit = true;
                }
                DrawVisibleLine();
            }
            
            if (Input.GetMouseButtonUp(0))
            {
                ADFreezeMoving.Freeze = false;
                if (canDraw)
                {
                    mousePointer.GetComponent<CircleCollider2D>().isTrigger = true;
                    mouseHit = false;
                    if (_AdColliderType == ADColliderTypeChoices.Edge_Collider)
                    {
                        NewVertices.Add(mousePointer.transform.position - clone.transform.position);
                    }
                    else
                    {
                        newVerticies2.Clear();
                        // The final pointer position is appended. The outline loop below stops one
                        // short of it, and the last vertex the loop does reach keeps the previous
                        // segment's angle because i < Count − 2 fails there.
                        NewVertices.Add(mousePointer.transform.position - clone.transform.position);
                        
                        for (int i = 0; i < NewVertices.Count - 1; i++)
                        {
                            if (i < NewVertices.Count - 2)
                            {
                                // The offset direction is the segment angle plus 90°. For (0,0)
                                // then (1,0), Atan2(0, −1) = π; adding π/2 gives cos 0 and sin −1,
                                // so the offsets run along y.
                                colliderAngle = Mathf.Atan2(NewVertices[i].y - NewVertices[i + 1].y, NewVertices[i].x - NewVertices[i + 1].x);
                                colliderAngle += Mathf.PI / 2;
                            }

                            float cos = Mathf.Cos(colliderAngle);
                            float sin = Mathf.Sin(colliderAngle);

                            // Width runs from WidthStart at the first vertex to WidthEnd at index
                            // Count − 2. With 5 vertices, i = 3 gives t = 1.
                            float _width = Mathf.Lerp(WidthStart, WidthEnd, (float) i / (NewVertices.Count - 2));

                            newVerticies2.Add(new Vector2(NewVertices[i].x + (_width / 2) * cos, NewVertices[i].y + (_width / 2) * sin));
                            // Positive-side points go to the end and negative-side points to the
                            // front. The list therefore walks one side backwards and the other
                            // forwards, forming a closed outline.
                            newVerticies2.Insert(0, new Vector2(NewVertices[i].x - (_width / 2) * cos, NewVertices[i].y - (_width / 2) * sin));
                        }
                        pathPolygonCollider.points = newVerticies2.ToArray();
                        pathPolygonCollider.sharedMaterial = material;
                    }
                    // Passing Count − 1 leaves the appended release point out of the mass
                    // sampling.
                    CalculatesPrevCenterOfMassAndMass(NewVertices.Count - 1);

                    clone.layer = LayerMask.NameToLayer("Drawing");
                    
                    // The visible line is rebuilt from NewVertices, which trims it to the
                    // collider's path and drops the release point.
                    pathLineRenderer.positionCount = NewVertices.Count - 1;
                    
                    for (int i = 0; i < NewVertices.Count - 1; i++)
                    {
                        pathLineRenderer.SetPosition(i, NewVertices[i]);
                    }
                    
                    if (dynamicMass)
                    {
                        // mass already includes the vertex-count bonus from
                        // CalculatesPrevCenterOfMassAndMass. For example, prefab mass 1, 11
                        // vertices including the release point, and massScale 2 give (1 + 10) × 2
                        // = 22.
                        pathRigidbody.mass = pathRigidbody.mass * massScale;
                    }
                    else
                    {
                        pathRigidbody.mass = massScale;
                    }

                    // Turns the sum into a length-weighted mean of segment midpoints. With no
                    // samples the result is not a number, and the Count > 2 check keeps it off the
                    // rigidbody.
                    centerOfMass /= centerOfMassCount;
                    if (NewVertices.Count > 2)
                    {
                        if (WidthStart != 0 || WidthEnd != 0)
                        {
                            this.pathRigidbody.centerOfMass = centerOfMass;
                        }
                    }

                    if (showMassCenter)
                    {
                        massCenterClone = Instantiate(massCenter, this.transform.position, Quaternion.identity);
                        massCenterClone.transform.parent = this.pathRigidbody.transform;
                        massCenterClone.transform.position = centerOfMass;
                    }

                    pathRigidbody.bodyType = RigidbodyType2D.Dynamic;
                    posCount = 0;
                    // A click without movement, or a zero-width line, leaves nothing usable, so
                    // the clone is removed and its number is reused.
                    if (NewVertices.Count <= 2 || (WidthStart == 0 && WidthEnd == 0))
                    {
                        CloneNumber--;
                        Destroy(clone);
                    }
                    else FluxBaseMonoBehaviourStore<ADStore>.Instance.SheetHolder.ProcessDraw(ref pathLineRenderer);
                }
                // Reset on every release, so a stroke blocked by UI affects only that press.
                canDraw = true;

                ADFreezeMoving.Freeze = false;
                
                // Drawings without a fixed position get ADFreezeMoving; fixed ones become static
                // bodies.
                if (!fixedPosition && (bool) clone)
                {
                    clone.gameObject.AddComponent<ADFreezeMoving>();
                }
                else if (this.pathRigidbody != null)
                {
                    this.pathRigidbody.bodyType = RigidbodyType2D.Static;
                }
            }
        }

        void StartPrefab()
        {
            clone = Instantiate(Path, mousePointer.transform.position, Quaternion.identity);
            clone.name = "Drawing" + CloneNumber;
            // Names count up per stroke, and a discarded stroke decrements the count again.
            CloneNumber++;

            pathLineRenderer = clone.GetComponent<LineRenderer>();
            pathRigidbody = clone.GetComponent<Rigidbody2D>();
            pathRigidbody.bodyType = RigidbodyType2D.Kinematic;
            pathRigidbody.gravityScale = gravityScale;
            // Simulation stays off until DrawVisibleLine adds the first new point.
            pathRigidbody.simulated = false;
            pathRigidbody.centerOfMass = Vector2.zero;

            // At the origin, pointer minus clone position equals the pointer's world position.
            clone.transform.position = Vector3.zero;
            clone.transform.rotation = Quaternion.identity;

            pathLineRenderer.startColor = colorStart;
            pathLineRenderer.endColor = colorEnd;
            pathLineRenderer.startWidth = WidthStart;
            pathLineRenderer.endWidth = WidthEnd;

            NewVertices.Clear();
            newVerticies_.Clear();
            newVerticies2.Clear();

            pathLineRenderer.positionCount = 1;
            // Subtracts the camera's z, which the pointer carries because it was placed by
            // ScreenToWorldPoint from a zero-depth screen point.
            pathLineRenderer.SetPosition(0, mousePointer.transform.position - new Vector3(0, 0, this.camera.transform.position.z));
            NewVertices.Add(mousePointer.transform.position - clone.transform.position);
            newVerticies_.Add(mousePointer.transform.position - clone.transform.position);

            // Only the chosen collider type is kept on the clone.
            if (_AdColliderType == ADColliderTypeChoices.Edge_Collider)
            {
                Destroy(clone.GetComponent<PolygonCollider2D>());
                pathEdgeCollider = clone.GetComponent<EdgeCollider2D>();
            }
            else
            {
                Destroy(clone.GetComponent<EdgeCollider2D>());
                pathPolygonCollider = clone.GetComponent<PolygonCollider2D>();
                pathPolygonCollider.points = newVerticies2.ToArray();
            }
        }

        void DrawVisibleLine()
        {
            // Adds a point only after the pointer has moved more than verticesDistance from the
            // last visible point. With a distance of 0.1, smaller jitters are ignored.
            if (Vector2.Distance(mousePointer.transform.position, newVerticies_[posCount]) > verticesDistance)
            {
                posCount++;

                pathLineRenderer.positionCount = posCount + 1;
                pathLineRenderer.SetPosition(posCount, mousePointer.transform.position - new Vector3(0, 0, this.camera.transform.position.z));
                newVerticies_.Add(mousePointer.transform.position - clone.transform.position);
                pathRigidbody.simulated = true;

                // After a cut, new points still extend the visible line but not the collider.
                if (!mouseHit)
                {
                    NewVertices.Add(mousePointer.transform.position - clone.transform.position);
                    if (this._AdColliderType == ADColliderTypeChoices.Edge_Collider)
                    {
                        if (NewVertices.Count > 2)
                        {
                            this.pathEdgeCollider.points = NewVertices.ToArray();
                        }

                        pathEdgeCollider.sharedMaterial = material;
                        Debug.LogError("1");
                    }
                    else
                    {
                        newVerticies2.Clear();
                        // The pointer is pushed a second time so the loop reaches the newest real
                        // vertex, where width reaches WidthEnd. The copy is removed again below.
                        NewVertices.Add(mousePointer.transform.position - clone.transform.position);

                        for (int i = 0; i < NewVertices.Count - 1; i++)
                        {
                            colliderAngle = Mathf.Atan2(NewVertices[i].y - NewVertices[i + 1].y, NewVertices[i].x - NewVertices[i + 1].x);
                            colliderAngle += Mathf.PI / 2;

                            float cos = Mathf.Cos(colliderAngle);
                            float sin = Mathf.Sin(colliderAngle);

                            float _width = Mathf.Lerp(WidthStart, WidthEnd, (float) i / (NewVertices.Count - 2));

                            newVerticies2.Add(new Vector2(NewVertices[i].x + ((_width / 2) * cos), NewVertices[i].y + (_width / 2) * sin));
                            newVerticies2.Insert(0, new Vector2(NewVertices[i].x - ((_width / 2) * cos), NewVertices[i].y - (_width / 2) * sin));
                        }

                        NewVertices.RemoveAt(NewVertices.Count - 1);
                        pathPolygonCollider.points = newVerticies2.ToArray();
                        pathPolygonCollider.sharedMaterial = material;
                    }
                }
            }
        }

        /// <summary>
        /// width is the vertex count minus one. Each segment up to index width − 2 adds its
        /// midpoint once per 1/massCenterPrecision of length, plus once more. A segment of length
        /// 0.5 at precision 100 gives 51 samples, so longer segments weigh more.
        /// </summary>
        void CalculatesPrevCenterOfMassAndMass(float width)
        {
            for (int i = 0; i <= width - 2; i++)
            {
                float distance = Vector2.Distance(NewVertices[i], NewVertices[i + 1]) * massCenterPrecision;
                for (int j = 0; j <= distance; j++)
                {
                    centerOfMass += Vector2.Lerp(NewVertices[i], NewVertices[i + 1], .5f);
                    centerOfMassCount++;
                }
            }

            // Mass grows by the vertex count minus one, but only when dynamicMass is on and the
            // stroke has more than two vertices.
            if (dynamicMass && NewVertices.Count > 2)
            {
                pathRigidbody.mass += width;
            }
        }
    }
}
