/*
 * Lets the user paint on a mesh by stamping a brush texture into a render texture, which the mesh
 * material shows as its main texture. Each action is also recorded as a step, so the drawing can
 * be replayed. LoadDrawing must run first, because every handler uses the store, settings and
 * materials it sets. Pointer down, drag and up build a stroke from quadratic Bezier segments, and
 * a bucket click runs a fill shader over a copy of the canvas. ReplayDrawing clears the canvas and
 * feeds the store's recorded steps through matching replay methods in a coroutine, and SavePaint
 * exports a scaled JPEG.
 */
using System;
using FluxUnity;
using Medvedya.SpriteDeformerTools;
using MKExternal;
using UnityEngine;
using UnityEngine.EventSystems;

namespace PriteVik
{
    public class MPPaintingRenderer : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IDragHandler, IPointerClickHandler
    {
        /// <summary>
        /// Shader property IDs are looked up once; the names have to match the properties of the
        /// line and bucket materials.
        /// </summary>
        private static readonly int s_AreaAlpha = Shader.PropertyToID("_AreaAlpha");
        private static readonly int s_AreasTex = Shader.PropertyToID("_AreasTex");
        private static readonly int s_MainTexture = Shader.PropertyToID("_MainTexture");
        private static readonly int s_AlphaTexture = Shader.PropertyToID("_AlphaTexture");
        private static readonly int s_FillColor = Shader.PropertyToID("_FillColor");

        /// <summary>
        /// Raised with the loaded drawing on the first pointer-down that gets past the tool and
        /// pointer checks; it starts as a no-op so it can be invoked without a null check.
        /// </summary>
        public Action<MPDrawing> OnUserStartedDrawing = _ => {};

        public Texture2D AreasTexture;
        public Texture2D FreeAreaTexture;
        public Texture2D OverlayTexture;

        /// <summary>
        /// The free brush uses its own mask and every other tool uses the areas mask; a null mask
        /// is treated as no masking by the stroke code.
        /// </summary>
        private Texture2D AlphaTexture => _Store.SelectedPaintTool == MPTool.FreeBrush ? FreeAreaTexture : AreasTexture;
        /// <summary>
        /// The white fallbacks keep the shaders and blits supplied with a texture; MainTexture is
        /// also the image the canvas is reset to.
        /// </summary>
        private Texture2D BrushTexture => AlphaTexture == null ? Texture2D.whiteTexture : AlphaTexture;
        private Texture2D MainTexture => OverlayTexture == null ? Texture2D.whiteTexture : OverlayTexture;
        /// <summary>
        /// The rubber paints white instead of the current color.
        /// </summary>
        private Color PaintColor => _Store.IsRubberSelected ? Color.white : _Store.CurrentColor;

        /// <summary>
        /// Returns whatever the renderer's material shows, normally the paint canvas, or white when
        /// nothing is set; Renderer.material gives this renderer its own material copy on first
        /// access.
        /// </summary>
        public Texture DrawingTexture
        {
            get
            {
                var texture = GetComponent<Renderer>().material.mainTexture;

                return texture == null ? Texture2D.whiteTexture : texture;
            }
        }

        private MPStore _Store;
        private MPSettings _Settings;
        private MPDrawing _SelectedDrawingData;

        /// <summary>
        /// -1 means no pointer owns a stroke; the first pointer-down claims it and pointer-up sets
        /// it back to -1.
        /// </summary>
        private int _PointerCurrentId = -1;
        private int _EventSystemDefaultDragThreshold;

        /// <summary>
        /// Set on the first stroke so OnUserStartedDrawing and the analytics event fire only once
        /// per load of this component's state.
        /// </summary>
        private bool _StartedDrawing;
        /// <summary>
        /// The live and replay outside-area flags are kept apart, so a live drag that left the mesh
        /// does not change how a replay restarts its curve.
        /// </summary>
        private bool _IsDraggingOutsideArea;
        private bool _IsReplayDraggingOutsideArea;
        
        /// <summary>
        /// Start and control point of the current quadratic Bezier segment; the segment ends at the
        /// next drag position.
        /// </summary>
        private Vector3 _StartPoint;
        private Vector3 _ControlPoint;

