/*
 * Pointer events become brush stamps drawn straight into a render texture, and each stamp step is
 * also dispatched through FPDispatcher as an FPTexturePaint carrying an FPRecordedStep. Store
 * events arriving in Refresh wipe the sheet, replay the steps held in the store's PaintRecorder,
 * or read the texture back for saving. Replay goes through the same DrawSegment and Stamp path as
 * live drawing, so _StartPoint and _ControlPoint are shared by both. Pointer input is ignored
 * while the store reports IsReplaying.
 */
using System.Collections;
using FluxUnity;
using UnityEngine;
using UnityEngine.EventSystems;

namespace RenleRo
{
    /// <summary>
    /// The blank sheet: paints pointer strokes into a render texture, records every step through
    /// the dispatcher, replays the recording on undo, redo and play, and hands the sheet to the
    /// store when it saves. MeldeRia's painting renderer without the photo.
    /// </summary>
    public class FPPaintingRenderer : FluxBaseRenderer, IPointerDownHandler, IPointerUpHandler, IDragHandler
    {
        [SerializeField] private Material _PenMaterial;
        [SerializeField] private Texture2D _BrushTexture;
        /// <summary>
        /// Sheet texture the pen draws into; Start puts it on this object's MeshRenderer, and
        /// Canvas exposes it.
        /// </summary>
        [SerializeField] private RenderTexture _RenderTexture;
        /// <summary>
        /// Pixel size that local coordinates are mapped to in Stamp: local x from -0.5 to 0.5 spans
        /// 0 to this width.
        /// </summary>
        [SerializeField] private Vector2 _PaintCanvasSize = new Vector2(1280, 720);

        /// <summary>
        /// World-space spacing between brush stamps along a curve.
        /// </summary>
        private const float MaxDistBetweenPoints = 0.005f;
        /// <summary>
        /// An instant replay yields a frame after every this many steps, so 120 steps yield after
        /// steps 50 and 100 and finish in the third frame.
        /// </summary>
        private const int MaxStrokeReplayPerFrame = 50;

        private FPStore _Store;
        private Material _PenMaterialInstance;
        /// <summary>
        /// -1 while no pointer draws; otherwise the id of the only pointer whose drag and up events
        /// are taken, so a second finger cannot start a stroke.
        /// </summary>
        private int _PointerCurrentId = -1;
        /// <summary>
        /// _StartPoint is the last point drawn to and _ControlPoint the Bezier control of the next
        /// segment; pointer down resets both, and ReplaySteps overwrites them.
        /// </summary>
        private Vector3 _StartPoint;
        private Vector3 _ControlPoint;
        /// <summary>
        /// Makes OnDestroy unregister the observer at most once.
        /// </summary>
        private bool _Unregistered;

        public RenderTexture Canvas => _RenderTexture;

        private void Start()
        {
            _Store = FPStore.Instance;
            _Store.RegisterObserver(this);
            // A copy of the pen material, so setting its colour per stroke leaves the shared asset
            // unchanged.
            _PenMaterialInstance = Instantiate(_PenMaterial);
            GetComponent<MeshRenderer>().material.mainTexture = _RenderTexture;
            // Starts from a white sheet whatever the render texture held before.
            ClearSheet();
        }

        private void OnDestroy()
        {
            if (!_Unregistered)
            {
                // InstanceExists is checked first so teardown does not go through Instance when no
                // store is left.
                if (FPStore.InstanceExists)
                    FPStore.Instance.UnregisterObserver(this);

                _Unregistered = true;
            }
        }

        public override void Refresh(IFluxEvent transition)
        {
            if (transition is FPNewSheet)
            {
                ClearSheet();
            }
            else if (transition is FPReplayDrawing replay)
            {
                // A replay always starts from a blank sheet; with Clear set the sheet is only
                // wiped and nothing is redrawn.
                ClearSheet();
                if (!replay.Clear)
                    StartCoroutine(ReplaySteps(replay.Instant));
            }
            else if (transition is FPSavePaint)
            {
                SavePaint();
            }
        }

