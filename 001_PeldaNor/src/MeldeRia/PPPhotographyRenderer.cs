using System.Collections;
using System.Collections.Generic;
using FluxUnity;
using DG.Tweening;
using UnityEngine;

namespace MeldeRia
{
    public class PPPhotographyRenderer : FluxBaseRenderer
    {
        #region Fields

        [SerializeField]
        private MeshRenderer _CameraScreen;
        [SerializeField]
        private PPPaintingRenderer _PaintingRenderer;
        [SerializeField]
        private AudioSource _BrushPaintAudio;
        [SerializeField]
        private GameObject _DrawingContainer;
        [SerializeField]
        private UnityEngine.UI.Text _SavedMessage;

        private WebCamTexture _CameraFeedTexture;
        private Texture2D _CapturedTexture;
        private WebCamDevice[] _Devices;
        private int _CurrentDevice;
        private Material _CurCameraScreenMaterial;
        private bool _CameraIsRecording;

        private bool _CameraIsFlipped;
        private bool _FrontCamera;
        private Vector3 _OriginalScale;
        private bool _Unregistered;

        private PPStore _Store;

        #endregion

        #region Monobehaviour Lifecycle

        /// <summary>
        /// Start of Monobehaviour lifecycle. Sets up the manual material and sets the camera controller
        /// with the stored refernece.
        /// </summary>
        private void Start()
        {
            _Store = FluxBaseMonoBehaviourStore<PPStore>.Instance;
            _Store.RegisterObserver(this);

            _CurCameraScreenMaterial = _CameraScreen.material;
            _Devices = WebCamTexture.devices;

            _CurrentDevice = 0;
            _CameraFeedTexture = new WebCamTexture(_Devices[_CurrentDevice].name);
            _CurCameraScreenMaterial.mainTexture = _CameraFeedTexture;

            _OriginalScale = _CameraScreen.transform.localScale;
            _CameraScreen.gameObject.SetActive(false);
        }

        /// <summary>
        /// Dispose method when Monobehaviour is destroyed
        /// </summary>
        private void OnDestroy()
        {
            if (_CameraIsRecording)
            {
                _CameraFeedTexture.Stop(); 
            }

            if (!_Unregistered)
            {
                //This safety check is for when changing scenes and the exit button dispatches
                //Before the Monobehaviour has been destroyed
                if (FluxBaseMonoBehaviourStore<PPStore>.InstanceExists)
                {
                    FluxBaseMonoBehaviourStore<PPStore>.Instance.UnregisterObserver(this);
                }

                _Unregistered = true;
            }
        }

        /// <summary>
        /// Update method call Monobehaviour's lifecycle. Updates the camera screen orientation
        /// due to the mesh renderers changing on p=me camera feed swap.
        /// </summary>
        private void Update()
        {
            if (!_CameraIsRecording || !_CameraFeedTexture.isPlaying)
            {
                return;
            }
            CorrectCamera();
        }

        #endregion

        #region Initialization

