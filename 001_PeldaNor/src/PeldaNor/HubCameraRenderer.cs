using Cynero.MK.Planet;
using DG.Tweening;
using FluxUnity;
using System.Collections;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A simple renderer to control camera animations for the
/// Hub. It handles animations when video is playing, 
/// when camera zoom into the island and when a video is 
/// playing.
/// </summary>
namespace PeldaNor
{
    /// <summary>
    /// The intro plays an animator clip and, during onboarding, a scroll tween;
    /// MKHubCameraIntroFinished is dispatched only after both have finished, whichever ends last.
    /// </summary>
    public class HubCameraRenderer : FluxBaseRenderer, IAnimatorStateFinishedReceiver
    {
        [SerializeField]
        private Animator _MainCameraAnimator;

        [SerializeField]
        private ScrollRect _Scroller;

        [SerializeField]
        private TweenUtils _TweenUtils;

        [SerializeField]
        private Transform _CameraCorrection;

        [SerializeField]
        private Camera _Camera;

        /// <summary>
        /// These flags are static, so they survive reloading the hub scene and the intro plays once
        /// per app session.
        /// </summary>
        private static bool INTRO_ANIM_SHOWN = false;
        private static bool ANIMATOR_INTRO_SHOWN = false;
        private static bool TWEEN_INTRO_SHOWN = false;

        #region IFluxStoreObserver

        private bool _Unregistered = false;

        #endregion

        private bool _ZoomedIn;
        private bool _WakaMode = false;

        private Coroutine _UpdateIslandsRenderer;

        #region Unity lifecycle

        void Start()
        {
            HubNavigatorStore.Instance.RegisterObserver(this);
            _ZoomedIn = false;
            _WakaMode = false;
            CorrectCameraDistance();

            if (!INTRO_ANIM_SHOWN)
            {
                ShowIntro();
            }
            else
            {
                // With the intro already played, both halves count as finished so later checks do
                // not wait on them.
                ANIMATOR_INTRO_SHOWN = true;
                TWEEN_INTRO_SHOWN = true;
            }
        }

        void OnDestroy()
        {
            if (!_Unregistered && HubNavigatorStore.InstanceExists)
            {
                _Unregistered = true;
                HubNavigatorStore.Instance.UnregisterObserver(this);
            }
        }

        private void ShowIntro()
        {
            INTRO_ANIM_SHOWN = true;
            _MainCameraAnimator.SetTrigger("Intro");

            if (OnBoardingStore.Instance.CanDoOnboarding && !OnBoardingStore.Instance.HasSwipedIslands)
            {
                StartCoroutine(ScrollIslandsAnimation());
            }
            else
            {
                // Without the onboarding sweep the tween half is complete at once, leaving only
                // the animator to finish.
                TWEEN_INTRO_SHOWN = true;
            }
        }


