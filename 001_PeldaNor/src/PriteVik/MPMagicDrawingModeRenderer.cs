/*
 * Opens a 3D view of the current drawing's model when the UI state becomes Model3D and closes it
 * after Template. Show waits for the camera and instantiates the model only when the store's model
 * info changed, otherwise reusing the instance. Either way it initializes the model renderer with
 * the store's 3D texture. If the model has an MPTalkingModel, talking mode is toggled on 2 s later
 * after a microphone permission request; otherwise the action buttons appear at once. Refresh
 * stops a pending Show, Hide or toggle when the state flips back, so a quick reopen or close does
 * not act on the wrong view. The buttons call the model renderer, and the back button also stops
 * talking and dispatches MPClose3DModel.
 */
using DG.Tweening;
using FluxUnity;
using MKExternal;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace PriteVik
{
    public class MPMagicDrawingModeRenderer : FluxBaseRenderer
    {
        #region Animator Hashes
        private static readonly int s_Talking = Animator.StringToHash("talking");
        private static readonly int s_Hidden = Animator.StringToHash("Hidden");
        private static readonly int s_PopupOn = Animator.StringToHash("Popup_ON");
        #endregion

        #region Inspector Variables

        [SerializeField]
        private GameObject _Container3D;

        [SerializeField]
        private GameObject _ModelSpawnPivot;

        [SerializeField]
        private Button _BackButton;

        [SerializeField]
        private Button _TalkButton;

        [SerializeField]
        private Button _RunButton;

        [SerializeField]
        private Button _JumpButton;

        [SerializeField]
        private Animator _CameraAnimator;

        [SerializeField]
        private Animator _ActionButtonsAnimator;

        [SerializeField]
        private Animator _ListeningPopupAnimator;

        [SerializeField]
        private Animator _Close3DAnimalViewButtonAnimator;

        [SerializeField]
        private AudioSource _BGAudioSource;

        #endregion

        #region Private Variables

        /// <summary>
        /// Model info whose prefab is instantiated; Show compares it by reference to decide whether
        /// to reuse _ModelContainer.
        /// </summary>
        private MPModelInfo3D _Current3DModelInfo;
        private GameObject _ModelContainer;
        private MPModel3DRenderer _ModelRenderer;
        private bool _IsModelBeingShown;
        /// <summary>
        /// Read in Initialize and restored by StopTalking after talking mutes the music.
        /// </summary>
        private float _BgMusicInitialVolume;
        /// <summary>
        /// Null when the model has no MPTalkingModel; Show only schedules ToggleAnimalTalkingMode
        /// when it is set.
        /// </summary>
        private MPTalkingModel _CurrentTalkingModel;
        private bool _Unregistered;
        /// <summary>
        /// Handles kept so Refresh can stop a pending Show or Hide when the UI state flips.
        /// </summary>
        private Coroutine _HideRoutine;
        private Coroutine _ShowRoutine;

        private MPStore _Store;
        #endregion Private Variables

        #region Mono Behaviours (Listening)

        private void Start()
        {
            _Store = MPStore.Instance;
            _Store.RegisterObserver(this);
            // Initialize adds button listeners, so it must run only once; here that is from Start.
            Initialize();
        }

        private void OnDestroy()
        {
            // _Unregistered is set even when no store exists, so any later OnDestroy skips
            // unregistering.
            if (!_Unregistered && MPStore.InstanceExists)
            {
                MPStore.Instance.UnregisterObserver(this);
            }

            _Unregistered = true;
        }

        #endregion

        #region Public Behaviours (Dispatching Events)

        #endregion

        #region Private Behaviours (Reacting to Events)

        private void Initialize()
        {
            _Container3D.gameObject.SetActive(false);
            // StopTalking runs on every press; MPClose3DModel is only dispatched while the UI is
            // in Model3D.
            _BackButton.onClick.AddListener(() =>
            {
                StopTalking();
                if (_Store.CurrentUIState == MPUIState.Model3D)
                {
                    MPDispatcher.Instance.Dispatch(new MPClose3DModel());
                }
            });
            _TalkButton.onClick.AddListener(Talk);
            _RunButton.onClick.AddListener(Run);
            _JumpButton.onClick.AddListener(Jump);
            _BgMusicInitialVolume = _BGAudioSource.volume;

            // Both button groups start hidden; Show or ActuallyStartTalking reveals them.
            _Close3DAnimalViewButtonAnimator.SetBool(s_Hidden, true);
            _ActionButtonsAnimator.SetBool(s_Hidden, true);
        }

        public override void Refresh(IFluxEvent refreshEvent)
        {
            if (refreshEvent is MPUIStateChanged)
            {
                if (_Store.CurrentUIState == MPUIState.Model3D)
                {
                    // A Hide still waiting from a close less than 4 s ago would hide the view
                    // opened again.
                    if (_HideRoutine != null)
                    {
                        StopCoroutine(_HideRoutine);
                    }
                    _Container3D.gameObject.SetActive(true);
                    _ShowRoutine = StartCoroutine(Show());
                    // Hide deactivates the container after 4 s, so this return keeps the Model3D
                    // and Template cases apart.
                    return;
                }

                if (_Store.CurrentUIState == MPUIState.Template)
                {
                    // A close before the model is up, or before its talking starts, stops both.
                    if (_ShowRoutine != null)
                    {
                        StopCoroutine(_ShowRoutine);
                    }
                    // CancelInvoke matches by method name, so this string must stay equal to
                    // ToggleAnimalTalkingMode's name and the Invoke in Show.
                    CancelInvoke("ToggleAnimalTalkingMode");
                    _HideRoutine = StartCoroutine(Hide());
                }
            }
        }

        /// <summary>
        /// After the 2 s camera wait, a changed model info unloads the old prefab, destroys the old
        /// instance, then loads and instantiates the new one.
        /// </summary>
        private IEnumerator Show()
        {
            _CameraAnimator.SetTrigger("3D_View");
            yield return new WaitForSeconds(2);
            var newModelInfo3D = _Store.CurrentDrawing.ModelInfo3D;

            if (_Current3DModelInfo != newModelInfo3D)
            {
                if (_Current3DModelInfo != null)
                {
                    _Current3DModelInfo.UnloadPrefab();
                }
                _Current3DModelInfo = newModelInfo3D;

                if (_ModelContainer != null)
                {
                    Destroy(_ModelContainer);
                }

                _Current3DModelInfo.LoadModelPrefab();
                if (_Current3DModelInfo.Prefab != null)
                {
                    _ModelContainer = Instantiate(_Current3DModelInfo.Prefab);
                    _ModelRenderer = _ModelContainer.GetComponent<MPModel3DRenderer>();
                    // Stays null unless UseCustomUVChannel is set, so Init gets a channel only on
                    // request.
                    int? customUVChannel = null;
                    if (_Current3DModelInfo.UseCustomUVChannel)
                    {
                        customUVChannel = _Current3DModelInfo.CustomUVChannel;
                    }
                    _ModelRenderer.Init(_ModelSpawnPivot, _Store.CurrentModel3DTexture, customUVChannel);
                    // Uniform scale from CreatorScale, for example 0.5 gives (0.5, 0.5, 0.5).
                    _ModelRenderer.transform.localScale = new Vector3(_ModelRenderer.CreatorScale,
                        _ModelRenderer.CreatorScale, _ModelRenderer.CreatorScale);
                }
            }
            else
            {
                // Same model as before: the existing instance is reused but re-initialized, so it
                // picks up the store's current 3D texture.
                _ModelRenderer = _ModelContainer.GetComponent<MPModel3DRenderer>();
                int? customUVChannel = null;
                if (_Current3DModelInfo.UseCustomUVChannel)
                {
                    customUVChannel = _Current3DModelInfo.CustomUVChannel;
                }
                _ModelRenderer.Init(_ModelSpawnPivot, _Store.CurrentModel3DTexture, customUVChannel);
            }

            if (_ModelRenderer != null)
            {
                _CurrentTalkingModel = _ModelRenderer.GetComponent<MPTalkingModel>();
            }

            if (_CurrentTalkingModel != null)
            {
                _ModelRenderer.CanPerformAutomaticAnimation = false;
                // Talking models disable automatic animation and keep the action buttons hidden;
                // talking toggles 2 s later, 4 s after the state change.
                Invoke("ToggleAnimalTalkingMode", 2f);
            }
            else
            {
                _ActionButtonsAnimator.SetBool(s_Hidden, false);
                _Close3DAnimalViewButtonAnimator.SetBool(s_Hidden, false);
            }
        }

        /// <summary>
        /// Flips talking on or off by IsTalking; its name must match the Invoke and CancelInvoke
        /// strings.
        /// </summary>
        public void ToggleAnimalTalkingMode()
        {
            if (_CurrentTalkingModel.IsTalking)
            {
                StopTalking();
            }
            else
            {
                StartTalking();
            }
        }

        private void StartTalking()
        {
            // If permission is denied the empty callback does nothing, so talking never starts and
            // the buttons stay hidden.
            MKExternalInterface.Instance.RequestPermission(RequestPermissionType.Microphone, () => { ActuallyStartTalking(); }, () => { });
        }

        private void StopTalking()
        {
            HideAnimalIsListeningHintPopup();
            _CameraAnimator.SetBool(s_Talking, false);

            _ActionButtonsAnimator.SetBool(s_Hidden, true);
            _Close3DAnimalViewButtonAnimator.SetBool(s_Hidden, true);

            // Returns the sleep timeout to the system setting, undoing NeverSleep from
            // ActuallyStartTalking.
            Screen.sleepTimeout = SleepTimeout.SystemSetting;

            _BGAudioSource.volume = _BgMusicInitialVolume;
            // Null-conditional because the back button can call this for a model without an
            // MPTalkingModel.
            _CurrentTalkingModel?.StopTalkingLoop();
            _CameraAnimator.SetTrigger("3D_View");
        }

        private void ActuallyStartTalking()
        {
            _CameraAnimator.SetBool(s_Talking, true);

            _ActionButtonsAnimator.SetBool(s_Hidden, false);
            _Close3DAnimalViewButtonAnimator.SetBool(s_Hidden, false);

            // Music is muted while talking and restored by StopTalking.
            _BGAudioSource.volume = 0;

            Screen.sleepTimeout = SleepTimeout.NeverSleep;

            var talkingModel = _ModelRenderer.GetComponent<MPTalkingModel>();
            // Callbacks are assigned rather than added, so each start replaces the previous set
            // instead of stacking handlers.
            talkingModel.OnAnimalStartedListening = OnAnimalStartedListening;
            talkingModel.OnAnimalStartedSpeaking = OnAnimalStartedSpeaking;
            talkingModel.OnUserStartedSpeaking = OnUserStartedSpeaking;
            talkingModel.OnAnimalFinishedSpeaking = OnAnimalFinishedSpeaking;
            talkingModel.OnTalkingLoopPaused = OnAnimalTalkingLoopPaused;
            talkingModel.OnTalkingLoopResumed = OnAnimalTalkingLoopResumed;

            talkingModel.StartTalkingLoop();
        }

        private void OnUserStartedSpeaking()
        {

        }

        private void OnAnimalFinishedSpeaking()
        {

        }

        private void OnAnimalStartedSpeaking()
        {
            HideAnimalIsListeningHintPopup();
        }

        /// <summary>
        /// The listening popup shows while the model listens or its loop resumes, and hides when it
        /// speaks, pauses or stops talking.
        /// </summary>
        private void OnAnimalStartedListening()
        {
            ShowAnimalIsListeningHintPopup();
        }

        private void OnAnimalTalkingLoopPaused()
        {
            HideAnimalIsListeningHintPopup();
        }

        private void OnAnimalTalkingLoopResumed()
        {
            ShowAnimalIsListeningHintPopup();
        }

        /// <summary>
        /// Each action button does nothing until a model renderer exists.
        /// </summary>
        public void Jump()
        {
            if (_ModelRenderer != null)
            {
                _ModelRenderer.Jump();
            }
        }

        public void Talk()
        {
            if (_ModelRenderer != null)
            {
                _ModelRenderer.Talk();
            }
        }

        public void Run()
        {
            if (_ModelRenderer != null)
            {
                _ModelRenderer.Run();
            }
        }

        public void Laugh()
        {
            if (_ModelRenderer != null)
            {
                _ModelRenderer.Laugh();
            }
        }

        private void HideAnimalIsListeningHintPopup()
        {
            _ListeningPopupAnimator.SetBool(s_PopupOn, false);
        }

        private void ShowAnimalIsListeningHintPopup()
        {
            _ListeningPopupAnimator.SetBool(s_PopupOn, true);
        }

        /// <summary>
        /// Waits 4 s before deactivating the container; Refresh stops it if Model3D returns first.
        /// </summary>
        private IEnumerator Hide()
        {
            yield return new WaitForSeconds(4);
            _Container3D.gameObject.SetActive(false);
        }

        #endregion Private Behaviours (Reacting to Events)
    }
}