        private MeshFilter _MeshFilter;
        private MeshRenderer _Renderer;
        private Material _Material;
        private Material _BrushMaterial;
        private Material _BucketMaterial;
        /// <summary>
        /// The canvas that strokes and fills are drawn into and that the material displays; it is
        /// either the store's cached texture or a temporary render texture made by
        /// GetRenderTexture.
        /// </summary>
        private RenderTexture _RenderTexture;
        /// <summary>
        /// CPU copy of the canvas used as the bucket shader's input; created at canvas size on the
        /// first fill and reused until reset or replay destroys it.
        /// </summary>
        private Texture2D _FillTexture;
        private AudioSource _BrushAudioSource;
        private AudioSource _BucketAudioSource;

        /// <summary>
        /// Spacing between brush stamps along a segment, in world units.
        /// </summary>
        private const float MaxDistBetweenPoints = 0.005f;

        /// <summary>
        /// Fast replay waits a frame after this many steps.
        /// </summary>
        private const int MaxStrokeReplayPerFrame = 50;
        private const int MaxFillReplayPerFrame = 25;//We don't want account fill steps against the actual stroke replays

        /// <summary>
        /// Static, so all instances share it and it holds the value from the most recent
        /// LoadDrawing.
        /// </summary>
        private static bool _CurrentIsFreeDrawing;
        /// <summary>
        /// True from a pointer-down that recorded its step until pointer-up; while false, drag and
        /// up record a PointerDown step before their own.
        /// </summary>
        private bool _StartedLine;

        /// <summary>
        /// Materials are instantiated so setting their color and textures does not change the
        /// shared assets. The brush mask is bound once here, so it follows the tool selected at
        /// load time.
        /// </summary>
        public void LoadDrawing(MPDrawing drawingData, MPSettings settings)
        {
            _Store = FluxBaseMonoBehaviourStore<MPStore>.Instance;
            _MeshFilter = GetComponent<MeshFilter>();
            _Renderer = GetComponent<MeshRenderer>();

            _SelectedDrawingData = drawingData;
            _Settings = settings;

            _CurrentIsFreeDrawing = _SelectedDrawingData.IsFreeDrawing;

            _BrushMaterial = Instantiate(_Settings.LineMaterial);
            _BucketMaterial = Instantiate(_Settings.BucketFill);

            _BrushMaterial.SetTexture(s_AreasTex, BrushTexture);

            _StartedLine = false;

            // With create set to false this only attaches a cached canvas for non-free drawings;
            // nothing is allocated until the first paint.
            GetRenderTexture(false);
        }

        private void OnDestroy()
        {
            // For free drawings the temporary canvas is cleared and handed back to Unity's pool
            // when the renderer is destroyed.
            if (_CurrentIsFreeDrawing)
            {
                RenderTexture.active = _RenderTexture;
                GL.Clear(true, true, Color.clear);
                RenderTexture.active = null;
                RenderTexture.ReleaseTemporary(_RenderTexture);
            
                _RenderTexture = null;
                _FillTexture = null;
            }
        }

        /// <summary>
        /// Clears the canvas back to the overlay image, destroys the fill copy and reloads the same
        /// drawing, which recreates the materials and resets _StartedLine.
        /// </summary>
        public void ResetDrawing()
        {
            if (_RenderTexture != null)
            {
                RenderTexture.active = _RenderTexture;
                GL.Clear(true, true, Color.clear);
                RenderTexture.active = null;
            
                Graphics.Blit(MainTexture, _RenderTexture);

                if (_FillTexture != null)
                {
                    Destroy(_FillTexture);
                }
                _FillTexture = null;
            }
            
            LoadDrawing(_SelectedDrawingData, _Settings);
        }

        /// <summary>
        /// Dispatches the canvas of a non-free drawing together with its index for caching; nothing
        /// is sent for free drawings or when no canvas exists.
        /// </summary>
        public void UnloadDrawing()
        {
            if (_RenderTexture == null || _SelectedDrawingData == null || _SelectedDrawingData.IsFreeDrawing)
            {
                return;
            }

            FluxDispatcher<MPDispatcher>.Instance.Dispatch(new MPSaveDrawingCacheTexture {DrawingIndex = _SelectedDrawingData.Index, Tex = _RenderTexture});
        }