        /// <summary>
        /// This coroutine is a mimic of the behaviour of Islands
        /// Renderer scroller, but with no dragging behaviour i.e.
        /// it mimics as the scroller was being driven by a drag 
        /// gesture.
        /// 
        /// It tweens to last island, returns to intro position
        /// and then tweens to first island in the queue. The
        /// posings shown on tweens are the same that were found
        /// in the past implementation from NavigationUtils.
        /// 
        /// On conclusion the Camera Intro animation MUST be concluded
        /// 
        /// </summary>
        IEnumerator ScrollIslandsAnimation()
        {
            // Waits until the islands exist, since they are created by a different renderer.
            while(HubNavigatorStore.Instance.Islands == null) {
                yield return null;
            }

            // With no islands the coroutine ends without setting TWEEN_INTRO_SHOWN, so
            // MKHubCameraIntroFinished is never sent for this intro.
            if (HubNavigatorStore.Instance.Islands.Count == 0) {
                yield break;
            }

            HubIslandRenderer firstIsland = HubNavigatorStore.Instance.Islands.First();
            HubIslandRenderer lastIsland = HubNavigatorStore.Instance.Islands.Last();

            // Jumps to the last island first so the sweep back to the first covers the whole path.
            _Scroller.horizontalNormalizedPosition = lastIsland.ScrollPos;
            FluxDispatcher<MKDispatcher>.Instance.Dispatch(new MkHubPassiveRefreshIslands
            {
                ScrollPos = _Scroller.horizontalNormalizedPosition
            });

            FluxDispatcher<MKDispatcher>.Instance.Dispatch(new MKHubFocusInIsland()
            {
                FocusedIsland = lastIsland
            });

            if (_UpdateIslandsRenderer != null)
            {
                StopCoroutine(_UpdateIslandsRenderer);
            }
            // Passive refreshes keep neighbour culling in step with the scroll until it reaches
            // the first island within 0.05.
            _UpdateIslandsRenderer = StartCoroutine(UpdateIslandsRenderer(firstIsland.ScrollPos));

            // Holds on the last island before sweeping back; the sweep then takes 2.5 seconds.
            yield return new WaitForSeconds(3.0f);
            GoToIsland(firstIsland, 2.5f, () =>
            {
                TWEEN_INTRO_SHOWN = true;
                // Whichever of the tween and the animator finishes second sends the finished
                // event, so it fires only once.
                if (ANIMATOR_INTRO_SHOWN)
                {
                    FluxDispatcher<MKDispatcher>.Instance.Dispatch(new MKHubFocusInIsland()
                    {
                        FocusedIsland = firstIsland
                    });

                    FluxDispatcher<MKDispatcher>.Instance.Dispatch(new MKHubCameraIntroFinished());
                }
            });
        }

        IEnumerator UpdateIslandsRenderer(float targetValue)
        {
            // The 0.05 tolerance ends the loop near the target; the tween's end point itself is
            // not waited for.
            while (System.Math.Abs(_Scroller.horizontalNormalizedPosition - targetValue) > 0.05f)
            {
                FluxDispatcher<MKDispatcher>.Instance.Dispatch(new MkHubPassiveRefreshIslands
                {
                    ScrollPos = _Scroller.horizontalNormalizedPosition
                });

                yield return null;
            }
            _UpdateIslandsRenderer = null;
        }

        #endregion

        #region Handling Camera zoom Animation
        /// <summary>
        /// Performs the zoom animation into the center of the
        /// screen, when the user enters on Island container.
        /// 
        /// This animation prepares the Scroller that holds the 
        /// content buttons, so when the screen Zooms Out again 
        /// the animations will naturally render for the user, 
        /// musch like this content list was displayed on screen
        /// all the time.
        /// </summary>
        private void PerformZoomInIsland()
        {
            // The same trigger is used for both directions, so the flag decides which one it
            // means; a repeated zoom-in must not toggle it back.
            if(!_ZoomedIn)
            {
                _MainCameraAnimator.SetTrigger("Zoom");
                _ZoomedIn = true;
            }
        }

        /// <summary>
        /// Performs the zoom out animation from the center of the
        /// screen, when user leaves the Island container view to
        /// go back to the Island's scroller.
        /// 
        /// It concludes the navigation, bringing the screen back to
        /// its original pose.
        /// </summary>
        private void PerformZoomOutIsland()
        {
            if(_ZoomedIn)
            {
                _MainCameraAnimator.SetTrigger("Zoom");
                _ZoomedIn = false;
            }
        }

        #endregion

        #region IAnimatorStateFinishedReceiver

        public void OnAnimatorStateFinished(AnimatorStateInfo stateInfo)
        {
            // The state name must match the animator clip, or the intro never counts as finished.
            if (stateInfo.IsName("Camera_Intro"))
            {
                ANIMATOR_INTRO_SHOWN = true;
                if (TWEEN_INTRO_SHOWN)
                {
                    FluxDispatcher<MKDispatcher>.Instance.Dispatch(new MKHubCameraIntroFinished());
                }
            }
        }

        #endregion

