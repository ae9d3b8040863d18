/*
 * Lets the user paint onto a RenderTexture shown on this object's mesh. Pointer down, drag and up
 * events stamp the brush texture along curved segments, and each step is also dispatched as a
 * PPTexturePaint action. Initialize must run before any pointer event or replay, because the
 * handlers use the store, settings, pen material and audio source it sets up. ReplayDrawing clears
 * the texture and redraws the store's PaintRecorder steps through the Replay methods, which share
 * _StartPoint, _ControlPoint and the erase state with live drawing. SavePaint merges the painting
 * over the back texture, flipped if required, scales the result to 640×360 and passes JPG bytes to
 * the store.
 */
using System;
using System.Collections;
using MKExternal;
using UnityEngine;
using UnityEngine.EventSystems;
using Object = UnityEngine.Object;
using Random = UnityEngine.Random;

namespace MeldeRia
{
    public class PPPaintingRenderer : MonoBehaviour, IPointerDownHandler,IPointerUpHandler,IDragHandler
    {
        
        /// <summary>
        /// Property IDs are looked up once, so per-stamp SetFloat and SetTexture calls avoid string
        /// lookups.
        /// </summary>
        private static readonly int s_MainTexture = Shader.PropertyToID("_MainTexture");
        private static readonly int s_MergeTexture = Shader.PropertyToID("_MergeTexture");
        private static readonly int s_Cutoff = Shader.PropertyToID("_Cutoff");
        private static readonly int s_BlendSrc = Shader.PropertyToID("_BlendSrc");
        private static readonly int s_BlendDst = Shader.PropertyToID("_BlendDst");
        private static readonly int s_FactorA = Shader.PropertyToID("_FactorA");
        
        /// <summary>
        /// Template for SavePaint. A fresh copy receives the back texture as _MainTexture and the
        /// painting as _MergeTexture before the blit.
        /// </summary>
        [SerializeField] private Material _RenderTextureMergeMat;
        
        [SerializeField] private Material _PenMaterial;
        /// <summary>
        /// Replaced in Initialize by a copy of _PenMaterial, so per-stroke colour and blend changes
        /// never touch the shared asset.
        /// </summary>
        [SerializeField] private Material _PenMaterialInstance;
        /// <summary>
        /// The paint layer. It is cleared to transparent black in Initialize, in Reset and at the
        /// start of every replay, and it becomes the canvas material's main texture.
        /// </summary>
        [SerializeField] private RenderTexture _RenderTexture;
        
        /// <summary>
        /// Starts as an empty lambda, so it can be invoked without a subscriber.
        /// </summary>
        public Action OnUserStartedDrawing = () => { };
        
        /// <summary>
        /// -1 means no pointer owns the stroke. The first pointer down claims the stroke, and
        /// events from other pointer ids are ignored until pointer up sets this back to -1.
        /// </summary>
        private int _PointerCurrentId = -1;
        /// <summary>
        /// Holds the EventSystem threshold from pointer down so that pointer up can restore it.
        /// </summary>
        private int _EventSystemDefaultDragThreshold;
        private bool _StartedDrawing;
        private bool _IsDraggingOutsideArea;
        /// <summary>
        /// Kept separate from _IsDraggingOutsideArea, so a replay and live input do not share the
        /// outside state.
        /// </summary>
        private bool _IsReplayDraggingOutsideArea;
        /// <summary>
        /// World-space start and control points of the current curve segment; live drawing and
        /// replay both advance them.
        /// </summary>
        private Vector3 _StartPoint;
        private Vector3 _ControlPoint;

        private MeshRenderer _Renderer;
        private Material _CanvasMaterial;
        
        private Texture2D _FillTexture;
        private Texture2D _BackTexture;
        
        private AudioSource _BrushAudioSource;
        private static readonly int s_Color = Shader.PropertyToID("_Color");