        private void ClearSheet()
        {
            // GL.Clear acts on the active render target, so the sheet is made active for the clear
            // and unset afterwards.
            RenderTexture.active = _RenderTexture;
            GL.Clear(true, true, Color.white);
            RenderTexture.active = null;
        }

        #region Pointer Behaviour

        public void OnPointerDown(PointerEventData eventData)
        {
            // No new stroke while a replay runs or while another pointer already holds the pen.
            if (_Store.IsReplaying || _PointerCurrentId >= 0)
                return;

            _PointerCurrentId = eventData.pointerId;
            _StartPoint = eventData.pointerCurrentRaycast.worldPosition;
            _ControlPoint = _StartPoint;
            // The rubber paints the sheet's white back.
            Color color = _Store.IsRubberSelected ? Color.white : _Store.CurrentColor;
            _PenMaterialInstance.color = color;
            // A tap with no drag still leaves one dot.
            Stamp(_StartPoint);

            // Only the down step carries the colour and rubber state that ReplaySteps uses; the
            // later drag steps carry points only.
            FPDispatcher.Instance.Dispatch(new FPTexturePaint
            {
                RecordedStep = new FPRecordedStep {StartPoint = _StartPoint, ControlPoint = _ControlPoint, Color = color, Event = PaintEvent.PointerDown, Rubber = _Store.IsRubberSelected}
            });
        }

        public void OnDrag(PointerEventData eventData)
        {
            if (_Store.IsReplaying || _PointerCurrentId != eventData.pointerId)
                return;

            // A drag off the sheet draws nothing and is recorded as an Outside step, which
            // ReplaySteps uses to restart the curve.
            if (eventData.pointerCurrentRaycast.gameObject != gameObject)
            {
                FPDispatcher.Instance.Dispatch(new FPTexturePaint {RecordedStep = new FPRecordedStep {Outside = true, Event = PaintEvent.Drag}});
                return;
            }

            DrawSegment(eventData.pointerCurrentRaycast.worldPosition);
            // The recorded StartPoint is the end point just drawn to, because DrawSegment has
            // already advanced _StartPoint.
            FPDispatcher.Instance.Dispatch(new FPTexturePaint
            {
                RecordedStep = new FPRecordedStep {StartPoint = _StartPoint, ControlPoint = _ControlPoint, Event = PaintEvent.Drag, Rubber = _Store.IsRubberSelected}
            });
        }

        public void OnPointerUp(PointerEventData eventData)
        {
            if (_Store.IsReplaying || _PointerCurrentId != eventData.pointerId)
                return;

            // Frees the pen for the next pointer down.
            _PointerCurrentId = -1;
            FPDispatcher.Instance.Dispatch(new FPTexturePaint {RecordedStep = new FPRecordedStep {Event = PaintEvent.PointerUp}});
        }

        #endregion

        /// <summary>
        /// Stamps the brush along a quadratic Bezier curve to the end point; the next control
        /// point extends the end tangent, so successive segments join smoothly.
        /// </summary>
        private void DrawSegment(Vector3 endPoint)
        {
            float dist = (endPoint - _StartPoint).magnitude;
            // delta is the t step that leaves about MaxDistBetweenPoints between stamps. A 0.05
            // segment gives delta 0.1 and about ten stamps from t 0 to 0.9. The end point itself
            // is stamped as the next segment's t 0. A segment shorter than the spacing gets delta
            // 1 and a single stamp at its start.
            float delta = MaxDistBetweenPoints / Mathf.Max(dist, MaxDistBetweenPoints);
            for (float t = 0; t < 1; t += delta)
                Stamp(Bezier.GetPoint(_StartPoint, _ControlPoint, endPoint, t));

            var direction = Bezier.GetFirstDerivative(_StartPoint, _ControlPoint, endPoint, 1).normalized;
            // The end tangent, scaled to 0.4 of the segment length, becomes the next control
            // point; after a straight segment of 0.1 the control point lies 0.04 further along the
            // same line.
            _ControlPoint = endPoint + direction * dist * 0.4f;
            _StartPoint = endPoint;
        }