        /// <summary>
        /// Both sources have to be set before the first stroke or fill, because the handlers play
        /// them without null checks.
        /// </summary>
        public void SetAudioSources(AudioSource brush, AudioSource bucket)
        {
            _BrushAudioSource = brush;
            _BucketAudioSource = bucket;
        }

        #region Pointer Behaviour

        /// <summary>
        /// Starts a stroke: it skips multi-touch, the bucket tool and replays, stamps the brush
        /// once at the hit point, plays the brush sound and records a PointerDown step.
        /// </summary>
        public void OnPointerDown(PointerEventData eventData)
        {
            if (Input.touchCount > 1)
            {
                return;
            }

            if (_Store.SelectedPaintTool == MPTool.Bucket || _Store.IsReplaying)
            {
                return;
            }
            
            // A second pointer is ignored until the owning pointer's release resets the id.
            if (_PointerCurrentId < 0)
            {
                _PointerCurrentId = eventData.pointerId;
            }
            //second on, ignore tap
            else if (_PointerCurrentId != eventData.pointerId)
            {
                return;
            }
            
            if (!_StartedDrawing)
            {
                OnUserStartedDrawing(_SelectedDrawingData);
                
                MKExternalInterface.Instance.TrackAnalyticsEvent(_Store.AnalyticsCategory, "Started Drawing", _Store.CurrentDrawing.Name, 0);

                _StartedDrawing = true;
            }
            
            // A zero drag threshold makes OnDrag fire from the first pixel of movement; the old
            // value is restored on pointer-up.
            var eventSystem = EventSystem.current;
            _EventSystemDefaultDragThreshold = eventSystem.pixelDragThreshold;
            eventSystem.pixelDragThreshold = 0;

            _BrushMaterial.color = PaintColor;
            _StartPoint = eventData.pointerCurrentRaycast.worldPosition;
            _ControlPoint = _StartPoint;

            // The mask's alpha at the touch point picks the area being painted and is passed to
            // the brush shader as _AreaAlpha. A point with alpha below 0.001 returns before any
            // stamp, sound or record, which leaves _StartedLine false.
            if (AlphaTexture != null)
            {
                var uv = AreasTextureXY(_StartPoint);
                var col = AlphaTexture.GetPixel((int)uv.x, (int)uv.y);
                if (Math.Abs(col.a) < 0.001f)
                {
                    return;
                }

                _BrushMaterial.SetFloat(s_AreaAlpha, col.a);
            }
            else
            {
                _BrushMaterial.SetFloat(s_AreaAlpha, 1);
            }

            // RenderTexture.active is set around the stamp because Graphics.DrawTexture draws into
            // the active render target.
            var temp = GetRenderTexture();
            RenderTexture.active = temp;
            DrawToRenderTexture(temp, _StartPoint, _Store.Settings.BrushTexture);
            RenderTexture.active = null;

            FluxDispatcher<MPDispatcher>.Instance.Dispatch(new MPStartDrawing());
            
            _BrushAudioSource.Play();
            
            // The recorded step keeps color and rubber state, which the later drag and up steps do
            // not carry.
            FluxDispatcher<MPDispatcher>.Instance.Dispatch(new MPTexturePaint
            {
                RecordedStep = new MPRecordedStep {StartPoint = _StartPoint, ControlPoint = _ControlPoint, Color = PaintColor, Event = PaintEvent.PointerDown, Rubber = _Store.IsRubberSelected, Outside = false}
            });
            
            _StartedLine = true;
        }