        private Color _CanvasColor = new Color(1,1,1,0);
        /// <summary>
        /// Set on pointer down and cleared on pointer up. If a drag or pointer up arrives while it
        /// is false, a PointerDown step is dispatched first, so recorded strokes still open with
        /// one.
        /// </summary>
        private bool _StartedLine;
        private bool _IsErase;
        /// <summary>
        /// While false, IsErase only stores the flag and writes nothing to the pen material.
        /// </summary>
        private bool _Initialized;

        private PPStore _Store;
        private PPSettings _Settings;
        
        /// <summary>
        /// The setter touches the material only when the value changes and only after Initialize.
        /// Treated as blend factors, source 0 (BlendMode.Zero) with destination OneMinusSrcAlpha
        /// adds no colour and scales existing paint by one minus the brush alpha, so opaque brush
        /// texels erase.
        /// </summary>
        private bool IsErase
        {
            get => _IsErase;
            set
            {
                if (_IsErase != value)
                {
                    _IsErase = value;
                    if (_Initialized)
                    {
                        _PenMaterialInstance.SetFloat(s_Cutoff, 0);

                        
                        if (_IsErase)
                        {
                            _PenMaterialInstance.SetFloat(s_BlendSrc, 0);
                            _PenMaterialInstance.SetFloat(s_BlendDst, (float)UnityEngine.Rendering.BlendMode.OneMinusSrcAlpha);
                            _PenMaterialInstance.SetFloat(s_FactorA,0);
                        }
                        else
                        {
                            _PenMaterialInstance.SetFloat(s_BlendSrc, (float)UnityEngine.Rendering.BlendMode.SrcAlpha );
                            _PenMaterialInstance.SetFloat(s_BlendDst,(float) UnityEngine.Rendering.BlendMode.OneMinusSrcAlpha);
                            _PenMaterialInstance.SetFloat(s_FactorA,1);
                        }
                    }

                }
            }
        }
        
        /// <summary>
        /// Must run before pointer input, replay or saving.
        /// </summary>
        public void Initialize(AudioSource brush, Texture2D backTex)
        {
            _Store = PPStore.Instance;
            _Settings = _Store.Settings;
            _Renderer = GetComponent<MeshRenderer>();
            
            _BackTexture = backTex;
            _BrushAudioSource = brush;
            // Renderer.material returns this renderer's own material instance, so pointing it at
            // _RenderTexture affects only this canvas.
            _CanvasMaterial = _Renderer.material;
            _CanvasMaterial.mainTexture = _RenderTexture;

            if (_CanvasMaterial.HasProperty("_Color"))
            {
                _CanvasColor = _CanvasMaterial.GetColor(s_Color);
            }

            _PenMaterialInstance = Instantiate(_PenMaterial);
            _PenMaterialInstance.mainTexture = _Settings.BrushTexture;
            
            // The normal blend state is set directly here, because the IsErase assignment below
            // runs while _Initialized is still false and so writes nothing.
            _PenMaterialInstance.SetFloat(s_BlendSrc, (float)UnityEngine.Rendering.BlendMode.SrcAlpha);
            _PenMaterialInstance.SetFloat(s_BlendDst, (float)UnityEngine.Rendering.BlendMode.OneMinusSrcAlpha);
            _PenMaterialInstance.SetFloat(s_FactorA, 1);
            
            Graphics.SetRenderTarget(_RenderTexture);
            IsErase = false;
            GL.Clear(true,true,new Color(0,0,0,0));
            // Unbinding stops later rendering from landing in the paint layer.
            RenderTexture.active = null;
            
            _StartedDrawing = false;
            _StartedLine = false;

            _Initialized = true;
        }

        public void Reset()
        {
            Graphics.SetRenderTarget(_RenderTexture);
            IsErase = false;
            GL.Clear(true,true,new Color(0,0,0,0));
            RenderTexture.active = null;

            // After this, IsErase changes stop reaching the material until Initialize runs again.
            _Initialized = false;
        }

