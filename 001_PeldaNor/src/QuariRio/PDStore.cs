/*
 * Central store for one round of physics drawings. It exposes scene references, reads the host app
 * context at startup and relays a fixed set of actions to renderers as events. One frame after
 * starting, it dispatches PDBackgroundAnimFinished through PDDispatcher; that action returns
 * through OnDispatch and is emitted. Shape classification, contour and polygon requests are
 * forwarded to the shape evaluator.
 */
using System.Collections;
using OpenCvSharp;
using FluxUnity;
using MKExternal;
using UnityEngine;
using MKInterfaceTester = PeldaNor.MKInterfaceTester;

namespace QuariRio
{
    /// <summary>
    /// A store to handle a single round of physics drawings.
    /// </summary>
    [DefaultExecutionOrder(-1000)]
    public class PDStore : FluxBaseMonoBehaviourStore<PDStore>
    {
        [SerializeField] private PDShapeEvaluator _ShapeEvaluator;
        [SerializeField] private PDDrawingManager _DrawingManager;
        [SerializeField] private PDPrintCamera _PrintCamera;
        [SerializeField] private GameObject _ExplosionPrefab;
        [SerializeField] private Shader _UnlitShader;

        public override int FluxStoreID { get { return 0; } }
        public override IFluxDispatcher Dispatcher { get { return PDDispatcher.Instance; } }
        public MKAppContextData AppContextData { get; private set; }
        public string ChildID { get; private set; }
        public PDDrawingManager DrawingManager { get { return _DrawingManager; } }
        public PDPrintCamera PrintCamera { get { return _PrintCamera; } }
        public GameObject ExplosionPrefab { get { return _ExplosionPrefab; } }
        public Shader UnlitShader { get { return _UnlitShader; } }
        /// <summary>
        /// Counts only the direct children of the shapes holder.
        /// </summary>
        public int CurrentActiveShapes { get { return _DrawingManager.ShapesHolder.childCount; } }
        public string AnalyticsCategory { get { return "Physics Drawings"; } }


        protected override void Initialize()
        {
            Debug.LogError("Initializing MK Physics Drawings");

            // When there is no host bridge, the debug tester is initialized first and given its
            // own save folder.
            if (MKExternalInterface.Instance.GetAppContext == null)
            {
                Debug.LogError("Interface is null. Setting up debug bridge!");
                MKInterfaceTester.Instance.Initialize();
                MKInterfaceTester.Instance.SaveFolder = "PhysicsDrawings";
            }

            AppContextData = MKExternalInterface.Instance.GetAppContext();
            // Unlike EmojiStore, this keeps the number as text even when it is zero or negative.
            ChildID = AppContextData.ChildID.ToString();
        }

        private IEnumerator Start()
        {
            // Waits one frame, so objects that register in their own Start, which runs after this
            // one because of the -1000 order, are registered before the event is emitted.
            yield return null;
            PDDispatcher.Instance.Dispatch(new PDBackgroundAnimFinished());
        }

        public override void OnDispatch(IFluxAction action)
        {
            // Each listed action class also implements IFluxEvent, so the action object itself is
            // emitted as the event. The checks are independent ifs, and actions not listed are
            // dropped.
            if (action is PDBackgroundAnimFinished)
                EmitChanges(action as PDBackgroundAnimFinished);

            if (action is PDPlayAudioShot)
                EmitChanges(action as PDPlayAudioShot);

            if (action is PDStopAudioShot)
                EmitChanges(action as PDStopAudioShot);

            if (action is PDReset)
                EmitChanges(action as PDReset);

            if (action is PDShapeCreated)
                EmitChanges(action as PDShapeCreated);
        }

        /// <summary>
        /// The Mat is passed by ref, so the evaluator can replace the caller's Mat.
        /// </summary>
        public PDShape Classify(ref Mat shape, bool debug = false)
        {
            return _ShapeEvaluator.Classify(ref shape, debug);
        }

        public void AddCustomShape(PDCustomShapeDefinition shape)
        {
            _ShapeEvaluator.AddCustomShape(shape);
        }

        public void RetrieveApproxPoly(ref Point[] contour, out Point[] approxPoly)
        {
            _ShapeEvaluator.RetrieveApproxPoly(ref contour, out approxPoly);
        }

        public void RetrieveContour(ref Mat mat, out Point[] contour, bool debug = false)
        {
            // A static call on the evaluator class that does not use the serialized instance.
            PDShapeEvaluator.RetrieveContour(ref mat, out contour, debug);
        }
    }
}