        /// <summary>
        /// This method is just for development purposes from the TweenUtils
        /// Of the toolbar.
        /// </summary>
        public void SetPathProgress(Vector2 v)
        {
            if (_TweenUtils.enabled)
            {
                _TweenUtils.SetPathProgress(v);
            }
        }

        /// <summary>
        /// Scrolls the scroller to center the specified island with the center of 
        /// the scroller (where the button appears directly in front of camera).
        /// The duration specified ahead is just for calibration purpouses but the
        /// GoTo logic is to be called into the Refresh method of HubCameraRenderer.
        /// </summary>
        private void GoToIsland(HubIslandRenderer target, float duration, TweenCallback tCallback = null)
        {
            // The tween is not stored, so a new call runs alongside any earlier tween on the same
            // scroller.
            var tween = DOTween.To(() => _Scroller.horizontalNormalizedPosition,
               (val) => _Scroller.horizontalNormalizedPosition = val,
               target.ScrollPos,
               duration);

            if (tCallback != null)
            {
                tween.OnComplete(tCallback);
            }
        }

        #region IFluxStoreObserver

        public override void Refresh(IFluxEvent refreshEvent)
        {
            if (refreshEvent is MKHubNavigateToIsland)
            {
                MKHubNavigateToIsland payload = (MKHubNavigateToIsland)refreshEvent;
                GoToIsland(payload.TargetIsland, payload.Time, () =>
                {
                    FluxDispatcher<MKDispatcher>.Instance.Dispatch(new MKHubFocusInIsland()
                    {
                        FocusedIsland = payload.TargetIsland
                    });
                });
            }
            else if (refreshEvent is MkHubNavigateToIslandContainer)
            {
                if (!_ZoomedIn)
                {
                    PerformZoomInIsland();
                }
            }
            else if (refreshEvent is MkHubCloseIslandContainer)
            {
                if (_ZoomedIn)
                {
                    // Zooms out only once the navigation level is back at the islands; closing an
                    // inner level keeps the zoom.
                    if (HubNavigatorStore.Instance.CurrentNavLevel == HubNavigationLevel.First)
                    {
                        PerformZoomOutIsland();
                    }
                }
            }
            else if (refreshEvent is MKHubPanelStateChanged)
            {
                HubScreenState state = HubNavigatorStore.Instance.CurrentHubScreenState;

                // One trigger toggles the game view, so the flag makes sure each transition fires
                // only once.
                if (!_WakaMode && state == HubScreenState.Waka)
                {
                    _WakaMode = true;
                    _MainCameraAnimator.SetTrigger("Home_game");
                }
                else if (_WakaMode && state == HubScreenState.None)
                {
                    _WakaMode = false;
                    _MainCameraAnimator.SetTrigger("Home_game");
                }
            }
        }
        #endregion

        private void CorrectCameraDistance()
        {
            // The camera pos and animations are setup for iPad Pro (16/9 aspect ratio)
            // We need to correct the camera to emulate fov for this screens that are
            // larger (iPad 4:3 aspect ratio)
            Vector3 pos = _CameraCorrection.localPosition;

            // The range runs from 4:3 to 16:9, with 16:9 as the reference the animations were set
            // up for.
            float proportionIPadMin = (4/3f);
            float proportionIPadMax = (16/9f);

            // Orientation does not matter because the long side is always divided by the short
            // side.
            float proportion = (Mathf.Max(Screen.width, Screen.height) / (float) Mathf.Min(Screen.width, Screen.height));

            // Normalize proportion
            float normalizedProportion = ((proportion - proportionIPadMin) / (proportionIPadMax - proportionIPadMin));

            // Lerp clamps, so 4:3 or narrower gives an offset of 5, 16:9 or wider gives 0, and 3:2
            // (normalized about 0.375) gives about 3.1.
            pos.x = Mathf.Lerp(5, 0, normalizedProportion);
            _CameraCorrection.localPosition = pos;
        }
    }
}