        private const float MaxDistBetweenPoints = 0.005f;
        /// <summary>
        /// Limits ReplayStepsFast to 50 steps per frame. For example, 120 steps are drawn over
        /// three frames as 50, 50 and 20.
        /// </summary>
        private const int MaxStrokeReplayPerFrame = 50;
        

        public void OnPointerDown(PointerEventData eventData)
        {
            // Input is ignored while the camera feed is shown or a replay is running.
            if (_Store.CurrentUIState == PPUIState.CameraFeed) return;

            if (_Store.IsReplaying) return;
            
            if (_PointerCurrentId < 0)
            {
                _PointerCurrentId = eventData.pointerId;
            }
            else if (_PointerCurrentId != eventData.pointerId)
            {
                return;
            }

            if (!_StartedDrawing)
            {
                OnUserStartedDrawing();
                MKExternalInterface.Instance.TrackAnalyticsEvent(_Store.AnalyticsCategory, "Started Drawing", "Photography", 0);
                _StartedDrawing = true;
            }
            
            IsErase = _Store.IsRubberSelected;
            _PenMaterialInstance.color = _Store.CurrentColor;

            var eventSystem = EventSystem.current;
            _EventSystemDefaultDragThreshold = eventSystem.pixelDragThreshold;
            // A zero threshold makes OnDrag fire from the first pixel of movement, so strokes
            // begin exactly at the press.
            eventSystem.pixelDragThreshold = 0;

            // The stroke starts at the world point where the raycast hit this object.
            _StartPoint = eventData.pointerCurrentRaycast.worldPosition;
            _ControlPoint = _StartPoint;

            RenderTexture.active = _RenderTexture;
            // A single stamp, so a tap with no drag still leaves a mark.
            DrawToRenderTexture(_RenderTexture, _StartPoint, _Settings.BrushTexture);
            RenderTexture.active = null;                                     
            
            PPDispatcher.Instance.Dispatch(new PPStartDrawing());
            
            _BrushAudioSource.Play();
            
            PPDispatcher.Instance.Dispatch(new PPTexturePaint()
            {
                RecordedStep = new PPRecordedStep
                {
                    StartPoint = _StartPoint,
                    ControlPoint = _ControlPoint,
                    Color = _Store.CurrentColor,
                    Event = PaintEvent.PointerDown,
                    Rubber = _Store.IsRubberSelected,
                    Outside = false,
                }
            });
            
            _StartedLine = true;
        }