        /// <summary>
        /// Extends the stroke by one Bezier segment from the last point to the new hit point and
        /// records a Drag step.
        /// </summary>
        public void OnDrag(PointerEventData eventData)
        {
            if (_Store.SelectedPaintTool == MPTool.Bucket || _Store.IsReplaying)
            {
                return;
            }
            
            if (_PointerCurrentId != eventData.pointerId)
            {
                return;
            }
            
            if (Input.touchCount > 1)
            {
                return;
            }

            // If the down handler did not mark a line as started, a PointerDown step is recorded
            // first so the recorded sequence opens with one.
            if (!_StartedLine)
            {
                FluxDispatcher<MPDispatcher>.Instance.Dispatch(new MPTexturePaint
                {
                    RecordedStep = new MPRecordedStep {StartPoint = _StartPoint, ControlPoint = _ControlPoint, Color = PaintColor, Event = PaintEvent.PointerDown, Rubber = _Store.IsRubberSelected, Outside = false}
                });
            }

            // While the pointer is off the mesh, an Outside step is recorded and nothing is drawn.
            // When it comes back, the curve restarts at the new hit point, so no line is drawn
            // across the gap.
            if (eventData.pointerCurrentRaycast.gameObject != gameObject)
            {
                _IsDraggingOutsideArea = true;
                
                FluxDispatcher<MPDispatcher>.Instance.Dispatch(new MPTexturePaint
                {
                    RecordedStep = new MPRecordedStep {Outside = true, Event = PaintEvent.Drag}
                });
                
                return;
            }

            var endPoint = eventData.pointerCurrentRaycast.worldPosition;

            if (_IsDraggingOutsideArea)
            {
                _IsDraggingOutsideArea = false;
                _StartPoint = endPoint;
                _ControlPoint = _StartPoint;
            }

            // Example: a drag of 0.05 gives nPoints = 10 and step = 0.1, so about ten stamps at t
            // = 0, 0.1 and so on. A zero-length drag makes step infinite, which still gives one
            // stamp at t = 0. t = 1 is never stamped here; it becomes t = 0 of the next segment.
            float t0=0;
            
            var dist = (endPoint - _StartPoint).magnitude;
            var nPoints = dist / MaxDistBetweenPoints;
            var step = 1 / nPoints;

            RenderTexture.active = GetRenderTexture();
            while (t0 < 1)
            {
                DrawToRenderTexture(GetRenderTexture(), Bezier.GetPoint(_StartPoint, _ControlPoint, endPoint, t0), _Store.Settings.BrushTexture);
                t0 += step;
            }

            RenderTexture.active = null;

            // The next control point lies ahead of the end point along the curve's end tangent, at
            // 0.4 times this segment's length, so consecutive segments join smoothly. Example: a
            // segment of length 0.1 that ends heading along +x puts the control point 0.04 past
            // the end point in x.
            var newDist = (endPoint - _StartPoint).magnitude;
            var newForwardDir = Bezier.GetFirstDerivative(_StartPoint, _ControlPoint, endPoint, 1).normalized;
            _ControlPoint = endPoint + newForwardDir * newDist * 0.4f;
            _StartPoint = endPoint;
            
            // Replay reads StartPoint as the segment's end point and recomputes its own control
            // points.
            FluxDispatcher<MPDispatcher>.Instance.Dispatch(new MPTexturePaint
            {
                RecordedStep = new MPRecordedStep {StartPoint = _StartPoint, ControlPoint = _ControlPoint, Event = PaintEvent.Drag, Outside = false}
            });
        }

        /// <summary>
        /// Ends the owning pointer's stroke: it releases the pointer id, restores the drag
        /// threshold, stops the brush sound and records a PointerUp step.
        /// </summary>
        public void OnPointerUp(PointerEventData eventData)
        {
            if (Input.touchCount > 1 && _PointerCurrentId != eventData.pointerId)
            {
                return;
            }

            if (_Store.SelectedPaintTool == MPTool.Bucket || _Store.IsReplaying)
            {
                return;
            }
            
            if (_PointerCurrentId != eventData.pointerId)
            {
                return;
            }

            if (!_StartedLine)
            {
                FluxDispatcher<MPDispatcher>.Instance.Dispatch(new MPTexturePaint
                {
                    RecordedStep = new MPRecordedStep {StartPoint = _StartPoint, ControlPoint = _ControlPoint, Color = PaintColor, Event = PaintEvent.PointerDown, Rubber = _Store.IsRubberSelected, Outside = false}
                });
            }
            
            _PointerCurrentId = -1;
            EventSystem.current.pixelDragThreshold = _EventSystemDefaultDragThreshold;
            
            FluxDispatcher<MPDispatcher>.Instance.Dispatch(new MPStopDrawing());
            
            _BrushAudioSource.Stop();
            
            FluxDispatcher<MPDispatcher>.Instance.Dispatch(new MPTexturePaint
            {
                RecordedStep = new MPRecordedStep {Event = PaintEvent.PointerUp, Outside = false}
            });

            _StartedLine = false;
        }

