/*
 * Flux store tracking which onboarding steps a user has finished. Initialize restores flags from
 * stored settings, OnDispatch sets and persists a flag when the matching action arrives, and
 * changes are announced with an OnBordingStateChanged event. While the daily step is pending it
 * observes SurpriseryStore, so Refresh can re-emit state on a DailySurpriseEvent and a daily
 * surprise unlock can complete the step.
 */
using FluxUnity;
using PeldaNor;
using UnityEngine;

namespace PeldaNor
{
    public class OnBoardingStore : FluxBaseStore<OnBoardingStore>, IFluxStoreObserver
    {
        /// <summary>
        /// Setting keys; Initialize treats any non-empty stored value as done.
        /// </summary>
        private static string S_ONBOARDING_STATE = "ONBOARDING_STATE";
        private static string S_ONBOARDING_DAILY = "ONBOARDING_DAILY";
        private static string S_ONBOARDING_PLAY = "ONBOARDING_PLAY";
        private static string S_ONBOARDING_SWIPED_ISLANDS = "ONBOARDING_SWIPED_ISLANDS";
        private static string S_ONBOARDING_SWIPED_CONTENT = "ONBOARDING_SWIPED_CONTENT";
        private static string S_ONBOARDING_OPEN_3DMODEL = "ONBOARDING_OPEN_3DMODEL";
        
        
        public override int FluxStoreID => 10;

        public override IFluxDispatcher Dispatcher => FluxDispatcher<MKDispatcher>.Instance;

        public bool CanDoOnboarding { get; private set; }

        public bool HasDoneDaily { get; private set; }

        public bool HasPlayedGame { get; private set; }

        public bool HasSwipedIslands { get; private set; }

        public bool HasSwipedContent { get; private set; }
        
        public bool HasOpened3DModel { get; private set; }
        
        public override void Initialize()
        {
            var finished = DBManager.Instance.GetSetting(S_ONBOARDING_STATE, "");
            // A stored overall state, or disabling through AppConfig, marks the daily, play and
            // both swipe steps done and turns onboarding off; HasOpened3DModel stays as is.
            if (!string.IsNullOrEmpty(finished) || AppConfig.ShouldOnBoardingBeCompletelyDisabled)
            {
                HasSwipedIslands = HasSwipedContent = HasPlayedGame = HasDoneDaily = true;
                CanDoOnboarding = false;
                
                return;
            }
            var hasDaily = DBManager.Instance.GetSetting(S_ONBOARDING_DAILY, "");
            // The daily step counts only once the user has reached 3 sessions: with the setting
            // stored but 2 sessions it stays pending, keeping onboarding on and registering the
            // observer below.
            if (!string.IsNullOrEmpty(hasDaily) && UserManagerStore.Instance.NumberOfSessions >= 3)
            {
                HasDoneDaily = true;
            }
            var hasPlayed = DBManager.Instance.GetSetting(S_ONBOARDING_PLAY, "");
            if (!string.IsNullOrEmpty(hasPlayed))
            {
                HasPlayedGame = true;
            }
            var hasSwipedIslands = DBManager.Instance.GetSetting(S_ONBOARDING_SWIPED_ISLANDS, "");
            if (!string.IsNullOrEmpty(hasSwipedIslands))
            {
                HasSwipedIslands = true;
            }
            var hasSwipedContent = DBManager.Instance.GetSetting(S_ONBOARDING_SWIPED_CONTENT, "");
            if (!string.IsNullOrEmpty(hasSwipedContent))
            {
                HasSwipedContent = true;
            }
            var hasOpened3DContent = DBManager.Instance.GetSetting(S_ONBOARDING_OPEN_3DMODEL, "");
            if (!string.IsNullOrEmpty(hasOpened3DContent))
            {
                HasOpened3DModel = true;
            }
            // The 3D model step does not affect CanDoOnboarding; any of the other four left undone
            // keeps it on.
            if (!HasSwipedContent || !HasPlayedGame || !HasDoneDaily || !HasSwipedIslands)
            {
                CanDoOnboarding = true;
            }
            else
            {
                CanDoOnboarding = false;
            }
            // Registration is needed only to catch the daily unlock; OnDispatch unregisters once
            // it happens.
            if (CanDoOnboarding && !HasDoneDaily)
            {
                SurpriseryStore.Instance.RegisterObserver(this);
            }
        }

        public override void OnDispatch(IFluxAction action)
        {
            // Bubble start and close change no flags; listeners are just told to re-read state.
            if (action is MKWakaBubbleStart || action is MK_WAKABUBBLE_CLOSED)
            {
                EmitChanges(new OnBordingStateChanged());
            }
            else  if (action is MK_SUP_UNLOCK_ITEM)
            {
                // Only an unlock whose source is Daily completes the step.
                if (!HasDoneDaily && SurpriseryStore.Instance.CurrentUnlockSource == SurpriseryStore.SurpriseUnlockSource.Daily)
                {
                    HasDoneDaily = true;
                    DBManager.Instance.AddSetting(S_ONBOARDING_DAILY, HasDoneDaily);
                    SurpriseryStore.Instance.UnregisterObserver(this);
                    EmitChanges(new OnBordingStateChanged());
                }
            }
            else if (action is MK_ONB_SWIPED_ISLANDS)
            {
                HasSwipedIslands = true;
                DBManager.Instance.AddSetting(S_ONBOARDING_SWIPED_ISLANDS, HasSwipedIslands);
                // Only this event names the completed step; the others leave CompletedState at its
                // default.
                EmitChanges(new OnBordingStateChanged(){CompletedState = OnBoardingType.SwipeIslands});
            }
            else if (action is MKHubOpenContent)
            {
                var mkAction = action as MKHubOpenContent;
                // Opening content emits only for CatalogContainer items.
                if (mkAction.Item is CatalogContainer)
                {
                    EmitChanges(new OnBordingStateChanged());
                }
            }
            else if (action is MK_ONB_SWIPED_CONTENT)
            {
                HasSwipedContent = true;
                DBManager.Instance.AddSetting(S_ONBOARDING_SWIPED_CONTENT, HasSwipedContent);
                EmitChanges(new OnBordingStateChanged());
            }
            else if (action is MK_ONB_TYPE_ACTIVATED)
            {
                var mkAction = action as MK_ONB_TYPE_ACTIVATED;
                // Forwards which onboarding type was activated without changing stored flags.
                EmitChanges(new OnboardingTypeActivation(){ActivatedType = mkAction.OnBoardingType});
            }
            else if (action is MK_CREATOR_OPEN_MODEL)
            {
                HasOpened3DModel = true;
                DBManager.Instance.AddSetting(S_ONBOARDING_OPEN_3DMODEL, HasOpened3DModel);
                EmitChanges(new OnBordingStateChanged());
            }
        }

        /// <summary>
        /// Called by SurpriseryStore as an observer; only DailySurpriseEvent matters, and only
        /// while onboarding is on.
        /// </summary>
        public void Refresh(IFluxEvent refreshEvent)
        {
            if (refreshEvent is DailySurpriseEvent)
            {
                
                if (CanDoOnboarding)
                {
                    EmitChanges(new OnBordingStateChanged());
                }
            }
        }
    }
    
    public class OnboardingTypeActivation : IFluxEvent
    {
        public OnBoardingType ActivatedType;
    }
    
    public class OnBordingStateChanged : IFluxEvent
    {
        public OnBoardingType CompletedState;
        
    }
}