        //For Real-Time Drawing
        public void OnDrag(PointerEventData eventData)
        {
            if (_Store.CurrentUIState == PPUIState.CameraFeed) return;
            
            if (_Store.IsReplaying) return;
            
            if (_PointerCurrentId != eventData.pointerId)
            {
                return;
            }
            
            // Emits a PointerDown step from the current start point when no line is open, so the
            // recorded stroke has a start.
            if (!_StartedLine)
            {
                PPDispatcher.Instance.Dispatch(new PPTexturePaint()
                {
                    RecordedStep = new PPRecordedStep
                    {
                        StartPoint = _StartPoint,
                        ControlPoint = _ControlPoint,
                        Color = _Store.CurrentColor,
                        Event = PaintEvent.PointerDown,
                        Rubber = _Store.IsRubberSelected,
                        Outside = false,
                    }
                });
            }

            // Over anything other than this canvas, nothing is drawn; only an Outside drag step is
            // recorded.
            if (eventData.pointerCurrentRaycast.gameObject != gameObject)
            {
                _IsDraggingOutsideArea = true;
                PPDispatcher.Instance.Dispatch(new PPTexturePaint()
                {
                    RecordedStep = new PPRecordedStep
                    {
                        Outside = true,
                        Event = PaintEvent.Drag,
                    }
                });
                return;
            }
            
            Vector3 finalPt = eventData.pointerCurrentRaycast.worldPosition;

            // On re-entry, a fresh segment begins at the entry point instead of a line being drawn
            // across the gap.
            if (_IsDraggingOutsideArea)
            {
                _IsDraggingOutsideArea = false;
                _StartPoint = finalPt;
                _ControlPoint = _StartPoint;
            }
            
            float t = 0;
            // maxDist is the number of stamps. A move of 0.02 world units gives 0.02/0.005 = 4,
            // delta 0.25, and stamps at t = 0, 0.25, 0.5 and 0.75; the end point is stamped at t =
            // 0 of the next segment. With zero movement, delta becomes infinity and one stamp is
            // drawn.
            float maxDist = (finalPt - _StartPoint).magnitude/MaxDistBetweenPoints;
            float delta = 1 / maxDist; 
            
            RenderTexture.active = _RenderTexture;
            
            while (t < 1)
            {
                // Samples the curve defined by the start, control and end points at t.
                var pos = Bezier.GetPoint(_StartPoint, _ControlPoint, finalPt, t);
                DrawToRenderTexture(_RenderTexture, pos, _Settings.BrushTexture);
                t += delta;  
            }

            RenderTexture.active = null;
            
            //**bezier stuff, circular reflection about the final drag point**//
            var controlPtMag = (finalPt - _StartPoint).magnitude;
            
            //First derivative, the tangent at this point
            var direction = Bezier.GetFirstDerivative(_StartPoint,_ControlPoint,finalPt, 1).normalized;

            //New Control point the reflection of the last one
            _ControlPoint = finalPt + direction * controlPtMag * 0.4f;
            
            // The control point just set lies on the end tangent at 0.4 × this segment's length; a
            // 0.02 segment puts it 0.008 ahead. The next segment therefore leaves in the same
            // direction and joins without a corner.
            _StartPoint = finalPt;
            
            // Drag steps carry no colour; a replay keeps the colour set by the preceding
            // PointerDown step.
            PPDispatcher.Instance.Dispatch(new PPTexturePaint()
            {
                RecordedStep = new PPRecordedStep
                {
                    StartPoint = _StartPoint,
                    ControlPoint = _ControlPoint,
                    Event = PaintEvent.Drag,
                    Rubber = _Store.IsRubberSelected,
                    Outside =  false,
                }
            });

        }

        
        public void OnPointerUp(PointerEventData eventData)
        {
            if (_Store.CurrentUIState == PPUIState.CameraFeed) return;
            
            if (_Store.IsReplaying) return;
            
            if (_PointerCurrentId != eventData.pointerId)
            {
                return;
            }

            if (!_StartedLine)
            {
                PPDispatcher.Instance.Dispatch(new PPTexturePaint()
                {
                    RecordedStep = new PPRecordedStep
                    {
                        StartPoint = _StartPoint,
                        ControlPoint = _ControlPoint,
                        Color = _Store.CurrentColor,
                        Event = PaintEvent.PointerDown,
                        Rubber = _Store.IsRubberSelected,
                        Outside = false,
                    }
                });
            }
            
            // Releases the stroke so any pointer can start the next one.
            _PointerCurrentId = -1;
            var eventSystem = EventSystem.current;
            eventSystem.pixelDragThreshold = _EventSystemDefaultDragThreshold;
            
            PPDispatcher.Instance.Dispatch(new PPStopDrawing());
            
            _BrushAudioSource.Stop();
            
            PPDispatcher.Instance.Dispatch(new PPTexturePaint()
            {
                RecordedStep = new PPRecordedStep
                {
                    Event = PaintEvent.PointerUp,
                    Outside = false
                }
            });

            _StartedLine = false;
        }
        