        /// <summary>
        /// Bucket fill: it copies the canvas, runs the bucket shader over the clicked area with the
        /// paint color, plays the bucket sound and records a PointerClick step with the hit point.
        /// </summary>
        public void OnPointerClick(PointerEventData eventData)
        {
            if (Input.touchCount > 1)
            {
                return;
            }

            if (_Store.SelectedPaintTool != MPTool.Bucket || _Store.IsReplaying)
            {
                return;
            }
            
            // The mask alpha at the click chooses the fill region; clicks on mask pixels with
            // alpha below 0.001 do nothing.
            var uv = AreasTextureXY(eventData.pointerCurrentRaycast.worldPosition);
            var col = AlphaTexture.GetPixel((int) uv.x, (int) uv.y);
            if (Math.Abs(col.a) < 0.001f)
            {
                return;
            }

            // ReadPixels reads from the active render texture, so the canvas is activated and
            // copied into _FillTexture first. The shader then reads that copy and writes the
            // filled result back into the canvas, instead of sampling the target it renders to.
            var tempRender = GetRenderTexture();
            RenderTexture.active = tempRender;
            if (_FillTexture == null)
            {
                _FillTexture = new Texture2D(tempRender.width, tempRender.height);
            }

            _FillTexture.ReadPixels(new Rect(0, 0, tempRender.width, tempRender.height), 0, 0);
            _FillTexture.Apply();

            _BucketMaterial.SetTexture(s_MainTexture, _FillTexture);
            _BucketMaterial.SetTexture(s_AlphaTexture, AreasTexture);
            _BucketMaterial.SetFloat(s_AreaAlpha, col.a);
            _BucketMaterial.SetColor(s_FillColor, PaintColor);

            Graphics.Blit(_FillTexture, tempRender, _BucketMaterial);
            RenderTexture.active = null;

            _RenderTexture = tempRender;
            _Material.mainTexture = _RenderTexture;

            _BucketAudioSource.PlayOneShot(_BucketAudioSource.clip);
            
            FluxDispatcher<MPDispatcher>.Instance.Dispatch(new MPTexturePaint
            {
                RecordedStep = new MPRecordedStep
                    {Color = PaintColor, Event = PaintEvent.PointerClick, Rubber = _Store.IsRubberSelected, Outside = false, StartPoint = eventData.pointerCurrentRaycast.worldPosition}
            });
        }
		#endregion

        /// <summary>
        /// Turns a world hit point into pixel coordinates in AlphaTexture by normalizing the local
        /// x and y against the mesh bounds. Example: bounds from -0.5 to 0.5 (size 1), local x 0.25
        /// and a 2048-wide mask give u = 0.75 and pixel x 1536. Callers truncate the result to int.
        /// </summary>
        private Vector2 AreasTextureXY(Vector3 worldPos)
        {
            var newWPos = transform.InverseTransformPoint(worldPos);

            var bounds = _MeshFilter.mesh.bounds;
            var uv = new Vector2((newWPos.x - bounds.min.x) / bounds.size.x,
                (newWPos.y - bounds.min.y) / bounds.size.y);
            var coordsTemp = new Vector2(uv.x * AlphaTexture.width, uv.y * AlphaTexture.height);

            return coordsTemp;
        }

