/*
 * Holds the AR screen's shared state as a Flux store. It starts in Scanning and reads the marker
 * PDF and animal type from the navigation payload. For each dispatched tracking action it updates
 * State and CurModelInfo, then emits an ARStateChange. ARObjectRenderer dispatches the detected
 * and lost actions with its DrawingModelInfo. On refresh, it moves only the model equal to
 * CurModelInfo.
 */
using UnityEngine;
using Flux;
using System.Collections;
using AssetBundles;

namespace PeldaNor {
    public enum ARState { Scanning, ModelFocus, ModelView }
    
    public class ARStore : FluxBaseMonoBehaviourStore<ARStore>
    {
        /// <summary>
        /// ARObjectRenderer reparents the current model under this transform when State becomes
        /// ModelView.
        /// </summary>
        public Transform ModelViewPlacement;

        public override StoreType StoreType
        {
            get
            {
                return StoreType.AR_STORE;
            }
        }

        public ARState State { get; private set; }

        public TextAsset MarkerPDF { get; private set; }

        public Creator.AnimalType AnimalType { get; private set; }

        public DrawingModelInfo CurModelInfo { get; private set; }

        protected override void Initialize()
        {
            Debug.Log("Store initialized");
            base.Initialize();

            State = ARState.Scanning;

            // The cast yields null when the payload is missing or of another type, which leaves
            // MarkerPDF and AnimalType unset.
            var payload = Flux.AppNavigationStore.Instance.LoadPayload as ARPaylod;
            if(payload != null)
            {
                MarkerPDF = payload.PDFMarker;
                AnimalType = payload.Type;
            }


        }
        public override void OnDispatch(FluxAction action)
        {
            switch (action.ActionType)
            {
                case FluxActionType.AR_TRACKABLE_DETECTED:
                    if (action.Payload is DrawingModelInfo)
                    {
                        // The previously focused model is reset before CurModelInfo is replaced by
                        // the new payload.
                        if (CurModelInfo != null)
                        {
                            CurModelInfo.Reset();
                        }
                        CurModelInfo = action.Payload as DrawingModelInfo;

                        State = ARState.ModelFocus;

                        EmitRefresh(new ARStateChange());
                    }
                    break;
                // Losing the marker moves to ModelView, not Scanning, and CurModelInfo is kept.
                // ARObjectRenderer ignores tracking changes while in ModelView.
                case FluxActionType.AR_TRACKABLE_LOST:
                    State = ARState.ModelView;

                    EmitRefresh(new ARStateChange());
                    break;
                // Apart from Initialize, this is the only place State returns to Scanning.
                case FluxActionType.AR_CLOSE_MODELVIEW:
                    State = ARState.Scanning;

                    EmitRefresh(new ARStateChange());
                    break;
                default: break;
            }
        }

        /// <summary>
        /// Points AssetBundleManager at the bundles under StreamingAssets and waits for the
        /// manifest request, logging an error if none is returned.
        /// </summary>
        IEnumerator SetupAssetBundles()
        {
            string sourceAssetBundleURL = Application.streamingAssetsPath + "/asset_bundles/";
            AssetBundleManager.SetSourceAssetBundleURL(sourceAssetBundleURL);

            AssetBundleLoadManifestOperation request = AssetBundleManager.Initialize();
            if (request != null)
                yield return StartCoroutine(request);
            else
                this.LogError("ERROR!");
        }
    }


    public class ARStateChange : IFluxEvent { }
}