        //Rendering To the RT      
        private void DrawToRenderTexture(RenderTexture renderTexture, Vector3 worldPosition, Texture2D texture, float lineWidth = 50)
        {
            GL.PushMatrix();
            // Rect coordinates below are in render-texture pixels, with the origin at the
            // bottom-left.
            GL.LoadPixelMatrix(0, renderTexture.width, 0, renderTexture.height);
            
            var localPos = transform.InverseTransformPoint(worldPosition);
            // Maps local coordinates, -0.5 to 0.5 across the mesh, to 0 to PaintCanvasSize. For
            // example, with a size of 1024, local x 0.25 gives 512 + 256 = 768.
            localPos.x = _Settings.PaintCanvasSize.x / 2f + localPos.x * _Settings.PaintCanvasSize.x;
            localPos.y = _Settings.PaintCanvasSize.y / 2f + localPos.y * _Settings.PaintCanvasSize.y;
            
            // Draws a 50-pixel square centred on the point with the pen material, so its colour
            // and blend state apply. It draws into whatever RenderTexture.active the caller has
            // set.
            Graphics.DrawTexture(new Rect(localPos.x - lineWidth / 2, localPos.y - lineWidth / 2, lineWidth, lineWidth),
                texture, _PenMaterialInstance);    
            
            GL.PopMatrix();
        }
        
        /// <summary>
        /// Performs the same mapping and stamp as DrawToRenderTexture for the replay path.
        /// </summary>
        private void ReplayDrawToRenderTexture(RenderTexture renderTexture, Vector3 worldPosition, Texture2D texture, float lineWidth = 50)
        {
            GL.PushMatrix();
            GL.LoadPixelMatrix(0, renderTexture.width, 0, renderTexture.height);

            var localPos = transform.InverseTransformPoint(worldPosition);
                        
            localPos.x = _Settings.PaintCanvasSize.x / 2f + localPos.x * _Settings.PaintCanvasSize.x;
            localPos.y = _Settings.PaintCanvasSize.y / 2f + localPos.y * _Settings.PaintCanvasSize.y;
            
            Graphics.DrawTexture(new Rect(localPos.x - lineWidth / 2, localPos.y - lineWidth / 2, lineWidth, lineWidth),
                texture, _PenMaterialInstance);    
            
            GL.PopMatrix();
        }

        public void ReplayDrawing(bool instant, bool reset)
        {
            RenderTexture.active = _RenderTexture;
            // Always clears. With reset true, nothing else happens and the canvas stays empty.
            GL.Clear(true,true,Color.clear);
            RenderTexture.active = null;
            
            if (reset) return;

            if (instant)
            {
                StartCoroutine(ReplayStepsFast());
            }
            else
            {
                StartCoroutine(ReplayStepsSlowly());
            }

        }
        
        private IEnumerator ReplayStepsFast()
        {

            PPDispatcher.Instance.Dispatch(new PPStartedReplay());

            int replayCount = 0;
            
            for (int i = 0; i < _Store.PaintRecorder.Steps.Count; i++)
            {
                // The replay ends after the store's current last index, so recorded steps past it
                // are not drawn. If no index matches, the loop runs to the end and dispatches
                // PPEndedReplay below.
                var isLast = i == _Store.CurrentStepLastIdx();
                var step = _Store.PaintRecorder.Steps[i];
                var stepEvent = step.Event;
                switch (stepEvent)
                {
                    case PaintEvent.None:
                        break;
                    case PaintEvent.PointerDown:
                        ReplayPointerDown(step);
                        break;
                    case PaintEvent.Drag:
                        ReplayOnDrag(step);
                        break;
                    case PaintEvent.PointerUp:
                        ReplayPointerUp(step);
                        break;                    
                }

                if (isLast)
                {
                    PPDispatcher.Instance.Dispatch(new PPEndedReplay());
                    yield break;
                }
                
                //Cut off per frame, so that the replays draws per frames instead of all at once, so that we can see some progress
                if (++replayCount == MaxStrokeReplayPerFrame)
                {
                    replayCount = 0;
                    yield return null;
                }
            }

            PPDispatcher.Instance.Dispatch(new PPEndedReplay());
        }
        
