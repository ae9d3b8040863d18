/*
 * Acts as the single Flux store for the animated-drawings scene. OnDispatch receives each action,
 * applies the few side effects the store owns (resetting the sheet, logging a completed drawing to
 * analytics, lowering and restoring background music) and re-emits the recognised action as an
 * event to registered observers. Initialize reads the host app context, falling back to a tester
 * bridge when the external interface has no context provider. Shape classification, polygon
 * approximation and contour extraction are passed straight through to the shape evaluator, so
 * other components reach them through the store.
 */
using System.Collections;
using FluxUnity;
using MKExternal;
using OpenCvSharp;
using UnityEngine;
using MKInterfaceTester = PeldaNor.MKInterfaceTester;

namespace DorraFen {
    /// <summary>
    /// The strongly negative execution order makes this store run its Unity callbacks ahead of
    /// components with a higher order, such as the renderers that look up ADStore.Instance.
    /// </summary>
    [DefaultExecutionOrder(-1000)]
    public class ADStore : FluxBaseMonoBehaviourStore<ADStore> {
        #region Fields
        [SerializeField] private ADShapeEvaluator _ShapeEvaluator;
        [SerializeField] private ADDrawingManager _DrawingManager;
        [SerializeField] private ADSheetHolder _SheetHolder;
        [SerializeField] private ADPrintCamera _PrintCamera;
        [SerializeField] private GameObject _ExplosionPrefab;
        [SerializeField] private Shader _UnlitShader;
        [SerializeField] private Shader _PreMultiplyShader;
        [SerializeField] private AudioSource _BackgroundMusic;
        [SerializeField] private bool _UseStepEvaluation = false;

        /// <summary>
        /// Captured in Start, then restored whenever a drawing loads after completion has lowered
        /// the music.
        /// </summary>
        private float _OriginalVolume;
        #endregion // Fields

        #region Properties
        public override int FluxStoreID => 0;
        public override IFluxDispatcher Dispatcher => FluxDispatcher<ADDispatcher>.Instance;
        public MKAppContextData AppContextData { get; private set; }
        public string ChildID { get; private set; }
        public ADDrawingManager DrawingManager => _DrawingManager;
        public ADSheetHolder SheetHolder => _SheetHolder;
        public ADPrintCamera PrintCamera => _PrintCamera;
        public GameObject ExplosionPrefab => _ExplosionPrefab;
        public Shader UnlitShader => _UnlitShader;
        public Shader PreMultiplyShader => _PreMultiplyShader;
        public string AnalyticsCategory => "Animated Drawings";
        public bool UseStepEvaluation => _UseStepEvaluation;
        #endregion // Properties

        protected override void Initialize() {
            Debug.LogError("Initializing CALNELIA Animated Drawings");
            // Initialize interface for quick debugging
            if (MKExternalInterface.Instance.GetAppContext == null) {
                Debug.LogError("Interface is null. Setting up debug bridge!");
                MKInterfaceTester.Instance.Initialize();
                MKInterfaceTester.Instance.SaveFolder = 
                    "AnimatedDrawings";
            }

            AppContextData = MKExternalInterface.Instance.GetAppContext();
            ChildID = AppContextData.ChildID.ToString();
        }

        /// <summary>
        /// Unity runs this Start as a coroutine. It records the music's starting volume, waits two
        /// seconds and then emits ADBackgroundAnimFinished.
        /// </summary>
        IEnumerator Start() {
            _OriginalVolume = _BackgroundMusic.volume;
            yield return new WaitForSeconds(2f);
            EmitChanges(new ADBackgroundAnimFinished());
        }

        #region Native Callbacks Here
        public override void OnDispatch(IFluxAction action) {
            // An action type that matches no branch falls through and emits nothing.
            if (action is ADPlayAudioShot) {
                EmitChanges((ADPlayAudioShot) action);
            } else if (action is ADStopAudioShot) { 
                EmitChanges((ADStopAudioShot) action);
            } else if (action is ADReset) {
                // The sheet holder is reset before the event is emitted, so the reset has already
                // happened when observers receive ADReset.
                _SheetHolder.Reset();
                EmitChanges((ADReset) action);
            } else if (action is ADChangeDrawing) {
                EmitChanges((ADChangeDrawing) action);
            } else if (action is ADDrawingComplete) {
                MKExternalInterface.Instance.TrackAnalyticsEvent(
                    AnalyticsCategory,
                    "Drawing Completed",
                    ((ADDrawingComplete) action).DrawingName,
                    null
                );
                // Music is ducked to 0.025 after a drawing completes. ADDrawingLoaded later sets
                // it back to _OriginalVolume.
                _BackgroundMusic.volume = 0.025f;
                EmitChanges((ADDrawingComplete) action);
            } else if (action is ADDrawingLoaded) {
                _BackgroundMusic.volume = _OriginalVolume;
                EmitChanges((ADDrawingLoaded) action);
            }
        }
        #endregion // Native Callbacks Here

        // Classify and process shapes
        public ADShape Classify(ref Mat shape, bool debug = false) {
            return _ShapeEvaluator.Classify(ref shape, debug);
        }

        public void AddCustomShape(ADCustomShapeDefinition shape) {
            _ShapeEvaluator.AddCustomShape(shape);
        }

        public void RetrieveApproxPoly(ref Point[] contour, out Point[] approxPoly) {
            _ShapeEvaluator.RetrieveApproxPoly(ref contour, out approxPoly);
        }

        public void RetrieveContour(ref Mat mat, out Point[] contour, bool debug = false) {
            // This calls a static evaluator method, so unlike the other pass-throughs it does not
            // go through the serialized evaluator instance.
            ADShapeEvaluator.RetrieveContour(ref mat, out contour, debug);
        }
    }
}
