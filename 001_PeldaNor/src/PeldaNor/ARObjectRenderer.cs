using UnityEngine;
using Vuforia;
using System.Collections;
using Flux;
using AssetBundles;

namespace PeldaNor
{
    /// <summary>
    /// This class goes in the root GameObject of AR models
    /// </summary>
    public class ARObjectRenderer : FluxBaseMonoBehaviourRenderer, ITrackableEventHandler
    {
		/// <summary>
		/// Parent of the captured model while scanning. Kept inactive until a capture has been
		/// applied, and hidden again on loss and on every state change.
		/// </summary>
		public GameObject Root;

        public RegionCaptureElvirel RegionCapture;
        public string PrefabName;

        /// <summary>
        /// Uniform scale given to the model when it is moved under the store's ModelViewPlacement.
        /// </summary>
        public float MVScale;
        /// <summary>
        /// Uniform scale given to the model when it is returned under Root for Model Focus.
        /// </summary>
        public float MFScale;

        bool _PrefabLoaded;

        GameObject PrefabModel;

        bool _ObjectIsBeingTracked;

        private Texture2D _MeshCapturedTexture;
        private Coroutine _GragTexCoroutine;
        private DrawingModelInfo _ModelInfo;
        private ARStore _Store;

        public override StoreType StoreType
        {
            get
            {
                return StoreType.AR_STORE;
            }
        }

        public TrackableBehaviour ImageTarget { get; private set; }

        #region STABILITY PARAMETERS FOR TEXTURE GRABBING
        [Header("Texture grabbing stability parameters")]
        /// <summary>
        /// delta position threshold for image capture
        /// </summary>
        public float m_stableDeltaMagnitude = 0.0001f;
        #endregion
		private void Start()
        {
            ImageTarget = GetComponent<TrackableBehaviour>();
            ImageTarget.RegisterTrackableEventHandler(this);
            // Hidden until grabCameraTexture has textured the model, so nothing uncoloured shows
            // on first detection.
            Root.SetActive(false);
            _Store = ARStore.Instance;
        }

        public override void Refresh(IFluxEvent transition)
        {
            // React to changes in AR State
            if(transition is ARStateChange)
            {
                // Every renderer receives the state change, but only the one that owns the store's
                // current model moves it.
                if (_Store.CurModelInfo == _ModelInfo)
                {
                    // Set to Model View
                    if (_Store.State == ARState.ModelView)
                    {
                        // Move texturedModelObject into the Model View placement
                        _ModelInfo.Reset();
                        // worldPositionStays is false, so the model takes its placement from the
                        // new parent rather than keeping its AR pose.
                        _ModelInfo.transform.SetParent(FluxBaseMonoBehaviourStore<ARStore>.Instance.ModelViewPlacement, false);
                        _ModelInfo.LocalReposition(Vector3.zero, _ModelInfo.transform.localRotation);
                        _ModelInfo.transform.localScale = new Vector3(MVScale, MVScale, MVScale);
                        // Set animations to play
                        _ModelInfo.CanAnimate = true;
                        // Hide Root
                        Root.SetActive(false);
                    }
                    else
                    {
                        // Model Focus, return model to Root
                        _ModelInfo.transform.SetParent(Root.transform, false);
                        _ModelInfo.Reset();
                        _ModelInfo.transform.localScale = new Vector3(MFScale, MFScale, MFScale);
                        // Stop animations
                        _ModelInfo.CanAnimate = false;
                        // Hide Root
                        Root.SetActive(false);
                    }
                }
            }
            
        }