        private IEnumerator ReplayStepsSlowly()
        {
            PPDispatcher.Instance.Dispatch(new PPStartedReplay());
            
            // Waits one second before the first stroke appears.
            yield return new WaitForSeconds(1f);
            
            for (int i = 0; i < _Store.PaintRecorder.Steps.Count; i++)
            {
                var isLast = i == _Store.CurrentStepLastIdx();
                var step = _Store.PaintRecorder.Steps[i];
                switch (step.Event)
                {
                    case PaintEvent.None:
                        break;
                    case PaintEvent.PointerDown:
                        ReplayPointerDown(step);
                        break;
                    case PaintEvent.Drag:
                        ReplayOnDrag(step);
                        break;
                    case PaintEvent.PointerUp:
                        ReplayPointerUp(step);
                        break;                    
                }

                if (isLast)
                {
                    PPDispatcher.Instance.Dispatch(new PPEndedReplay());
                    yield break;
                }
                
                // Pauses half a second after each stroke and about 1/60 s after every other step.
                // A stroke of one down, 30 drags and one up takes roughly half a second, followed
                // by the pause.
                if (step.Event == PaintEvent.PointerUp)
                {
                    yield return new WaitForSeconds(0.5f);
                }
                else
                {
                    yield return new WaitForSeconds(1f / 60f);    
                }
                
            }
            
            PPDispatcher.Instance.Dispatch(new PPEndedReplay());
        }

        
        private void ReplayPointerDown(PPRecordedStep step)
        {
            // Marks drawing as started, so a later live press does not fire OnUserStartedDrawing.
            _StartedDrawing = true;
            
            _PenMaterialInstance.color = step.Color;
            _StartPoint = step.StartPoint;
            _ControlPoint = step.ControlPoint;

            // Each stroke restores its own colour and rubber mode before stamping.
            IsErase = step.Rubber;
            
            RenderTexture.active = _RenderTexture;
            ReplayDrawToRenderTexture(_RenderTexture, _StartPoint, _Settings.BrushTexture);
            RenderTexture.active = null;                                     
            
            PPDispatcher.Instance.Dispatch(new PPStartDrawing());
            _BrushAudioSource.Play();
        }
        
        /// <summary>
        /// A Drag step's StartPoint is the segment end that OnDrag recorded after advancing. The
        /// control point is recomputed from the tangent as in OnDrag, so the replayed curve follows
        /// the live one.
        /// </summary>
        private void ReplayOnDrag(PPRecordedStep step)
        {
            if (step.Outside)
            {
                _IsReplayDraggingOutsideArea = true;
                return;
            }

            if (_IsReplayDraggingOutsideArea)
            {
                _IsReplayDraggingOutsideArea = false;
                _StartPoint = step.StartPoint;
                _ControlPoint = _StartPoint;
            }

            float t = 0;
            float maxDist = (step.StartPoint - _StartPoint).magnitude / MaxDistBetweenPoints;
            float delta = 1 / maxDist;
            
            RenderTexture.active = _RenderTexture;
            
            while (t < 1)
            {
                var pos = Bezier.GetPoint(_StartPoint, _ControlPoint, step.StartPoint, t);
                ReplayDrawToRenderTexture(_RenderTexture, pos, _Settings.BrushTexture);
                t += delta;
            }

            RenderTexture.active = null;

            //**bezier stuff, circular reflection about the final drag point**//
            var controlPtMag = (step.StartPoint - _StartPoint).magnitude;

            //First derivative, the tangent at this point
            var direction = Bezier.GetFirstDerivative(_StartPoint, _ControlPoint, step.StartPoint, 1).normalized;

            //New Control point the reflection of the last one
            _ControlPoint = step.StartPoint + direction * controlPtMag * 0.4f;

            _StartPoint = step.StartPoint;
        }

