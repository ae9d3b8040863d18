/*
 * Shows a tutorial overlay when the store sends StartGameOnboarding, or when the slingshot is set
 * up on level 1. Opening pauses TimeManager and switches the canvas to screen-space-camera. It
 * then creates or re-enables the prefab for the onboarding type, sets its localized text and plays
 * a sound. CloseOnboarding runs a coroutine that plays the prefab's close animation, restores the
 * canvas mode, hides the overlay and resumes time. Each opening needs a matching close, since only
 * Close calls Resume to balance the Pause.
 */
using System;
using System.Collections;
using FluxUnity;
using UnityEngine;
using UnityEngine.UI;

namespace FlyAngry
{
    /// <summary>
    /// A non-generic subclass of SDictionary, keyed by OnboardingType, so Unity can serialize and
    /// edit the map.
    /// </summary>
    [Serializable]
    public class OnboardingInfoDictionary : SDictionary<OnboardingType, GameOnboardingInfo>
    {
    }

    [Serializable]
    public class GameOnboardingInfo
    {
        public GameObject Prefab;
        /// <summary>
        /// Caches the instantiated prefab: ActivateOnboarding creates it the first time and only
        /// re-enables it after that.
        /// </summary>
        public GameObject PrefabInstance;
        public ABTranslationCode OnboardingTextCode;
    }

    public class GameOnboardingRenderer : FluxBaseRenderer
    {
        public GameObject UIRoot;
        public Transform OnboardingObjectRoot;
        public Text OnboardingText;
        public OnboardingInfoDictionary OnboardingInfo;
        public Canvas OBCanvas;
        private FlyAngryStore _Store;
        private bool _Uregistered;
        private GameOnboardingInfo _ActiveOnboarding;
        private AudioSource _AudioSource;
        private RenderMode _PreviousMode;

        /// <summary>
        /// The overlay starts hidden and appears only after one of the events handled in Refresh.
        /// </summary>
        void Start()
        {
            _Store = FlyAngryStore.Instance;
            _Store.RegisterObserver(this);
            UIRoot.SetActive(false);
        }

        public override void Refresh(IFluxEvent refreshEvent)
        {
            if (refreshEvent is StartGameOnboarding)
            {
                UIRoot.SetActive(true);
                TimeManager.Instance.Pause();
                ActivateOnboarding((refreshEvent as StartGameOnboarding).OType);
            }
            else if (refreshEvent is InitSlingshotEvent)
            {
                // Only level 1 shows the slingshot onboarding; on other levels InitSlingshotEvent
                // does nothing here.
                if (_Store.LevelParameters.LevelID == 1)
                {
                    UIRoot.SetActive(true);
                    TimeManager.Instance.Pause();
                    ActivateOnboarding(OnboardingType.Slingshot);
                }
            }
        }

        void ActivateOnboarding(OnboardingType oType)
        {
            // The previous render mode is stored so that Close can restore it after the overlay is
            // dismissed.
            _PreviousMode = OBCanvas.renderMode;
            OBCanvas.renderMode = RenderMode.ScreenSpaceCamera;
            _ActiveOnboarding = OnboardingInfo[oType];
            if (_ActiveOnboarding.PrefabInstance == null)
            {


                GameObject go = GameObject.Instantiate(_ActiveOnboarding.Prefab, OnboardingObjectRoot);
                go.transform.localPosition = Vector3.zero;
                go.transform.localRotation = Quaternion.identity;
                _ActiveOnboarding.PrefabInstance = go;
            }
            else
                _ActiveOnboarding.PrefabInstance.SetActive(true);
            // The name of the text-code enum value is the key passed to the localization lookup.
            OnboardingText.text =
                FlyAngryConfigurationStore.Instance.GetLocalizationText(_ActiveOnboarding.OnboardingTextCode
                    .ToString());
            // The AudioSource is looked up on first use and must sit on the same GameObject as
            // this renderer.
            if (_AudioSource == null)
            {
                _AudioSource = GetComponent<AudioSource>();
            }
            _AudioSource.Play();
        }

        /// <summary>
        /// Set while the close coroutine runs, so repeated CloseOnboarding calls during the
        /// half-second wait start no second coroutine and no second Resume.
        /// </summary>
        bool _Closing;

        public void CloseOnboarding()
        {
            if (_Closing) return;
            _Closing = true;
            StartCoroutine(Close());
        }

        IEnumerator Close()
        {
            if (_ActiveOnboarding.PrefabInstance != null)
            {
                // The Animator is looked up on the instance root and, failing that, on its first
                // child; GetChild(0) throws when the root has no children.
                Animator anim = _ActiveOnboarding.PrefabInstance.GetComponent<Animator>();

                if (anim == null)
                {

                    anim = _ActiveOnboarding.PrefabInstance.transform.GetChild(0).transform.GetComponent<Animator>();
                }
                anim.SetTrigger("close");
                // Hiding waits half a second so the "close" trigger's animation can play.
                yield return new WaitForSeconds(.5f);
            }
            OBCanvas.renderMode = _PreviousMode;
            if (_ActiveOnboarding.PrefabInstance != null)
            {
                _ActiveOnboarding.PrefabInstance.SetActive(false);
                // _ActiveOnboarding is cleared only inside this branch, that is, when an instance
                // existed.
                _ActiveOnboarding = null;
            }
            UIRoot.SetActive(false);
            // Balances the Pause done in Refresh before the onboarding opened.
            TimeManager.Instance.Resume();
            _Closing = false;
        }
    }
}
