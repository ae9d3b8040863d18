/*
 * Plays one background clip that survives scene loads and fades it in or out as navigation events
 * arrive. Start registers with the app navigation store as an observer. It plays the clip at once
 * only in the bootstrap scene or when the active content is Surprisery, StoryMaker or Hub. After
 * that, Refresh decides per event whether to start or stop. Both directions share
 * _CurrentFadeRoutine, so a new fade cancels the one still running. Each fade first waits for the
 * scene transition handler to stop showing. Fading out pauses the source rather than stopping it,
 * and fading in unpauses it.
 */
using System.Collections;
using System.Collections.Generic;
using FluxUnity;
using UnityEngine;
using UnityEngine.SceneManagement;


namespace PeldaNor
{
    public class BackgroundMusicManager : FluxBaseRenderer
    {
        [SerializeField]
        private AudioSource _AudioSource;

        [SerializeField]
        private AudioClip _AudioClip;

        [SerializeField]
        private float _Volume;

        private bool _Unregistered;

        private Coroutine _CurrentFadeRoutine;

        /// <summary>
        /// A null ActiveContent makes each comparison false, so no content means no music.
        /// </summary>
        private bool ShouldPlayAudio
        {
            get
            {
                return
                    FluxBaseStore<AppNavigationStore>.Instance.ActiveContent?.ContentType == ContentType.Surprisery ||
                    FluxBaseStore<AppNavigationStore>.Instance.ActiveContent?.ContentType == ContentType.StoryMaker ||
                    FluxBaseStore<AppNavigationStore>.Instance.ActiveContent?.ContentType == ContentType.Hub;
            }
        }

        private void Start()
        {
            DontDestroyOnLoad(gameObject);
            FluxBaseStore<AppNavigationStore>.Instance.RegisterObserver(this);

            _AudioSource.clip = _AudioClip;
            _AudioSource.volume = _Volume;

            var inBootstrapScene = SceneManager.GetActiveScene().name == MKConstants.BootstrapSceneName;
            if (ShouldPlayAudio|| inBootstrapScene)
            {
                _AudioSource.Play();
            }
        }

        private void OnDestroy()
        {
            // The flag keeps the observer from being unregistered twice.
            if (!_Unregistered)
            {
                _Unregistered = true;
                FluxBaseStore<AppNavigationStore>.Instance.UnregisterObserver(this);
            }
        }

        /// <summary>
        /// Opening the hub always starts the music. Opening content starts or stops it depending on
        /// ShouldPlayAudio. Opening an app service always stops it. Any other event is ignored.
        /// </summary>
        public override void Refresh(IFluxEvent transition)
        {
            if (transition is MK_HUB_OPEN_EVT)
            {
                StartBackgroundAudio();
            }
            else if (transition is MK_OPEN_CONTENT)
            {
                if (ShouldPlayAudio)
                {
                    StartBackgroundAudio();
                }
                else
                {
                    StopBackgroundAudio();
                }
            }
            else if (transition is MK_OPEN_APP_SERVICE)
            {
                StopBackgroundAudio();
            }
        }

        private void StopBackgroundAudio()
        {
            // The method also acts while a fade is pending, such as a fade-in still waiting for a
            // transition, so a fade that has not begun is replaced by this fade-out.
            if (_AudioSource.isPlaying || _CurrentFadeRoutine != null)
            {
                if (_CurrentFadeRoutine != null)
                {
                    StopCoroutine(_CurrentFadeRoutine);
                }

                _CurrentFadeRoutine = StartCoroutine(FadeOut());
            }
        }

        private void StartBackgroundAudio()
        {
            // The method runs when the source is paused or stopped, or when any fade is running,
            // so a pending fade-out is cancelled and reversed.
            if (!_AudioSource.isPlaying || _CurrentFadeRoutine != null)
            {
                if (_CurrentFadeRoutine != null)
                {
                    StopCoroutine(_CurrentFadeRoutine);
                }

                _CurrentFadeRoutine = StartCoroutine(FadeToVolume(_Volume));
            }
        }

        private IEnumerator FadeOut()
        {
            // Waits at least one frame, then for as long as a transition is showing, before it
            // touches the volume.
            yield return null;
            while (UnitySingleton<MKSceneTransitionHandler>.HasInstance && UnitySingleton<MKSceneTransitionHandler>.Instance.IsShowing)
            {
                yield return null;
            }

            var duration = .5f;
            
            var t = 0.0f;
            do
            {
                // Each frame lerps from the current volume rather than a fixed start, so the
                // volume eases. At t/duration 0.5 a volume of 1 drops to 0.5. The first pass has t
                // 0, so it changes nothing. The loop ends when 0.5 s have passed.
                _AudioSource.volume = Mathf.Lerp(_AudioSource.volume, 0, t/duration);
                yield return null;
                t = t + Time.deltaTime;
            } while (t < duration);


            _AudioSource.Pause();
            yield return null;
            // The field is cleared only after the pause, so StartBackgroundAudio still sees this
            // fade as running until then.
            _CurrentFadeRoutine = null;
        }

        private IEnumerator FadeToVolume(float volume)
        {

            yield return null;
            while (UnitySingleton<MKSceneTransitionHandler>.HasInstance && UnitySingleton<MKSceneTransitionHandler>.Instance.IsShowing)
            {
                yield return null;
            }

            _AudioSource.UnPause();

            var duration = 0.5f;

            var t = 0.0f;
            do
            {
                // This uses the same easing as FadeOut, from whatever volume the cancelled fade
                // left behind toward the target.
                _AudioSource.volume = Mathf.Lerp(_AudioSource.volume, volume, t/duration);
                yield return null;
                t = t + Time.deltaTime;
            } while (t < duration);
            
            _CurrentFadeRoutine = null;
        }
    }
}
