/*
 * Turns pointer strokes into physics bodies. While the button is held, sampled positions of a
 * physics-driven pointer become a line on a fresh clone of the Path template. On release the clone
 * gets an edge or polygon collider, a mass and a centre of mass, and is made dynamic. Update runs
 * each stroke through three phases: button down (StartPrefab), held (DrawVisibleLine) and up
 * (collider and mass set-up, including CalculatesPrevCenterOfMassAndMass). Input is ignored until
 * the store sends PDBackgroundAnimFinished to Refresh, and PDReset clears the drawn shapes. The
 * static PDFreezeMoving.Freeze flag is raised for the length of a stroke so other bodies can be
 * held still.
 */
using System.Collections.Generic;
using ArabicSupport;
using FluxUnity;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace QuariRio
{
    public class PDDrawingManager : FluxBaseRenderer
    {
        /// <summary>
        /// Start passes this layer as both arguments to Physics2D.IgnoreLayerCollision, so bodies
        /// on it do not collide with each other; finished strokes are moved to DrawingLayer.
        /// </summary>
        public string OnDrawLayer = "OnDraw";
        public string DrawingLayer = "Drawing";
        /// <summary>
        /// Converts Input.mousePosition to world space for the pointer target, the raycasts and the
        /// stroke start; its z position is also subtracted from line points.
        /// </summary>
        public Camera Camera;
        /// <summary>
        /// Path is the template cloned for each stroke and must carry a LineRenderer, a Rigidbody2D
        /// and both collider types, since StartPrefab fetches them and destroys the unused one. The
        /// stroke samples MousePointer's position, not the raw mouse.
        /// </summary>
        public GameObject Path, MassCenter,MousePointer;
    
        /// <summary>
        /// Filters both raycasts in Update: hits on these layers mark a stroke as colliding in
        /// CutAfterCollision mode or, with a PDPreventDraw component, block drawing.
        /// </summary>
        public LayerMask LayerMask;

        public Color ColorStart, ColorEnd;
        public PhysicsMaterial2D PhysicsMaterial;
    
        [Range(0f,10f)]
        public float WidthStart, WidthEnd;

        /// <summary>
        /// Minimum world distance the pointer must move from the last sampled point before
        /// DrawVisibleLine records a new vertex.
        /// </summary>
        [Range(0f, 5f)] 
        public float VerticesDistance;

        public Transform ShapesHolder;

        public float LifeTime;
        public bool IsPermanent;

        /// <summary>
        /// When true the finished body is made Static at release; otherwise it gets a
        /// PDFreezeMoving component.
        /// </summary>
        public bool FixedPosition;
        public PDColliderTypeChoices ColliderType;

        public bool ShowMassCenter;
        public bool FreezeWhileDrawing;
        /// <summary>
        /// Samples per world unit of stroke length used to weight the centre of mass; see
        /// CalculatesPrevCenterOfMassAndMass.
        /// </summary>
        public int MassCenterPrecision;

        /// <summary>
        /// When true, mass grows with the vertex count and is then multiplied by MassScale; when
        /// false MassScale becomes the mass itself.
        /// </summary>
        public bool DynamicMass;
        [Range(0f, 10f)]
        public float MassScale;
        [Range(-10f, 10f)]
        public float GravityScale;

        public PDOverlapHandlingChoices OverlapHandling;
        /// <summary>
        /// Vertices, relative to the clone, that feed the collider, the final line and the centre
        /// of mass; unlike _NewVertices it stops growing once the pointer hits a LayerMask collider
        /// in CutAfterCollision mode.
        /// </summary>
        [HideInInspector]
        public List<Vector2> NewVertices = new List<Vector2> { };
        /// <summary>
        /// Sum of weighted segment midpoints during release, divided into an average before it is
        /// applied to the rigidbody.
        /// </summary>
        [HideInInspector]
        public Vector2 CenterOfMass = Vector2.zero;

        public Material PathMaterial;
        public TargetJoint2D MousePointerTargetJoin;
        public CircleCollider2D MousePointerCircleCollider;

        /// <summary>
        /// Cleared on a press over a PDPreventDraw object and set again on every release.
        /// </summary>
        private bool _CanDraw = true;

        /// <summary>
        /// Outline of the polygon collider, rebuilt from NewVertices whenever a vertex is added and
        /// at release.
        /// </summary>
        private List<Vector2> _NewVertices2 = new List<Vector2>();
        /// <summary>
        /// Every sampled pointer position of the current stroke; the entry at _PosCount is the
        /// reference for the VerticesDistance check.
        /// </summary>
        private List<Vector2> _NewVertices = new List<Vector2>();

        private EdgeCollider2D _PathEdgeCollider;
        private PolygonCollider2D _PathPolygonCollider;
        private Rigidbody2D _PathRigidbody;
    
        private LineRenderer _PathLineRenderer;
        
        private Color _Color1, _Color2;
        /// <summary>
        /// Index of the last entry in _NewVertices and of the last line renderer position.
        /// </summary>
        private int _PosCount = 0;
        private float _DestroyCounter = 0.0f;
        private int _CloneNumber = 0;
        /// <summary>
        /// Kept across loop iterations so the release pass can reuse the previous segment's angle
        /// for its last vertex.
        /// </summary>
        private float _ColliderAngle;

        public int CloneNumber { get { return _CloneNumber; } }
        private GameObject _MassCenterClone, _Clone;
        /// <summary>
        /// Number of midpoint samples added into CenterOfMass, used as the divisor at release.
        /// </summary>
        private int _CenterOfMassCount;

        /// <summary>
        /// _Hit is only assigned in CutAfterCollision mode and sets _MouseHit, which stays true
        /// until release.
        /// </summary>
        private RaycastHit2D _Hit, _MouseRay;
        private bool _MouseHit;
        private bool _IsStroking;
        /// <summary>
        /// Set by the PDBackgroundAnimFinished event; Update does nothing until then.
        /// </summary>
        private bool _IsReady;
        private bool _Unregistered;
        private PDStore _Store;

        private void OnDestroy()
        {
            // Unregisters at most once, and skips it when the store singleton is already gone.
            if (_Unregistered || !PDStore.InstanceExists) return;
            _Unregistered = true;
            _Store.UnregisterObserver(this);
        }

        /// <summary>
        /// Registers with the store for Refresh events, then overwrites the inspector values below
        /// with fixed defaults, so those fields only take effect if changed after Start.
        /// </summary>
        private void Start()
        {
            _Store = PDStore.Instance;
            _Store.RegisterObserver(this);
            
            // Lets touch input drive the Input mouse calls used throughout.
            Input.simulateMouseWithTouches = true;
        
            Physics2D.IgnoreLayerCollision (LayerMask.NameToLayer(OnDrawLayer), 
                LayerMask.NameToLayer(OnDrawLayer));

            _CloneNumber = 0;

            ColorStart = Color.black;
            ColorEnd = Color.black;

            WidthStart = 0.2f;
            WidthEnd = 0.2f;
            VerticesDistance = 0.1f;

            ColliderType = PDColliderTypeChoices.PolygonCollider;

            FixedPosition = false;

            ShowMassCenter = false;
            MassCenterPrecision = 100;
            DynamicMass = true;
            MassScale = 1f;
            GravityScale = 1f;
            OverlapHandling = PDOverlapHandlingChoices.FollowTheEdge;
        
            // Configures the template's line renderer so clones instantiated from it keep
            // local-space points and this material.
            _PathLineRenderer = Path.GetComponent<LineRenderer>();
            _PathLineRenderer.useWorldSpace = false;
            _PathLineRenderer.material = PathMaterial;

            _PathLineRenderer.startColor = ColorStart;
            _PathLineRenderer.endColor = ColorEnd;
            _PathLineRenderer.startWidth = WidthStart;
            _PathLineRenderer.endWidth = WidthEnd;

            _PosCount = 0;
        }
        
        private void FixedUpdate()
        {
            // Drives the pointer body toward the cursor through its TargetJoint2D in the physics
            // step, so the sampled position trails the mouse and, while its circle collider is not
            // a trigger, can be stopped by colliders.
            MousePointerTargetJoin.target = Camera.ScreenToWorldPoint(Input.mousePosition);
        }

        private void Update()
        {
            if(!_IsReady) return;
            
            if (OverlapHandling == PDOverlapHandlingChoices.CutAfterCollision)
            {
                _Hit = Physics2D.Raycast(MousePointer.transform.position, Vector2.zero, Mathf.Infinity, LayerMask);
            }

            _MouseRay = Physics2D.Raycast(Camera.ScreenToWorldPoint(Input.mousePosition), Vector2.zero, Mathf.Infinity, LayerMask);
            
            if (Input.GetMouseButtonDown(0))
            {
                // Presses over UI start nothing; the return also skips the rest of Update for this
                // frame.
                if(EventSystem.current != null && EventSystem.current.IsPointerOverGameObject()) return;

                // Raised on every press that is not over UI, even when drawing is then blocked,
                // and lowered on release.
                PDFreezeMoving.Freeze = true;
                
                if (_MouseRay.collider != null)
                {
                    // A PDPreventDraw on the hit object or any of its parents blocks the whole
                    // stroke.
                    if (_MouseRay.collider.GetComponent<PDPreventDraw>() != null)
                    {
                        _CanDraw = false;
                    }
                    else if (_MouseRay.collider.GetComponentInParent<PDPreventDraw>() != null)
                    {
                        _CanDraw = false;
                    }
                }

                if (_CanDraw)
                {
                    //----Click on Screen to start

                    MousePointer.transform.position = Camera.ScreenToWorldPoint(Input.mousePosition);

                    // In CutAfterCollision mode the pointer is made solid for the stroke; release
                    // sets it back to a trigger.
                    if (OverlapHandling == PDOverlapHandlingChoices.CutAfterCollision)
                    {
                        MousePointerCircleCollider.isTrigger = false;
                    }

                    MousePointer.transform.localScale = new Vector3(WidthEnd, WidthEnd, WidthEnd);
                    StartPrefab();
                    _IsStroking = true;
                    _CenterOfMassCount = 0;
                    CenterOfMass = Vector2.zero;
                }
            }

            if (Input.GetMouseButton(0) && _CanDraw && _IsStroking) //BEGIN DRAW===================
            {
                if (EventSystem.current == null || !EventSystem.current.IsPointerOverGameObject()) //NOT DRAW ON UI
                {
                    // Once set, _MouseHit freezes NewVertices for the rest of the stroke while the
                    // visible line keeps growing.
                    if (_Hit.collider != null)
                    {
                        _MouseHit = true;
                    }
                    DrawVisibleLine();
                }
            }
        
            if (Input.GetMouseButtonUp(0)) //SRART CALCULATION OF COLLIDER==================
            {
                // A release over UI returns before _CanDraw, _IsStroking and Freeze are reset.
                if(EventSystem.current != null && EventSystem.current.IsPointerOverGameObject()) return;

                PDFreezeMoving.Freeze = false;

                if (_CanDraw && _IsStroking)
                {
                    MousePointerCircleCollider.isTrigger = true;
                    _MouseHit = false;

                    // The edge collider already holds the points from DrawVisibleLine, so only the
                    // final pointer position is appended.
                    if (ColliderType == PDColliderTypeChoices.EdgeCollider)
                    {
                        NewVertices.Add(MousePointer.transform.position - _Clone.transform.position);
                    }
                    else
                    {
                        // Rebuilds the outline with the final point. For each vertex but the last,
                        // one point is offset half the local width along the segment normal and
                        // appended, and the opposite point is inserted at the front, so the list
                        // runs down one side and back up the other. For 4 vertices the widths use
                        // t = 0, 0.5 and 1, and the outline has 6 points.
                        _NewVertices2.Clear();
                        NewVertices.Add(MousePointer.transform.position - _Clone.transform.position);
                        for (int i = 0; i < NewVertices.Count - 1; i++)
                        {
                            // The last looped vertex keeps the angle of the segment before it.
                            if (i < NewVertices.Count - 2)
                            {
                                _ColliderAngle = Mathf.Atan2(NewVertices[i].y - NewVertices[i + 1].y,
                                    NewVertices[i].x - NewVertices[i + 1].x);
                                // Turns the segment direction by 90 degrees to get its normal.
                                _ColliderAngle += 90.0f * Mathf.Deg2Rad;
                            }

                            float cos = Mathf.Cos(_ColliderAngle);
                            float sin = Mathf.Sin(_ColliderAngle);
                            float w = Mathf.Lerp(WidthStart, WidthEnd, (float) i / (float) (NewVertices.Count - 2));
                            _NewVertices2.Add(new Vector2(NewVertices[i].x + (w / 2.0f) * cos,
                                NewVertices[i].y + (w / 2.0f) * sin));
                            _NewVertices2.Insert(0, new Vector2(NewVertices[i].x - (w / 2.0f) * cos,
                                NewVertices[i].y - (w / 2.0f) * sin));
                        }

                        _PathPolygonCollider.points = _NewVertices2.ToArray();
                        _PathPolygonCollider.sharedMaterial = PhysicsMaterial;
                    }

                    // Passes the vertex count minus one, so the final pointer position appended
                    // above is left out of the centre of mass and the mass increase.
                    CalculatesPrevCenterOfMassAndMass(NewVertices.Count - 1);

                    _Clone.layer = LayerMask.NameToLayer(DrawingLayer);

                    // The line is rebuilt from NewVertices without its final entry, replacing the
                    // positions set while drawing; in CutAfterCollision mode it ends where the
                    // collision began.
                    _PathLineRenderer.positionCount = NewVertices.Count - 1;
                    for (int j = 0; j < NewVertices.Count - 1; j++)
                    {
                        _PathLineRenderer.SetPosition(j, NewVertices[j]);
                    }

                    // A body of mass m with 12 vertices has already gained 11 in
                    // CalculatesPrevCenterOfMassAndMass, so with DynamicMass it ends at (m + 11) ×
                    // MassScale.
                    if (DynamicMass)
                    {
                        _PathRigidbody.mass *= MassScale;
                    }
                    else
                    {
                        _PathRigidbody.mass = MassScale;
                    }

                    // Turns the sum into the mean of the weighted midpoints, in the clone's local
                    // space; it is applied to the body only under the same conditions that keep
                    // the stroke.
                    CenterOfMass /= _CenterOfMassCount;
                    if (NewVertices.Count > 2 && (WidthStart != 0 || WidthEnd != 0))
                    {
                        _PathRigidbody.centerOfMass = CenterOfMass;
                    }

                    // The marker is placed at CenterOfMass as a world position and then follows
                    // the body as its child.
                    if (ShowMassCenter)
                    {
                        _MassCenterClone = Instantiate(MassCenter, transform.position, Quaternion.identity);
                        _MassCenterClone.transform.parent = _PathRigidbody.transform;
                        _MassCenterClone.transform.position = CenterOfMass;
                    }

                    _PathRigidbody.bodyType = RigidbodyType2D.Dynamic;
                    _PosCount = 0;

                    // Strokes with two or fewer vertices, or with both widths zero, are destroyed,
                    // and the counter steps back so the next clone reuses the name; PDShapeCreated
                    // is still dispatched.
                    if (NewVertices.Count <= 2 || WidthStart == 0  && WidthEnd == 0)
                    {
                        _CloneNumber--;
                        Destroy(_Clone);
                    }                
                    
                    FluxDispatcher<PDDispatcher>.Instance.Dispatch(new PDShapeCreated());
                }
        
                _CanDraw = true;
                _IsStroking = false;
                PDFreezeMoving.Freeze = false;
                
                // Free shapes get PDFreezeMoving so later strokes can freeze them; otherwise the
                // current body is made Static.
                if (!FixedPosition && _Clone)
                {
                    _Clone.gameObject.AddComponent<PDFreezeMoving>();
                }
                else
                {
                    if (_PathRigidbody != null)
                    {
                        _PathRigidbody.bodyType = RigidbodyType2D.Static;
                    }
                }
            }
        }

        /// <summary>
        /// Creates the clone for a new stroke under ShapesHolder, takes its components, clears all
        /// vertex lists and seeds them with the pointer position. The body starts kinematic and not
        /// simulated, and DrawVisibleLine turns simulation on when it adds the first vertex.
        /// </summary>
        private void StartPrefab()
        {
            _Clone = Instantiate(Path, MousePointer.transform.position, Quaternion.identity);
            _Clone.name = "Drawing" + _CloneNumber;
            _CloneNumber++;
            _Clone.transform.SetParent(ShapesHolder, true);

            _PathLineRenderer = _Clone.GetComponent<LineRenderer>();
            _PathRigidbody = _Clone.GetComponent<Rigidbody2D>();
            _PathRigidbody.bodyType = RigidbodyType2D.Kinematic;
            _PathRigidbody.gravityScale = GravityScale;
            _PathRigidbody.simulated = false;
            _PathRigidbody.centerOfMass = Vector2.zero;

            // With the clone at the origin and unrotated, pointer position minus clone position
            // equals the world position, which the local-space line renderer relies on.
            _Clone.transform.position = Vector3.zero;
            _Clone.transform.rotation = Quaternion.identity;

            _PathLineRenderer.startColor = ColorStart;
            _PathLineRenderer.endColor = ColorEnd;
            _PathLineRenderer.startWidth = WidthStart;
            _PathLineRenderer.endWidth = WidthEnd;

            NewVertices.Clear();
            _NewVertices.Clear();
            _NewVertices2.Clear();

            _PathLineRenderer.positionCount = 1;
            // Input.mousePosition has z 0, so the pointer starts at the camera's z; subtracting it
            // puts the point at z 0.
            _PathLineRenderer.SetPosition(0, MousePointer.transform.position - new Vector3(0, 0, Camera.transform.position.z));
            NewVertices.Add(MousePointer.transform.position - _Clone.transform.position);
            _NewVertices.Add(MousePointer.transform.position - _Clone.transform.position);

            if (ColliderType == PDColliderTypeChoices.EdgeCollider)
            {
                Destroy(_Clone.GetComponent<PolygonCollider2D>());
                _PathEdgeCollider = _Clone.GetComponent<EdgeCollider2D>();
            }
            else //----- COLLIDER POLYGON
            {
                Destroy(_Clone.GetComponent<EdgeCollider2D>());
                _PathPolygonCollider = _Clone.GetComponent<PolygonCollider2D>();
                // Starts the polygon with no points, since _NewVertices2 was just cleared.
                _PathPolygonCollider.points = _NewVertices2.ToArray();
            }
        }

        /// <summary>
        /// Called on each held frame. It adds a vertex only once the pointer is more than
        /// VerticesDistance from the last sampled point. It then extends the line and, unless the
        /// stroke has hit something, the collider.
        /// </summary>
        private void DrawVisibleLine()
        {
            if (Vector2.Distance(MousePointer.transform.position, _NewVertices[_PosCount]) > VerticesDistance)
            {
                _PosCount ++;
                _PathLineRenderer.positionCount = _PosCount + 1;
                _PathLineRenderer.SetPosition(_PosCount, MousePointer.transform.position - 
                                                          new Vector3(0, 0, Camera.transform.position.z));

                _NewVertices.Add(MousePointer.transform.position - _Clone.transform.position);
                _PathRigidbody.simulated = true;

                if (!_MouseHit)
                {
                    NewVertices.Add(MousePointer.transform.position - _Clone.transform.position);

                    if (ColliderType == PDColliderTypeChoices.EdgeCollider)
                    {
                        // The edge collider is only given points once it has at least three.
                        if (NewVertices.Count > 2)
                        {
                            _PathEdgeCollider.points = NewVertices.ToArray();
                        }

                        _PathEdgeCollider.sharedMaterial = PhysicsMaterial;
                    }
                    else //----- COLLIDER POLYGON
                    {
                        _NewVertices2.Clear();
                        // Appends a temporary copy of the newest point so the loop below also
                        // gives that point a normal and a width; the copy is removed again after
                        // the outline is built.
                        NewVertices.Add(MousePointer.transform.position - _Clone.transform.position);
                        for (int i = 0; i < NewVertices.Count - 1; i++)
                        {
                            _ColliderAngle = Mathf.Atan2(NewVertices[i].y - NewVertices[i + 1].y,
                                NewVertices[i].x - NewVertices[i + 1].x);
                            _ColliderAngle += 90.0f * Mathf.Deg2Rad;
                            float cos = Mathf.Cos(_ColliderAngle);
                            float sin = Mathf.Sin(_ColliderAngle);
                            // Width runs from WidthStart at the first vertex to WidthEnd at the
                            // last real vertex, because the denominator counts the temporary copy.
                            float w = Mathf.Lerp(WidthStart, WidthEnd, (float) i / (float) (NewVertices.Count - 2));
                            _NewVertices2.Add(new Vector2(NewVertices[i].x + (w / 2.0f) * cos,
                                NewVertices[i].y + (w / 2.0f) * sin));
                            _NewVertices2.Insert(0, new Vector2(NewVertices[i].x - (w / 2.0f) * cos,
                                NewVertices[i].y - (w / 2.0f) * sin));
                        }

                        NewVertices.RemoveAt(NewVertices.Count - 1);
                        _PathPolygonCollider.points = _NewVertices2.ToArray();
                        _PathPolygonCollider.sharedMaterial = PhysicsMaterial;
                    }
                }
            }
        }

        /// <summary>
        /// Weights each segment's midpoint by its length: a segment 0.25 long at precision 100
        /// gives d = 25 and adds its midpoint 26 times. The parameter is a vertex count, so the
        /// loop covers the segments between the first width points. With DynamicMass and more than
        /// two vertices, that count is added to the mass.
        /// </summary>
        private void CalculatesPrevCenterOfMassAndMass(float width)
        {
            for (int j = 0; j <= (width) - 2; j++)
            {
                float d = Vector2.Distance(NewVertices[j], NewVertices[j + 1]) * MassCenterPrecision;
                for (int z = 0; z <= d; z++)
                {
                    CenterOfMass += Vector2.Lerp(NewVertices[j], NewVertices[j + 1], 0.5f);
                    _CenterOfMassCount++;
                }
            }

            if (DynamicMass && NewVertices.Count > 2)
            {
                _PathRigidbody.mass += width;
            }
        }

        /// <summary>
        /// Handles store events: PDBackgroundAnimFinished unlocks input, and PDReset logs an
        /// analytics event and destroys every child of ShapesHolder.
        /// </summary>
        public override void Refresh(IFluxEvent refreshEvent)
        {
            if (refreshEvent is PDBackgroundAnimFinished)
            {
                _IsReady = true;
                return;
            }

            if (refreshEvent is PDReset)
            {
                MKExternal.MKExternalInterface.Instance.TrackAnalyticsEvent(_Store.AnalyticsCategory, "Reset Shapes");
                foreach (Transform drawnObject in ShapesHolder)
                {
                    Destroy(drawnObject.gameObject);
                }
            }
        }
    }
}
