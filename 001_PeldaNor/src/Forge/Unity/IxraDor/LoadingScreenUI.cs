/*
 * Shows and hides a loading screen in one of four styles set by SetLoadingScreenType, and reports
 * completion through onAnimationCompleted tagged with currentFadeType. Show and Hide branch on the
 * style: the black overlay completes at once, the progress bar fades through
 * SetLoadingScreenEnabled and its coroutine, the submersion mask completes one second after
 * hiding, and the crab style runs a dots loop between Show and Hide. Show sets currentFadeType to
 * FadeIn, and Hide sets FadeOut except for the progress bar, which SetLoadingScreenEnabled
 * updates.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace Forge.Unity.IxraDor
{
    public class LoadingScreenUI : UIObject
    {
        /// <summary>
        /// In shares FadeIn's underlying value, so the two compare equal.
        /// </summary>
        public enum FadeType { FadeIn, FadeOut, In = FadeIn };
        public enum LoadingScreenType { BlackOverlay, ProgressBar, SubmersionMask, CrappyCrab };
        public LoadingScreenType LoadingType { get; private set; }

        [SerializeField] private int _maxDots = 5;
        [SerializeField] private Slider loadingBar;
        [SerializeField] private Image blackOverlay;
        [SerializeField] private UIObject progressUI;
        [SerializeField] private UIObject submaskUI;
        [SerializeField] private UIObject crabUI;
        [SerializeField] private Text _dotsText;

        public event System.Action<FadeType> onAnimationCompleted;

        private FadeType currentFadeType = FadeType.FadeOut;
        private Coroutine _loadingDotsCoroutine;

        private void Awake()
        {
            loadingBar.value = 0;
            blackOverlay.gameObject.SetActive(false);
            progressUI.gameObject.SetActive(false);
            submaskUI.gameObject.SetActive(false);
            crabUI.gameObject.SetActive(false);
        }

        /// <summary>
        /// True fades in and false fades out. A request matching currentFadeType, or a non-positive
        /// animationTime, raises completion at once without fading, and Show's ProgressBar case
        /// takes this path because Show has already set FadeIn.
        /// </summary>
        public void SetLoadingScreenEnabled(float animationTime, bool value)
        {
            progressUI.gameObject.SetActive(true);

            FadeType fadeType = value ? FadeType.FadeIn : FadeType.FadeOut;

            if (currentFadeType == fadeType || animationTime <= 0)
            {
                OnAnimationCompleted();
                return;
            }

            StartCoroutine(FadeAnimation_Coroutine(animationTime, fadeType));

            // animationTime is positive here, so the coroutine yields before finishing and the
            // completion event reports this new direction.
            currentFadeType = fadeType;
        }

        /// <summary>
        /// Fades progressUI's CanvasGroup, not this object's, over animationTime seconds of scaled
        /// frame time.
        /// </summary>
        protected virtual IEnumerator FadeAnimation_Coroutine(float animationTime, FadeType fadeType)
        {
            if (fadeType == FadeType.FadeIn)
            {
                loadingBar.value = 0;
            }

            float time = 0;
            // Convert.ToUInt16 turns true into 1 and false into 0, so FadeIn runs alpha from 0 to
            // 1 and FadeOut runs it from 1 to 0.
            float start = System.Convert.ToUInt16(fadeType == FadeType.FadeOut) * 1f;
            float end = System.Convert.ToUInt16(fadeType == FadeType.FadeIn) * 1f;

            while (time < animationTime)
            {
                progressUI.CanvasGroup.alpha = Mathf.Lerp(start, end, time / animationTime);

                time += Time.deltaTime;
                yield return null;
            }

            OnAnimationCompleted();
        }


        public void UpdateBarValue(float value)
        {
            loadingBar.value = value;
        }

        public void SetLoadingScreenType(LoadingScreenType loadingScreenType)
        {
            LoadingType = loadingScreenType;
        }

        public override void Show()
        {
            // Set before the switch so the progress bar call below and any completion event see
            // FadeIn.
            currentFadeType = FadeType.FadeIn;

            gameObject.SetActive(true);
            // Must follow SetActive, because enabling runs UIObject.OnEnable, which zeroes the
            // alpha.
            CanvasGroup.alpha = 1f;

            switch (LoadingType)
            {
                case LoadingScreenType.BlackOverlay:
                    blackOverlay.gameObject.SetActive(true);
                    OnAnimationCompleted();
                    break;
                case LoadingScreenType.ProgressBar:
                    SetLoadingScreenEnabled(1f, true);
                    break;
                case LoadingScreenType.SubmersionMask:
                    submaskUI.gameObject.SetActive(true);
                    submaskUI.TriggerAnimation("TriggerWear");
                    PlayDiveBubbleSFX();
                    break;
                case LoadingScreenType.CrappyCrab:
                    crabUI.gameObject.SetActive(true);
                    crabUI.TriggerAnimation("TriggerStart");
                    // Stopping a previous run keeps two dot loops from writing the same text.
                    if (_loadingDotsCoroutine != null)
                    {
                        StopCoroutine(_loadingDotsCoroutine);
                    }
                    _loadingDotsCoroutine = StartCoroutine(LoadingDots_Coroutine());
                    break;
                default:
                    Debug.LogErrorFormat("Loading type {0} unexpected: are you sure to have implemented its 'Show' function?", LoadingType);
                    break;
            }
        }

        public override void Hide()
        {
            // The progress bar keeps the FadeIn left by Show, so SetLoadingScreenEnabled sees a
            // change of direction and sets FadeOut itself.
            if (LoadingType != LoadingScreenType.ProgressBar)
            {
                currentFadeType = FadeType.FadeOut;
            }

            switch (LoadingType)
            {
                case LoadingScreenType.BlackOverlay:
                    blackOverlay.gameObject.SetActive(false);
                    OnAnimationCompleted();
                    break;
                case LoadingScreenType.ProgressBar:
                    // currentFadeType is still FadeIn from Show, so this fades the progress UI out.
                    SetLoadingScreenEnabled(1f, false);
                    break;
                case LoadingScreenType.SubmersionMask:
                    submaskUI.Hide();
                    // Invoke finds the method by name after one second of scaled time, so renaming
                    // OnAnimationCompleted breaks this call without a compile error.
                    Invoke("OnAnimationCompleted", 1f);
                    break;
                case LoadingScreenType.CrappyCrab:
                    crabUI.TriggerAnimation("TriggerStop");
                    if (_loadingDotsCoroutine != null)
                    {
                        StopCoroutine(_loadingDotsCoroutine);
                    }
                    break;
                default:
                    Debug.LogErrorFormat("Loading type {0} unexpected: are you sure to have implemented its 'Hide' function?", LoadingType);
                    break;
            }
        }


        private void PlayDiveBubbleSFX()
        {
            AudioManager.Instance.PlayAndDestroySFX(AudioClipEnum.AMBIENT_LOADING);
        }

        private IEnumerator LoadingDots_Coroutine()
        {
            var dotsCount = 0;
            string dots = null;
            while (true)
            {
                // With _maxDots 5 the counts run from 0 to 5, and then 6 wraps back to 0, so the
                // text goes from an empty string up to five dots.
                if (dotsCount > _maxDots)
                {
                    dotsCount = 0;
                }

                dots = string.Empty;
                for (int i = 0; i < dotsCount; i++)
                {
                    dots += ".";
                }

                _dotsText.text = dots;

                // Waiting in real time keeps the dots moving even when Time.timeScale is zero.
                yield return new WaitForSecondsRealtime(1f);
                dotsCount++;
            }
        }

        protected override void OnAnimationCompleted()
        {
            // Replaces the base SendMessageUpwards call, and with no subscribers nothing happens.
            if(onAnimationCompleted!=null)
            {
                onAnimationCompleted.Invoke(currentFadeType);
            }
        }
    }
}