        /// <summary>
        /// Refresh method overriden from Flux. Receives Flux updates from the store.
        /// </summary>
        /// <param name="transition">IFluxEvent state data</param>
        public override void Refresh(IFluxEvent transition)
        {
            //Initialization state after screen transiiton
            if (transition is PPCameraAnimFinished)
            {
                _CameraScreen.gameObject.SetActive(true);

                if (_Store.PayloadTexture != null)
                {
                    float x = _OriginalScale.x;
                    if (!_Store.CameraHFlip)
                    {
                        x = -x;
                    }

                    float y = _OriginalScale.y;
                    if (!_Store.CameraVFlip)
                    {
                        y = -y;
                    }
                    _CameraScreen.transform.localScale = new Vector3(x, y, _OriginalScale.z);
                    _CurCameraScreenMaterial.mainTexture = _Store.PayloadTexture;
                    _PaintingRenderer.Initialize(_BrushPaintAudio, _Store.PayloadTexture);
                }
                else
                {
#if UNITY_ANDROID
                    if (!UnityEngine.Android.Permission.HasUserAuthorizedPermission("android.permission.CAMERA"))
                    {
                        UnityEngine.Android.Permission.RequestUserPermission("android.permission.CAMERA");
                        StartCoroutine(PlayCameraWhenAuthorized());
                    }
                    else
                    {
                        _CameraFeedTexture.Play();
                    }
#else
                    _CameraFeedTexture.Play();
#endif // UNITY_ANDROID
                }

                _DrawingContainer.SetActive(true);
            }
            else if (transition is PPUIStateChanged)
            {
                if (_Store.CurrentUIState == PPUIState.CameraFeed)
                {
                    _DrawingContainer.SetActive(false);
                    _CameraIsRecording = true;
                }
            }
            else if (transition is PPSavePaint)
            {
                _PaintingRenderer.SavePaint();
                StartCoroutine(FadeTextColor());
            }
            else if (transition is PPReplayDrawing)
            {
                var replayEvent = transition as PPReplayDrawing;
                _PaintingRenderer.ReplayDrawing(replayEvent.Instant, replayEvent.Clear);
            }

            //Initialization after camera snapshot
            else if (transition is PPPhotographyTaken)
            {
                if (_CameraIsRecording)
                {
                    _CapturedTexture = new Texture2D(_CameraFeedTexture.width, _CameraFeedTexture.height, TextureFormat.RGB24, false);
                    _CapturedTexture.SetPixels(_CameraFeedTexture.GetPixels(0, 0, _CameraFeedTexture.width, _CameraFeedTexture.height));
                    _CapturedTexture.Apply();
                    _CurCameraScreenMaterial.SetTexture("_MainTex", _CapturedTexture);

                    _CameraFeedTexture.Stop();
                    _CameraIsRecording = false;
                    _DrawingContainer.SetActive(true);
                    ResetCameraScreen();


                    _PaintingRenderer.Initialize(_BrushPaintAudio, _CapturedTexture);
                }
            }
            else if (transition is PPResetDrawing)
            {
                _DrawingContainer.SetActive(false);
                _CameraIsRecording = true;
                _CameraFeedTexture.Play();
                _DrawingContainer.SetActive(true);
                _PaintingRenderer.Reset();
                _CurCameraScreenMaterial.mainTexture = _CameraFeedTexture;
            }

            //Initialization for swapping camera
            else if (transition is PPSwapCamera)
            {
                if (_Devices.Length > 1)
                {
                    _CameraFeedTexture.Stop();
                    _CurrentDevice = _CurrentDevice == 0 ? 1 : 0;
                    _CameraFeedTexture.deviceName = _Devices[_CurrentDevice].name;
                    _CameraFeedTexture.Play();
                }
            }
        }

        #endregion

        #region Helper Methods

        /// <summary>
        /// Fades the saved message in and out after saving.
        /// </summary>
        /// <returns>Coroutine</returns>
        private IEnumerator FadeTextColor()
        {
            _SavedMessage.DOFade(1.0f, 0.2f);
            yield return new WaitForSeconds(1.5f);
            _SavedMessage.DOFade(0.0f, 1.5f);
        }

#if UNITY_ANDROID
        /// <summary>
        /// Waits until camera permission is granted, then starts the camera feed.
        /// </summary>
        /// <returns>Coroutine</returns>
        private IEnumerator PlayCameraWhenAuthorized()
        {
            while (!UnityEngine.Android.Permission.HasUserAuthorizedPermission("android.permission.CAMERA"))
            {
                yield return null;
            }
            _CameraFeedTexture.Play();
        }
#endif // UNITY_ANDROID

        /// <summary>
        /// Reset callback. Currently empty.
        /// </summary>
        private void ResetCameraScreen()
        {
        }

        /// <summary>
        /// Corrects the camera feed orientation since when swapping the camera feed, we have to change the mesh
        /// renderer being used for the material so we can maintain the PP_INV_CAM shader.
        /// </summary>
        private void CorrectCamera()
        {
            _FrontCamera = _Devices[_CurrentDevice].isFrontFacing;
            FluxDispatcher<PPDispatcher>.Instance.Dispatch(new PPSaveCameraSettings
            {
                VerticalFlip = false,
                HorizontalFlip = _FrontCamera
            });

            _CameraScreen.transform.localScale =
                _FrontCamera
                ? new Vector3(_OriginalScale.x, -_OriginalScale.y, _OriginalScale.z)
                : new Vector3(-_OriginalScale.x, -_OriginalScale.y, _OriginalScale.z);
        }

        #endregion
    }
}