        #region PROTECTED METHODS
        /// <summary>
        /// Runs for every status change, including a change to a status not listed below, which is
        /// treated as lost.
        /// </summary>
        public void OnTrackableStateChanged(TrackableBehaviour.Status previousStatus,
                                            TrackableBehaviour.Status newStatus)
        {
            // If in Model View, ignore tracking changes
            if (FluxBaseMonoBehaviourStore<ARStore>.Instance.State == ARState.ModelView)
                return;

            if (newStatus == TrackableBehaviour.Status.DETECTED ||
                newStatus == TrackableBehaviour.Status.TRACKED ||
                newStatus == TrackableBehaviour.Status.EXTENDED_TRACKED)
            {
                StartCoroutine(TrackableDetected());
            }
            else
            {
                StartCoroutine(TrackableLost());
            }
        }
        #endregion
        #region IEnumerators
        IEnumerator TrackableDetected()
        {
            // Give the AR renderer one frame to start up
            yield return new WaitForEndOfFrame();

            RegionCapture.SetTrackingImageTarget(ImageTarget);

            // Only one grab loop may run per target. A repeat detection while one is running just
            // refreshes the image target.
            if (_GragTexCoroutine == null)
            {
                // Set before the loop starts because the loop polls this flag to learn that
                // tracking was lost.
                _ObjectIsBeingTracked = true;

                _GragTexCoroutine = StartCoroutine(grabCameraTexture());
            }
        }

        IEnumerator TrackableLost()
        {
            // Give the AR renderer one frame to notice the trackable is gone
            yield return new WaitForEndOfFrame();

            RegionCapture.SetTrackingImageTarget (null) ;

            if(_GragTexCoroutine != null)
            {
                // Stopping the coroutine skips its own cleanup, so the handle is cleared here and
                // the next detection can start a new grab.
                StopCoroutine(_GragTexCoroutine);
                _GragTexCoroutine = null;
            }

            Root.SetActive(false);

            _ObjectIsBeingTracked = false;

            // Null until the first successful capture. A loss before that raises no store action.
            if (_ModelInfo != null)
            {
                // The store switches to Model View in response, which moves this model out of
                // Root.
                FluxDispatcher.Instance.Dispatch(new FluxAction(FluxActionType.AR_TRACKABLE_LOST, _ModelInfo));
            }
        }