        /// <summary>
        /// Returns the canvas, creating it on demand when create is true; every path that draws
        /// goes through here or relies on an earlier call.
        /// </summary>
        private RenderTexture GetRenderTexture(bool create = true)
        {
            // White is set so the material always has a main texture to fall back to.
            if (_Material == null)
            {
                _Material = _Renderer.material;

                if (_Material.mainTexture == null)
                {
                    _Material.mainTexture = Texture2D.whiteTexture;
                }
            }

            if (_RenderTexture == null)
            {
                // Non-free drawings first reuse the store's cached canvas, if it has one.
                if (!_CurrentIsFreeDrawing)
                {
                    _RenderTexture = _Store.CurrentCachedTexture;
                }
                
                if (_RenderTexture != null)
                {
                    _Material.mainTexture = _RenderTexture;
                }
            }

            // Otherwise a temporary ARGB32 texture of PaintCanvasSize is taken with point
            // filtering and no mipmaps, then seeded with the overlay image or white.
            if (_RenderTexture == null && create)
            {
                _RenderTexture = RenderTexture.GetTemporary((int) _Settings.PaintCanvasSize.x, (int) _Settings.PaintCanvasSize.y, 0, RenderTextureFormat.ARGB32);
                _RenderTexture.useMipMap = false;
                _RenderTexture.filterMode = FilterMode.Point;
                _RenderTexture.anisoLevel = 0;
                Graphics.Blit(MainTexture, _RenderTexture);
                _Material.mainTexture = _RenderTexture;
            }

            return _RenderTexture;
        }

        /// <summary>
        /// Stamps the brush once, centered on the world point, into the active render texture,
        /// which callers set. Local x from -0.5 to 0.5 maps across the canvas. Example: a 1024-wide
        /// canvas and local x 0.25 give 512 + 256 = 768, so the 50-pixel quad spans 743 to 793.
        /// </summary>
        private void DrawToRenderTexture(RenderTexture renderTexture, Vector3 worldPosition, Texture2D texture, float lineWidth = 50)
        {
            GL.PushMatrix();
            GL.LoadPixelMatrix(0, renderTexture.width, 0, renderTexture.height);
            
            var restoredPos = transform.InverseTransformPoint(worldPosition);
            restoredPos.x = _Settings.PaintCanvasSize.x / 2 + restoredPos.x * _Settings.PaintCanvasSize.x;
            restoredPos.y = _Settings.PaintCanvasSize.y / 2 + restoredPos.y * _Settings.PaintCanvasSize.y;
            
            Graphics.DrawTexture(
                new Rect(restoredPos.x - lineWidth / 2, restoredPos.y - lineWidth / 2, lineWidth,
                    lineWidth), texture, _BrushMaterial);
            
            GL.PopMatrix();
        }

        #region Replaying

        private Coroutine _ReplayCoroutine;
        /// <summary>
        /// Wipes the canvas, destroys the fill copy and redraws the overlay image. Unless reset is
        /// set, it then replays the store's steps either in batches per frame (instant) or with
        /// timed pauses.
        /// </summary>
        public void ReplayDrawing(bool instant, bool reset)
        {
            RenderTexture.active = GetRenderTexture();
            GL.Clear(true, true, Color.clear);
            RenderTexture.active = null;
            if (_FillTexture != null)
            {
                Destroy(_FillTexture);
            }
            _FillTexture = null;
            
            // The overlay is blitted through the material's main texture, and the material is then
            // pointed back at the canvas.
            _Material.mainTexture = MainTexture;
            Graphics.Blit(_Material.mainTexture, _RenderTexture);
            _Material.mainTexture = _RenderTexture;

            if (!reset)
            {
                if (instant)
                {
                    _ReplayCoroutine = StartCoroutine(ReplayStepsFast());
                }
                else
                {
                    _ReplayCoroutine = StartCoroutine(ReplayStepsSlowly());
                }
            }
        }