        private void Stamp(Vector3 worldPosition, float lineWidth = 50)
        {
            // The world point is taken into this object's local space and mapped to pixels with
            // the origin at the centre, so local (0, 0) lands at (640, 360) with the default size.
            var localPos = transform.InverseTransformPoint(worldPosition);
            float x = _PaintCanvasSize.x / 2f + localPos.x * _PaintCanvasSize.x;
            float y = _PaintCanvasSize.y / 2f + localPos.y * _PaintCanvasSize.y;

            RenderTexture.active = _RenderTexture;
            // Draws the brush as a lineWidth-pixel square centred on the point, tinted through the
            // pen material copy.
            Graphics.DrawTexture(new Rect(x - lineWidth / 2, y - lineWidth / 2, lineWidth, lineWidth), _BrushTexture, _PenMaterialInstance);
            RenderTexture.active = null;
        }

        /// <summary>
        /// Redraws the recording up to the store's current stroke, a batch per frame when instant,
        /// else a step per frame with a pause after each stroke.
        /// </summary>
        private IEnumerator ReplaySteps(bool instant)
        {
            // Started and ended are dispatched around the loop, the end only after the last step
            // has been drawn.
            FPDispatcher.Instance.Dispatch(new FPStartedReplay());
            bool outside = false;
            // With nothing to play lastIdx is -1 and the loop is skipped, though both replay
            // events are still sent.
            int lastIdx = _Store.CanPlay ? _Store.CurrentStepLastIdx() : -1;

            for (int i = 0; i <= lastIdx; i++)
            {
                var step = _Store.PaintRecorder.Steps[i];
                if (step.Event == PaintEvent.PointerDown)
                {
                    // Each stroke restarts the curve at its recorded down point with its recorded
                    // colour.
                    _StartPoint = _ControlPoint = step.StartPoint;
                    _PenMaterialInstance.color = step.Color;
                    Stamp(_StartPoint);
                }
                else if (step.Event == PaintEvent.Drag)
                {
                    // The first inside drag after an Outside step only moves the start point, so
                    // the stretch off the sheet is not drawn.
                    if (step.Outside)
                    {
                        outside = true;
                    }
                    else if (outside)
                    {
                        outside = false;
                        _StartPoint = _ControlPoint = step.StartPoint;
                    }
                    else
                    {
                        // Uses the same DrawSegment as live drawing, so _ControlPoint evolves as
                        // it did live.
                        DrawSegment(step.StartPoint);
                    }
                }

                // Step by step means one step per frame plus a half-second pause after each
                // pointer up.
                if (!instant)
                    yield return step.Event == PaintEvent.PointerUp ? new WaitForSeconds(0.5f) : null;
                else if ((i + 1) % MaxStrokeReplayPerFrame == 0)
                    yield return null;
            }

            FPDispatcher.Instance.Dispatch(new FPEndedReplay());
        }

        /// <summary>
        /// Reads the sheet back, scales it to 640x360 and hands the JPG to the store.
        /// </summary>
        private void SavePaint()
        {
            var sheet = new Texture2D(_RenderTexture.width, _RenderTexture.height, TextureFormat.ARGB32, false);
            // ReadPixels copies from the active render texture, so the sheet is made active around
            // the read.
            RenderTexture.active = _RenderTexture;
            sheet.ReadPixels(new Rect(0, 0, _RenderTexture.width, _RenderTexture.height), 0, 0);
            sheet.Apply();
            RenderTexture.active = null;

            var scaled = new Texture2D(640, 360);
            scaled.SetPixels(Scale(sheet.GetPixels(), sheet.width, sheet.height, 640, 360));
            scaled.Apply();
            _Store.SaveDrawing(scaled.EncodeToJPG(90));
        }

        private static Color[] Scale(Color[] src, int w, int h, int newW, int newH)
        {
            var dst = new Color[newW * newH];
            for (int y = 0; y < newH; y++)
                for (int x = 0; x < newW; x++)
                    dst[y * newW + x] = src[(y * h / newH) * w + x * w / newW];
            return dst;
        }
    }
}