        /// <summary>
        /// Waits until the target is fully on screen, shows the model with a first capture, then
        /// replaces that capture once the camera has held still.
        /// </summary>
        IEnumerator grabCameraTexture()
        {
            Camera regionCaptureCamera = RegionCapture.GetComponentInChildren<Camera>();
            regionCaptureCamera.enabled = true;

            // Counted down but never read.
            float timeBeforeMessage = 1.5f;

            while (!RegionCapture.TrackedTargetIsInsideScreen)
            {
                yield return new WaitForSeconds(0.1f);

                timeBeforeMessage -= 0.1f;

                if (_ObjectIsBeingTracked == false)
                {
                    _GragTexCoroutine = null;
                    yield break;
                }
            } // capture frame.

            //  first time only..
            if (_ModelInfo == null)
            {
                // LoadPrefab exits at once when already loaded, so repeated instantiation only
                // happens once per renderer here.
                yield return StartCoroutine(LoadPrefab());

                _ModelInfo = Instantiate(PrefabModel).GetComponent<DrawingModelInfo>();
                _ModelInfo.Reset();
            }
            else
            {
                _ModelInfo.Reset();
            }

            // The store resets any previously current model and enters Model Focus before this
            // texture is applied.
            FluxDispatcher.Instance.Dispatch(new FluxAction(FluxActionType.AR_TRACKABLE_DETECTED, _ModelInfo));

            CopyCameraToLocalTexture(regionCaptureCamera.targetTexture);

            // apply this texture to the model
            _ModelInfo.Init(Root, _MeshCapturedTexture);
            // Root is shown only after the model has been initialised with a texture.
            Root.SetActive(true);


            // wait some time to catch the clear screen texture..
            yield return new WaitForSeconds(0.5f);

            // grab a stable texture over time
            float filteredDeltaPosition = 99f;          // initial high value
            // Weight 0.75 keeps 25% of the old value per sample. From 99 with a still camera it
            // falls to about 24.75, then about 6.19.
            float alphaWeight = 0.75f;                  // the smaller the value, slower the filter responds
            Vector3 cameraDeltaPosition = Vector3.zero; // spatial movement of the camera
            Vector3 cameraLastPosition = RegionCapture.m_vuforiaARCamera.transform.position;

            while (true)
            {
                // wait before every sample..
                yield return new WaitForSeconds(0.1f);

                // Object is no longer being tracked. Kill this segment and reset abilities.
                if(_ObjectIsBeingTracked == false)
                {
                    regionCaptureCamera.enabled = false;
                    _GragTexCoroutine = null;
                    yield break;
                }

                // update camera's spatial position change
                cameraDeltaPosition = RegionCapture.m_vuforiaARCamera.transform.position - cameraLastPosition;
                cameraLastPosition = RegionCapture.m_vuforiaARCamera.transform.position;

                // low pass filter it to get the average movement
                filteredDeltaPosition = simpleExponentialSmoothing(
                    cameraDeltaPosition.sqrMagnitude,
                    filteredDeltaPosition,
                    alphaWeight);

                //  if stable enough, stop the loop
                if (cameraDeltaPosition.sqrMagnitude < m_stableDeltaMagnitude && RegionCapture.TrackedTargetIsInsideScreen)
                {
                    break;
                }
            } // stable frame grab loop

            // shut-off the capturing camera
            regionCaptureCamera.enabled = false;
            // make a copy of the render texture for the drawing..
            CopyCameraToLocalTexture(regionCaptureCamera.targetTexture);

            // replace the captured texture with the stable one
            _ModelInfo.SetTexture(_MeshCapturedTexture);

            // Cleared on normal completion so a later detection can grab again.
            _GragTexCoroutine = null;
        }
    #endregion
        #region public methods
        // takes the camera (render) texture, and makes a local texture copy
        private void CopyCameraToLocalTexture(RenderTexture cameraRenderTexture)
        {
            // The old texture is destroyed only on a size change; otherwise it is reused and
            // overwritten below.
            if (_MeshCapturedTexture != null)
            {
                // make sure the texture is of the right resolution
                if (_MeshCapturedTexture.width != cameraRenderTexture.width ||
                    _MeshCapturedTexture.height != cameraRenderTexture.height)
                {
                    // destroy the old texture
                    GameObject.Destroy(_MeshCapturedTexture);
                    _MeshCapturedTexture = null;
                }
            }
            // construct texture with the new size
            if (_MeshCapturedTexture == null)
                _MeshCapturedTexture = new Texture2D(cameraRenderTexture.width, cameraRenderTexture.height);
            // copy texture from GPU to CPU
            RenderTexture backupRenderTexture = RenderTexture.active; // somewhat nasty management of the active render target, but we\'ve got no other choice generally..
            RenderTexture.active = cameraRenderTexture;
            _MeshCapturedTexture.ReadPixels(new Rect(0, 0, cameraRenderTexture.width, cameraRenderTexture.height), 0, 0);
            // Uploads the read pixels so the material sees them.
            _MeshCapturedTexture.Apply();
            RenderTexture.active = backupRenderTexture;
        }

        private float simpleExponentialSmoothing(float currentSample, float previousSmoothingValue, float alphaWeight)
        {
            // Standard exponential smoothing: s' = s + a(x - s). Example: s=1, x=0, a=0.75 gives
            // 0.25.
            float deltaValue = previousSmoothingValue + alphaWeight * (currentSample - previousSmoothingValue);

            return deltaValue;
        }

        public IEnumerator LoadPrefab()
        {
            // Don't reload prefab if its already loaded
            if (_PrefabLoaded)
                yield break;

            // Loads from the "creator_models" bundle and polls the operation once per frame until
            // it completes.
            var req = AssetBundleManager.LoadAssetAsync("creator_models", PrefabName, typeof(GameObject));

            while (req.MoveNext())
            {
                yield return null;
            }

            PrefabModel = req.GetAsset<GameObject>();
            _PrefabLoaded = true;
        }

        public void UnloadPrefab()
        {
            PrefabModel = null;
            // Unloads by the prefab name, which must therefore also be the bundle name.
            AssetBundleManager.UnloadAssetBundle(PrefabName);
            _PrefabLoaded = false;
        }
        #endregion
    }
}