        private System.Collections.IEnumerator ReplayStepsFast()
        {
            FluxDispatcher<MPDispatcher>.Instance.Dispatch(new MPStartedReplay());

            var replayCount = 0;
            for (var i = 0; i < _Store.PaintRecorder.Steps.Count; i++)
            {
                // Replay ends right after the step whose index equals CurrentStepLastIdxLine, so
                // recorded steps beyond it are not drawn.
                bool lastStep = i == _Store.CurrentStepLastIdxLine();
                var step = _Store.PaintRecorder.Steps[i];

                switch (step.Event)
                {
                    case PaintEvent.PointerDown:
                        ReplayPointerDown(step);
                        break;
                    case PaintEvent.Drag:
                        ReplayOnDrag(step);
                        break;
                    case PaintEvent.PointerUp:
                        ReplayPointerUp(step);
                        break;
                    case PaintEvent.PointerClick:
                        ReplayPointerClick(step, true);
                        break;
                }
                
                if (lastStep)
                {
                    FluxDispatcher<MPDispatcher>.Instance.Dispatch(new MPEndedReplay());
                    yield break;
                }

                // One counter covers every step type. The frame yields when the count reaches 25
                // on a fill step or 50 on any other step. Example: after 30 drag steps, a fill
                // makes the count 31, which is at least 25, so the coroutine waits a frame and the
                // count restarts at 0.
                if (++replayCount >= (step.Event == PaintEvent.PointerClick ? MaxFillReplayPerFrame : MaxStrokeReplayPerFrame))
                {
                    replayCount = 0;
                    yield return null;
                }
            }
            
            FluxDispatcher<MPDispatcher>.Instance.Dispatch(new MPEndedReplay());
        }

        private System.Collections.IEnumerator ReplayStepsSlowly()
        {
            FluxDispatcher<MPDispatcher>.Instance.Dispatch(new MPStartedReplay());
            
            // Waits one second before the first step.
            yield return new WaitForSeconds(1);

            for (var i = 0; i < _Store.PaintRecorder.Steps.Count; i++)
            {
                bool lastStep = i == _Store.CurrentStepLastIdxLine();
                var step = _Store.PaintRecorder.Steps[i];

                switch (step.Event)
                {
                    case PaintEvent.PointerDown:
                        ReplayPointerDown(step);
                        break;
                    case PaintEvent.Drag:
                        ReplayOnDrag(step);
                        break;
                    case PaintEvent.PointerUp:
                        ReplayPointerUp(step);
                        break;
                    case PaintEvent.PointerClick:
                        ReplayPointerClick(step, false);
                        break;
                }

                if (lastStep)
                {
                    FluxDispatcher<MPDispatcher>.Instance.Dispatch(new MPEndedReplay());
                    yield break;
                }
                
                // Pauses are 0.5 s after a pointer-up, about one 60 Hz frame after a down or drag,
                // and 1 s after a fill.
                if (step.Event != PaintEvent.PointerClick)
                {
                    //pause at end of line
                    if (step.Event == PaintEvent.PointerUp)
                    {
                        yield return new WaitForSeconds(0.5f);
                    }
                    else
                    {
                        yield return new WaitForSeconds(0.0166666672f);
                    }
                }
                else
                {
                    yield return new WaitForSeconds(1f);
                }
            }

            FluxDispatcher<MPDispatcher>.Instance.Dispatch(new MPEndedReplay());
        }

        /// <summary>
        /// Mirrors OnPointerDown from a recorded step, using the stored color and points, without
        /// pointer ownership, drag threshold or recording. The stamp goes into _RenderTexture,
        /// which ReplayDrawing has already created. A transparent mask point still skips the stamp,
        /// the start event and the sound.
        /// </summary>
        private void ReplayPointerDown(MPRecordedStep step)
        {
            _StartedDrawing = true;
            _BrushMaterial.color = step.Color;

            _StartPoint = step.StartPoint;
            _ControlPoint = step.ControlPoint;

            if (AlphaTexture != null)
            {
                var uv = AreasTextureXY(_StartPoint);
                var col = AlphaTexture.GetPixel((int)uv.x, (int)uv.y);
                if (Math.Abs(col.a) < 0.001f)
                {
                    return;
                }

                _BrushMaterial.SetFloat(s_AreaAlpha, col.a);
            }
            else
            {
                _BrushMaterial.SetFloat(s_AreaAlpha, 1);
            }
            
            RenderTexture.active = _RenderTexture;
            DrawToRenderTexture(_RenderTexture, _StartPoint, _Settings.BrushTexture);
            
            RenderTexture.active = null;
            
            FluxDispatcher<MPDispatcher>.Instance.Dispatch(new MPStartDrawing());
            
            _BrushAudioSource.Play();
        }