        private void ReplayPointerUp(PPRecordedStep step)
        {
            // Frees the pointer slot like live pointer up. The drag threshold and _StartedLine are
            // left unchanged.
            _PointerCurrentId = -1;
            PPDispatcher.Instance.Dispatch(new PPStopDrawing());
            _BrushAudioSource.Stop();
        }
        

        public void SavePaint()
        {
            if (_RenderTexture == null)
            {
                return;
            }
            
            // The temporary texture matches the paint layer's size and is released at the end of
            // this method.
            var tmpTexture = RenderTexture.GetTemporary(_RenderTexture .width, _RenderTexture.height);
            var rtMergeInstance = Object.Instantiate(_RenderTextureMergeMat);
            
            // A flipped copy is made only when a camera flip flag is set; that copy is destroyed
            // once its pixels have been read.
            var backTexture = (_Store.CameraHFlip || _Store.CameraVFlip) ? FlipTexture(_BackTexture, _Store.CameraVFlip, _Store.CameraHFlip) : _BackTexture;
            
            rtMergeInstance.SetTexture(s_MainTexture, backTexture);
            rtMergeInstance.SetTexture(s_MergeTexture, _RenderTexture);
            // The merge material combines the back texture and the painting into tmpTexture.
            Graphics.Blit(_RenderTexture, tmpTexture, rtMergeInstance);

            var tempTexture2D = new Texture2D(tmpTexture.width, tmpTexture.height, TextureFormat.ARGB32, false);
            RenderTexture.active = tmpTexture;
            // ReadPixels copies from the active RenderTexture, so tmpTexture is bound just before
            // it.
            tempTexture2D.ReadPixels(new Rect(0,0,tmpTexture.width, tmpTexture.height),0,0);
            tempTexture2D.Apply();
            RenderTexture.active = null;
            if (backTexture != _BackTexture)
            {
                Object.Destroy(backTexture);
            }

            // The saved photo is the merged image scaled to 640×360 at JPG quality 90. The back
            // bytes come from the unflipped, unscaled _BackTexture at default quality.
            PPTextureScale.Bilinear(tempTexture2D, 640, 360, t =>
            {
                var photoBytes = t.EncodeToJPG(90);
                var backBytes = _BackTexture.EncodeToJPG();
                _Store.SaveDrawing(photoBytes, backBytes);
            });
            
            RenderTexture.ReleaseTemporary(tmpTexture);
            
        }

        /// <summary>
        /// Returns a new texture that the caller owns. Pixels are indexed x + y × width, row by row
        /// from the bottom.
        /// </summary>
        private Texture2D FlipTexture(Texture2D input, bool vertical, bool horizontal)
        {
            var flippedTexture = new Texture2D(input.width,input.height);

            var pixels = input.GetPixels();
            var flippedPixels = new Color[pixels.Length];
            
            for (int x = 0; x < input.width; x++)
            {
                for (int y = 0; y < input.height; y++)
                {
                    // newX is the source index, not an x coordinate. In a 4×3 texture with only
                    // horizontal set, (0,1) at index 4 reads index 7, which is (3,1). With both
                    // flags set, the image is turned 180°.
                    var newX = 0;
                    if (horizontal && vertical)
                    {
                        newX = input.width - 1 - x + (input.height - 1 - y) * input.width;
                    }
                    else if (horizontal)
                    {
                        newX = input.width - 1 - x +  y  * input.width;
                    }
                    else if(vertical)
                    {
                        newX = x + (input.height -1 - y) * input.width;
                    }
                    else
                    {
                        newX = x + y * input.width;
                    }
                    
                    
                    flippedPixels[x + y * input.width] = pixels[newX];
                }
                
            }

            flippedTexture.SetPixels(flippedPixels);
            flippedTexture.Apply();
            
            return flippedTexture;
        }
    }
}
