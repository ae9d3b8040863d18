/*
 * Decides, on the first finished hub camera intro of the app's run, whether to show one extra
 * popup: the app rater or the reason-to-register frame. Refresh reacts only to
 * MKHubCameraIntroFinished, and static flags make the intro check and each eligibility check pass
 * at most once per run, even across new instances of this component. Either open coroutine polls
 * every 0.25 s until no hub screen, parent gate or active screen lock is present, waits 1.5 s
 * more, waits for the panel singleton, shows it, then dispatches MKHubOpenPanel so the hub state
 * records the open panel. Observer registration with HubNavigatorStore is made in Start and undone
 * once in OnDestroy.
 */
using System.Collections;
using FluxUnity;
using UnityEngine;

namespace PeldaNor
{
    public class HubUIAppExtraPanelsRenderer : FluxBaseRenderer
    {
        /// <summary>
        /// Guest session count that triggers the register prompt, besides every nonzero multiple of
        /// 10.
        /// </summary>
        private const int MIN_RTR_SESSIONS = 4;
        /// <summary>
        /// The rater needs strictly more sessions than this, so the third session is the first that
        /// qualifies.
        /// </summary>
        private const int MIN_RATE_SESSIONS = 2;
        /// <summary>
        /// Static, so these flags keep their values for the whole run rather than per instance;
        /// each is cleared once its check succeeds.
        /// </summary>
        private static bool RATER_FIRST_TIME = true;
        private static bool RTR_FIRST_TIME = true;
        private static bool FIRST_HUB_VISIT = true;

        /// <summary>
        /// Guards against unregistering twice.
        /// </summary>
        private bool _Unregistered;

        #region Unity Functions

        /// <summary>
        /// Called by Unity just before any of the Update methods is called the first time.
        /// </summary>
        void Start()
        {
            FluxBaseMonoBehaviourStore<HubNavigatorStore>.Instance.RegisterObserver(this);
        }

        /// <summary>
        /// This function is called when the MonoBehaviour will be destroyed.
        /// </summary>
        void OnDestroy()
        {
            if (!_Unregistered)
            {
                // Skips the unregister call when the navigator store no longer exists, for example
                // during teardown.
                if (FluxBaseMonoBehaviourStore<HubNavigatorStore>.InstanceExists)
                {
                    FluxBaseMonoBehaviourStore<HubNavigatorStore>.Instance.UnregisterObserver(this);
                }
                _Unregistered = true;
            }
        }

        #endregion

        #region flux Functions

        /// <summary>
        /// Called when the store has some changes.
        /// </summary>
        /// <param name="refreshEvent">The change object.</param>
        public override void Refresh(IFluxEvent refreshEvent)
        {
            if(refreshEvent is MKHubCameraIntroFinished)
            {
                // Only the first intro of the run is handled; later intros return here.
                if(FIRST_HUB_VISIT == false)
                    return;

                FIRST_HUB_VISIT = false;

                if (CanOpenAppRater())
                {
                    RandomHelper.SetRandomSeed();
                    // CanOpenRTR runs before the random draw, so when the rater is eligible and
                    // the guest also qualifies, the register flag is consumed even if the draw
                    // picks the rater. Example: 20 sessions as a guest outside the US gives a 60%
                    // chance of the register prompt, otherwise the rater.
                    if (CanOpenRTR() && UnityEngine.Random.Range(0f,1f) <= .6f)
                        StartCoroutine (OpenReasonToRegister ());
                    else
                        StartCoroutine(OpenAppRater());
                }
                else if (CanOpenRTR ())
                {
                    StartCoroutine (OpenReasonToRegister ());
                }
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Has a side effect: returns true at most once per run, clearing RATER_FIRST_TIME when it
        /// does. It requires that the rater was never accepted or dismissed, more than 2 sessions,
        /// and a country code other than "us" in any letter case.
        /// </summary>
        private bool CanOpenAppRater()
        {
            bool canOpen = (RATER_FIRST_TIME && !FluxBaseMonoBehaviourStore<UserManagerStore>.Instance.AppRaterAcceptedOrDismissed && FluxBaseMonoBehaviourStore<UserManagerStore>.Instance.NumberOfSessions > MIN_RATE_SESSIONS && !FluxBaseMonoBehaviourStore<UserManagerStore>.Instance.CurrentUser.Locale.CountryCode.ToLower().Equals("us"));
            if (canOpen)
                RATER_FIRST_TIME = false;
            return canOpen;
        }

        /// <summary>
        /// Returns true at most once per run, only for guests at session 4 or any nonzero multiple
        /// of 10. Example: 4, 10 and 20 qualify, while 0 and 5 do not.
        /// </summary>
        private bool CanOpenRTR()
        {
            if (RTR_FIRST_TIME && FluxBaseMonoBehaviourStore<UserManagerStore>.Instance.CurrentUser.IsGuest)
            {
                int nb_sessions = FluxBaseMonoBehaviourStore<UserManagerStore>.Instance.NumberOfSessions;
                if ((nb_sessions % 10 == 0 && nb_sessions != 0) || nb_sessions == MIN_RTR_SESSIONS)
                {
                    RTR_FIRST_TIME = false;
                    return true;
                }
            }
            return false;
        }

        private IEnumerator OpenAppRater()
        {
            // Re-checked every 0.25 s, so the rater never opens over another hub screen, a parent
            // gate or an active screen lock.
            while(FluxBaseMonoBehaviourStore<HubNavigatorStore>.Instance.CurrentHubScreenState != HubScreenState.None || AssetSingleton<ParentGate>.Instance != null || (AssetSingleton<ScreenlockHelper>.Instance != null && AssetSingleton<ScreenlockHelper>.Instance.Active))
            {
                yield return new WaitForSeconds(0.25f);
            }

            yield return new WaitForSeconds(1.5f);

            // The rater renderer may not exist yet, so this waits for its instance before Show is
            // called.
            yield return this.StartCoroutine<AppRaterRenderer>(AssetSingleton<AppRaterRenderer>.WaitForInstance()).coroutine;

            AssetSingleton<AppRaterRenderer>.Instance.Show();

            FluxDispatcher<MKDispatcher>.Instance.Dispatch(new MKHubOpenPanel() { NewState = HubScreenState.AppRater });

        }

        private IEnumerator OpenReasonToRegister()
        {
            while(FluxBaseMonoBehaviourStore<HubNavigatorStore>.Instance.CurrentHubScreenState != HubScreenState.None || AssetSingleton<ParentGate>.Instance != null || (AssetSingleton<ScreenlockHelper>.Instance != null && AssetSingleton<ScreenlockHelper>.Instance.Active))
            {
                yield return new WaitForSeconds(0.25f);
            }

            yield return new WaitForSeconds(1.5f);
            
            yield return this.StartCoroutine<ReasonRegisterFrame>(AssetSingleton<ReasonRegisterFrame>.WaitForInstance()).coroutine;
            
            // Shown with 5.0 as its argument; the hub state is then set to ReasonToRegister.
            AssetSingleton<ReasonRegisterFrame>.Instance.Show(5.0f);

            FluxDispatcher<MKDispatcher>.Instance.Dispatch(new MKHubOpenPanel() { NewState = HubScreenState.ReasonToRegister });
        }

        #endregion
    }
}