        /// <summary>
        /// Outside steps only set the flag, so the next inside step restarts the curve at its own
        /// point, as the live drag does.
        /// </summary>
        private void ReplayOnDrag(MPRecordedStep step)
        {
            if (step.Outside)
            {
                _IsReplayDraggingOutsideArea = true;

                return;
            }

            // Uses the same segment drawing and control-point rule as OnDrag, so the replayed
            // curve follows the live one when both start from the same points.
            var endPoint = step.StartPoint;

            if (_IsReplayDraggingOutsideArea)
            {
                _IsReplayDraggingOutsideArea = false;
                _StartPoint = endPoint;
                _ControlPoint = _StartPoint;
            }

            float t0=0;
            
            var dist = (endPoint - _StartPoint).magnitude;
            var nPoints = dist / MaxDistBetweenPoints;
            var step1 = 1 / nPoints;

            RenderTexture.active = _RenderTexture;
            while (t0 < 1)
            {
                DrawToRenderTexture(_RenderTexture, Bezier.GetPoint(_StartPoint, _ControlPoint, endPoint, t0), _Settings.BrushTexture);
                t0 += step1;
            }

            RenderTexture.active = null;

            var newDist = (endPoint - _StartPoint).magnitude;
            var newForwardDir = Bezier.GetFirstDerivative(_StartPoint, _ControlPoint, endPoint, 1).normalized;
            _ControlPoint = endPoint + newForwardDir * newDist * 0.4f;
            _StartPoint = endPoint;
        }

        private void ReplayPointerUp(MPRecordedStep step)
        {
            // Resets the pointer id and stops the brush sound, as OnPointerUp does, without
            // touching the drag threshold or recording anything.
            _PointerCurrentId = -1;
            
            FluxDispatcher<MPDispatcher>.Instance.Dispatch(new MPStopDrawing());
            
            _BrushAudioSource.Stop();
        }

        /// <summary>
        /// Same fill as OnPointerClick, using the recorded point and color; fast replay passes
        /// instant as true, which skips the bucket sound.
        /// </summary>
        public void ReplayPointerClick(MPRecordedStep step, bool instant)
        {
            var uv = AreasTextureXY(step.StartPoint);
            var col = AlphaTexture.GetPixel((int) uv.x, (int) uv.y);
            if (Math.Abs(col.a) < 0.001f)
            {
                return;
            }

            var tempRender = GetRenderTexture();
            RenderTexture.active = tempRender;
            if (_FillTexture == null)
            {
                _FillTexture = new Texture2D(tempRender.width, tempRender.height);
            }

            _FillTexture.ReadPixels(new Rect(0, 0, tempRender.width, tempRender.height), 0, 0);
            _FillTexture.Apply();

            _BucketMaterial.SetTexture(s_MainTexture, _FillTexture);
            _BucketMaterial.SetTexture(s_AlphaTexture, AreasTexture);
            _BucketMaterial.SetFloat(s_AreaAlpha, col.a);
            _BucketMaterial.SetColor(s_FillColor, step.Color);

            Graphics.Blit(_FillTexture, tempRender, _BucketMaterial);
            RenderTexture.active = null;

            _RenderTexture = tempRender;
            _Material.mainTexture = _RenderTexture;

            if (!instant)
            {
                _BucketAudioSource.PlayOneShot(_BucketAudioSource.clip);
            }
        }
        #endregion
        
        /// <summary>
        /// Copies the canvas into a CPU texture, scales it to 640x360 and passes JPEG bytes at
        /// quality 90 to the store; it does nothing when there is no canvas.
        /// </summary>
        public void SavePaint()
        {
            if (_RenderTexture == null)
            {
                return;
            }
            
            Texture2D t = new Texture2D(_RenderTexture.width, _RenderTexture.height, TextureFormat.ARGB32, false);
            RenderTexture.active = _RenderTexture;
            t.ReadPixels(new Rect(0, 0, _RenderTexture.width, _RenderTexture.height), 0, 0);
            t.Apply();
            RenderTexture.active = null;

            MPTextureScale.Bilinear(t, 640, 360, tex => _Store.SaveDrawing(tex.EncodeToJPG(90)));
        }
    }
}
