/*
 * Keeps the signed-in or guest user, the active child and cached country and avatar lists, and
 * turns dispatched actions into render-state changes and emitted events. Startup restores the last
 * user and child from saved settings, and login, logout and child selection replace them and
 * persist the choice. Screens that need server data first enter the Synch state through
 * ProcessSync, which starts several requests whose handlers each call FinishSync until a counter
 * reaches its target, and then shows the requested screen. View changes made while a section has
 * edits are held back and replayed once the section is marked unchanged. Content progress actions
 * update the current child's catalog item and surprise progress, award stars and save after a
 * short delay.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using FluxUnity;
using System.Security.Cryptography;
using MKExternal;
using UserManagerRenderState = Flux.UserManagerRenderState;
using SectionStatus = Flux.SectionStatus;
using SyncResult = Flux.SyncResult;
using ProcessState = Flux.ProcessState;
using MKHubPanelState = PeldaNor.HubScreenState;


namespace PeldaNor
{
    public class UserManagerStore : FluxBaseMonoBehaviourStore<UserManagerStore>
    {
        /// <summary>
        /// View action blocked while the current section was not OK; MK_USR_SECTION_UNCHANGE
        /// replays it and then clears this field.
        /// </summary>
        private IFluxAction m_BeforeConfirmAction;

        /// <summary>
        /// Sync steps finished in the current ProcessSync run; FinishSync compares it with
        /// m_SyncTarget, which ProcessSync sets to 6 for signed-in users and 1 for guests.
        /// </summary>
        private int m_SyncCount;
        private int m_SyncTarget;

        private const string S_LASTUSER = "LastUser";
        private const string S_LASTCHILD = "LastChild";
        private const string S_APP_RATER_ACCEPTED_OR_DISMISSED_DB_KEY = "app_rater_accepted_or_dismissed";
        private const string S_NUMBER_OF_SESSIONS = "number_of_sessions";

		/// <summary>
		/// Screen to show once every sync step has finished, stored by ProcessSync and read by
		/// FinishSync.
		/// </summary>
		private UserManagerRenderState m_SynchNextState;

		public override int FluxStoreID
		{
			get
			{
				return 3;
			}
		}

		public override IFluxDispatcher Dispatcher
		{
			get
			{
				return FluxDispatcher<MKDispatcher>.Instance;
			}
		}

        protected override bool ShouldDestroyOnLoad()
        {
            return false;
        }

        public UserManagerRenderState RenderState { get; private set; }

        public User CurrentUser { get; private set; }

        public User DefaultUser { get; private set; }

        public Child CurrentChild { get; private set; }

        public List<AvatarInfo> AvatarList { get; private set; }

        public Child ChildEdit { get; private set; }

        public List<Country> CountryList { get; private set; }

        public Country FirstCountry { get; private set; }

        public SectionStatus SectionStatus { get; private set; }

        public bool AvatarEditCanCancel { get; private set; }

        public int NumberOfSessions { get; private set; }

        public bool AppRaterAcceptedOrDismissed { get; private set; }

        public int MaxChildTime { get; private set; }

        public SyncResult SyncResult { get; private set; }

        public bool CanWakaGameBePlayedByCurrentChild
        {
            get
            {
                return true;
            }
        }

        protected override void Initialize()
        {
            DefaultUser = User.Default;

            // Order matters here: GetLastChild reads CurrentUser.Children, so the user must be
            // restored first, falling back to the default user when no saved user is found.
            CurrentUser = GetLastActiveUser();
            if (CurrentUser == null)
                CurrentUser = User.Default;

            CurrentChild = GetLastChild();

            // A detected country code is applied to the default (guest) user only, not to a
            // restored signed-in user.
            if (!string.IsNullOrEmpty(InternetChecker.Instance.CountryCode))
            {
                User.Default.SetCountryCode(InternetChecker.Instance.CountryCode);
            }

            this.Log("Child: " + CurrentChild.Avatar.Name + " ID: " + CurrentChild.ChildID);
            
            AvatarEditCanCancel = true;

            // Stuff not related with the app being in a Flux store but I don't want to create a whole store for just this
            NumberOfSessions = DBManager.Instance.GetSetting(S_NUMBER_OF_SESSIONS, 0);
            // Each Initialize counts one session: with no stored value the default 0 becomes 1,
            // and the new total is written back at once.
            NumberOfSessions++;
            DBManager.Instance.AddSetting(S_NUMBER_OF_SESSIONS, NumberOfSessions);

            AppRaterAcceptedOrDismissed = DBManager.Instance.GetSetting(S_APP_RATER_ACCEPTED_OR_DISMISSED_DB_KEY, false);

            UpdateCrashlyticsParentChildKeys();
        }

        /// <summary>
        /// Each sync step either starts a request whose success handler calls FinishSync, or calls
        /// FinishSync at once when its data is already cached, so a fully successful run always
        /// reaches the target. Failure handlers only set SyncResult to Failed and never advance the
        /// counter, so a run with a failed step stops short of m_SyncTarget.
        /// </summary>
        private void ProcessSync (UserManagerRenderState nextState)
        {
            m_SynchNextState = nextState;
            Debug.LogError("ProcessSync");
            // The country list URL is a format template filled with the user's locale and country
            // ID.
            string countryAPI = string.Format(ServiceManager.Instance.LinkList[APIEndpoint.COUNTRY_LIST], CurrentUser.Locale.ToString(), CurrentUser.CountryID);

            if (!CurrentUser.IsGuest)
            {            
                RenderState = UserManagerRenderState.Synch;
                m_SyncCount = 0;
                // Six steps: the four service calls below plus the country list and the avatar
                // list, each counted once whether fetched or cached.
                m_SyncTarget = 6;
                SyncResult = SyncResult.Loading;

                ServiceManager.Instance.GetUserInfoAsync(CurrentUser.Locale.ToString(), UserInfoCallback);
                ServiceManager.Instance.GetUserAvatarsAsync(CurrentUser.Locale.ToString(), AvatarCallback);
                ServiceManager.Instance.GetUserNotificationsAsync(CurrentUser.Locale.ToString(), NotificationsCallback);
                ServiceManager.Instance.GetChildSettingsAsync(CurrentUser.Locale.ToString(), ChildSettingsCallback);

                // A cached list counts as finished straight away instead of being fetched again.
                if(CountryList == null)
                {
                    new DataFetcher<List<Country>>().Fetch(
                        countryAPI,
                        new CountryParser(),
                        SetCountryList,
                        ((a) => {
                            SyncResult = SyncResult.Failed;
                            EmitChanges();
                        })
                    );
                } else
                {
                    FinishSync();
                }

                if(AvatarList == null)
                {
                    new DataFetcher<List<AvatarInfo>>().Fetch(
                        ServiceManager.Instance.LinkList[APIEndpoint.AVATAR_LIST],
                        new AvatarParser(),
                        SetAvatarInfo,
                        ((a) => {
                            SyncResult = SyncResult.Failed;
                            EmitChanges();
                        })
                    );
                } else
                {
                    FinishSync();
                }
            } else
            {
                RenderState = UserManagerRenderState.Synch;
                m_SyncCount = 0;
                // Guests only need the country list, so one step completes the sync; with the list
                // cached, FinishSync reaches the target before the EmitChanges below, which then
                // already carries the final screen.
                m_SyncTarget = 1;
                SyncResult = SyncResult.Loading;

                if (CountryList == null)
                {
                    new DataFetcher<List<Country>>().Fetch(
                        countryAPI,
                        new CountryParser(),
                        SetCountryList,
                        ((a) => {
                            SyncResult = SyncResult.Failed;
                            EmitChanges();
                        })
                    );
                } else
                {
                    FinishSync();
                }
            }

            EmitChanges();
        }

		/// <summary>
		/// Each action type is checked in turn and handled by the first matching branch, which
		/// returns; actions matching no branch are ignored.
		/// </summary>
		public override void OnDispatch(IFluxAction action)
		{
            // Setup, sync and login-view actions all resync and then open the avatar list, or
            // Login for guests through FinishSync.
            if (action is MK_USR_MANAGER_SETUP || action is MK_USR_SYNC_DATA || action is MK_USR_VIEW_LOGIN)
            {
                Debug.LogError("Opening settings...");
                RenderState = UserManagerRenderState.Synch;
                SyncResult = SyncResult.Loading;
                EmitChanges();
                ProcessSync(UserManagerRenderState.AvatarList);
                return;
            }

            if (action is MKHubOpenPanel)
            {
                // Only the user-select panel needs the avatar list; other hub panels are ignored
                // here.
                if (((MKHubOpenPanel)action).NewState == MKHubPanelState.UserSelectState)
                {
                    UpdateAvatarList();
                }
                return;
            }

            if (action is MK_USR_VIEW_REGISTER)
            {
                RenderState = UserManagerRenderState.Register;
                EmitChanges();
                return;
            }

            if (action is MK_USR_VIEW_AVATARS)
            {
                // View changes are gated by SectionStatus: unless it is OK, the action is kept in
                // m_BeforeConfirmAction and the view is asked to confirm leaving. The settings,
                // about and child-settings branches below follow the same pattern.
                if (SectionStatus == SectionStatus.OK)
                {
                    RenderState = UserManagerRenderState.AvatarList;
                    EmitChanges();
                }
                else
                {
                    m_BeforeConfirmAction = action;
                    SectionStatus = SectionStatus.Confirmation;
                    EmitChanges();
                }
                return;
            }

            if (action is MK_USR_VIEW_SETTINGS)
            {
                if (SectionStatus == SectionStatus.OK)
                {
                    RenderState = UserManagerRenderState.Settings;
                    EmitChanges();
                }
                else
                {
                    m_BeforeConfirmAction = action;
                    SectionStatus = SectionStatus.Confirmation;
                    EmitChanges();
                }
                return;
            }

            if (action is MK_USR_VIEW_CHILDAVATAREDITOR)
            {
                RenderState = UserManagerRenderState.Synch;
                // The child avatar editor also waits for a sync; no emit is needed here because
                // ProcessSync emits at its end.
                ProcessSync(UserManagerRenderState.ChildAvatarEdit);
                return;
            }

            if (action is MK_USR_VIEW_AVATARFIRSTEDIT)
            {
                RenderState = UserManagerRenderState.Synch;
                // First-time avatar editing cannot be cancelled and edits the current child; the
                // editor opens after the sync finishes.
                AvatarEditCanCancel = false;
                ChildEdit = CurrentChild;
                EmitChanges();
                ProcessSync(UserManagerRenderState.AvatarEdit);
                return;
            }

            if (action is MK_USR_VIEW_ABOUT)
            {
                if (SectionStatus == SectionStatus.OK)
                {
                    RenderState = UserManagerRenderState.About;
                    EmitChanges();
                }
                else
                {
                    m_BeforeConfirmAction = action;
                    SectionStatus = SectionStatus.Confirmation;
                    EmitChanges();
                }
                return;
            }

            if (action is MK_USR_VIEW_CHILDSETTINGS)
            {
                if(SectionStatus == SectionStatus.OK)
                {
                    RenderState = UserManagerRenderState.ChildSettings;
                    EmitChanges();
                } else
                {
                    m_BeforeConfirmAction = action;
                    SectionStatus = SectionStatus.Confirmation;
                    EmitChanges();
                }
                return;
            }            


            if (action is MK_USR_SECTION_CHANGED)
            {
                // Only the flag changes here; no event is emitted, so views see it on the next
                // emit.
                SectionStatus = SectionStatus.Changed;
                return;
            }

            if (action is MK_USR_SECTION_UNCHANGE)
            {
                SectionStatus = SectionStatus.OK;
                // The replay happens after SectionStatus is OK, so the replayed view action passes
                // its gate instead of being stored again.
                if (m_BeforeConfirmAction != null)
                {
                    OnDispatch(m_BeforeConfirmAction);
                    m_BeforeConfirmAction = null;
                }
                return;
            }

            if (action is MK_USR_CLOSE_EDIT)
            {          
                RenderState = UserManagerRenderState.AvatarList;
                EmitChanges();
                return;
            }

            if (action is MK_USR_ADD_AVATAR)
            {
                RenderState = UserManagerRenderState.AvatarList;
                Child child = (action as MK_USR_ADD_AVATAR).Child;
                if(child != null && CurrentUser != null)
                {
                    CurrentUser.Children.Add(child.ChildID, child);
                    DBManager.Instance.UpdateChild(child);
                }
                EmitChanges();
                return;
            }

            if (action is MK_USR_UPD_AVATAR)
            {
                // Saving an avatar turns cancelling back on, which the first-edit flow had turned
                // off.
                AvatarEditCanCancel = true;
                Child child = (action as MK_USR_UPD_AVATAR).Child;
                if (child != null && CurrentUser != null)
                {
                    DBManager.Instance.UpdateChild(child);
                }

                // When the save comes from the ChildAvatarEdit screen, the external content is
                // closed as well.
                if(RenderState == UserManagerRenderState.ChildAvatarEdit)
                {
                    ContentManager.CloseExternalContent();
                }

                EmitChanges();
                return;
            }

            if (action is MK_USR_DEL_AVATAR)
            {
                RenderState = UserManagerRenderState.AvatarList;
                Child child = (action as MK_USR_DEL_AVATAR).Child;
                // Deletion needs more than one child, so this branch never removes a user's last
                // child.
                if (child != null && CurrentUser != null && CurrentUser.Children.Count > 1)
                {
                    CurrentUser.Children.Remove(child.ChildID);
                    Debug.Log("Removing child on manager store");
                    DBManager.Instance.RemoveChild(child);

                    // If the deleted child was active, the first child yielded by enumerating the
                    // remaining ones becomes current; the loop exits after one pass.
                    if(CurrentChild == child)
                    {
                        foreach (KeyValuePair<int, Child> childPair in CurrentUser.Children)
                        {
                            CurrentChild = childPair.Value;
                            
                            UpdateCrashlyticsParentChildKeys();

                            break;
                        }
                    }
                }
                EmitChanges();

                return;
            }


            if (action is MK_USR_VIEW_AVATAREDITOR)
            {
                RenderState = UserManagerRenderState.AvatarEdit;
                ChildEdit = (action as MK_USR_VIEW_AVATAREDITOR).Child;

                // The list is fetched lazily with no failure handler; while RenderState is not
                // Synch, SetAvatarInfo emits directly instead of counting a sync step.
                if (AvatarList == null)
                {
                    new DataFetcher<List<AvatarInfo>>().Fetch(
                        ServiceManager.Instance.LinkList[APIEndpoint.AVATAR_LIST],
                        new AvatarParser(),
                        SetAvatarInfo,
                        null
                    );
                }
                EmitChanges();
                return;
            }

            if (action is MKUserDoLogin)
            {
                MKUserDoLogin doLogin = action as MKUserDoLogin;
                UserInfo userInfo = doLogin.UserInfo;
                AvatarSettings avatarSettings = doLogin.AvatarSettings;
                if (userInfo != null)
                {
                    // An existing local user with this email is updated; otherwise a new one is
                    // created from the server info.
                    User newUser = DBManager.Instance.GetUser(userInfo.email);
                    if (newUser == null)
                    {
                        newUser = User.CreateUser(userInfo);
                    }
                    else
                    {
                        newUser.UpdateUser(userInfo, false);
                    }
                    CurrentUser = newUser;
                    CurrentUser.UpdateChildren(avatarSettings);
                    // The child is resolved only after CurrentUser and its children are replaced,
                    // because GetLastChild reads CurrentUser.Children.
                    CurrentChild = GetLastChild();
                    UpdateCrashlyticsParentChildKeys();
                    // Remembers the email so GetLastActiveUser can restore this user at the next
                    // start.
                    DBManager.Instance.AddSetting(S_LASTUSER, newUser.Email);
                    if (CatalogStore.InstanceExists)
                    {
                        CatalogStore.Instance.ForceCatalogUpdate(true);
                    }

                    this.Log("Setting user default: " + newUser.Email);
                }

                // An account whose only child still has the placeholder name and lacks a birthday
                // or gender is sent to an avatar edit that cannot be cancelled.
                if (IsFirstChildInvalid())
                {
                    RenderState = UserManagerRenderState.Synch;
                    AvatarEditCanCancel = false;
                    ChildEdit = CurrentChild;
                    EmitChanges();
                    ProcessSync(UserManagerRenderState.AvatarEdit);
                    return;
                }

                EmitChanges();
                return;
            }

            if (action is MKUserDoLogout)
            {                
                // A single space replaces the saved email; GetLastActiveUser will look up a user
                // by that value at the next start.
                DBManager.Instance.AddSetting(S_LASTUSER, " ");
                CurrentUser = User.Default;
                CurrentChild = GetLastChild();
                UpdateCrashlyticsParentChildKeys();
                if (CatalogStore.InstanceExists)
                {
                    CatalogStore.Instance.ForceCatalogUpdate(true);
                }

                // open hub
                FluxDispatcher<MKDispatcher>.Instance.Dispatch(new MKOpenHub());
                return;
            }

            if (action is MK_USR_UPD_LOCALE)
            {
                Locale locale = (action as MK_USR_UPD_LOCALE).Locale;
                // The locale is set on the user in memory, but only signed-in users are written to
                // the database.
                CurrentUser.SetLocale(locale);
                if (!CurrentUser.IsGuest)
                {
                    DBManager.Instance.UpdateUser(CurrentUser);
                }

                EmitChanges();
                return;
            }

            if (action is MK_USR_SET_ACTIVE_CHILD)
            {
                int childId = (action as MK_USR_SET_ACTIVE_CHILD).ChildID;

                // The child is only switched and persisted when the ID differs, but
                // ActiveChildChanged is emitted either way; the ID must be a key of
                // CurrentUser.Children.
                if (childId != CurrentChild.ChildID)
                {
                    SetActiveChild(CurrentUser.Children[childId]);
                }
                
                EmitChanges(new ActiveChildChanged());
                return;
            }

            if (action is MK_USR_UPD_GUEST_COUNTRY)
            {
                string countryCode = (action as MK_USR_UPD_GUEST_COUNTRY).CountryCode;
                // Empty or null codes are ignored without emitting.
                if (!string.IsNullOrEmpty(countryCode))
                {                    
                    User.Default.SetCountryCode(countryCode);
                    EmitChanges(new UserCountryChangeEvent());
                }
                return;
            }

            if (action is MKAppRaterAccepted || action is MKAppRaterRejected)
            {
                // Accepting and rejecting set the same persisted flag, so either answer is
                // recorded and read back by Initialize.
                AppRaterAcceptedOrDismissed = true;
                DBManager.Instance.AddSetting(S_APP_RATER_ACCEPTED_OR_DISMISSED_DB_KEY, true);
                EmitChanges();
                return;
            }

            if (action is MKUserRegisterOpen)
            {
                RenderState = UserManagerRenderState.Synch;
                SyncResult = SyncResult.Loading;
                EmitChanges();
                ProcessSync(UserManagerRenderState.Register);
                return;
            }

            if (action is MKUserCountryChanged)
            {
                EmitChanges(new UserCountryChangeEvent());
                return;
            }

            if(action is MK_REASON_REGISTER_OPEN)
            {
                EmitChanges(new RTROpenEvent());
                return;
            }

            if(action is MK_USR_CHILD_AVATAR_CHANGE)
            {
                EmitChanges(new ChildAvatarChanged());
                return;
            }

            if(action is MK_USR_CLOSE_CHILD_AVATAR_EDIT)
            {
                // Closing the child avatar editor sets the render state to None rather than
                // returning to the avatar list.
                RenderState = UserManagerRenderState.None;
                EmitChanges();
                return;
            }

            if (action is MK_CHILD_REACHED_CATALOG_ITEM_COMPLETION_MILESTONE)
            {                
                var payload = ((MK_CHILD_REACHED_CATALOG_ITEM_COMPLETION_MILESTONE)action).Payload;
                ProcessChildReachedCatalogItemCompletionMilestone(payload.ItemId, payload.Progress);
                return;
            }

            if (action is MK_CHILD_REACHED_DRAWING_COMPLETION_MILESTONE)
            {
                var payload = ((MK_CHILD_REACHED_DRAWING_COMPLETION_MILESTONE)action).Payload;
                ProcessChildReachedDrawingProgress(payload.DrawingName, payload.ProgressReached);
                return;
            }

            if (action is ChildReachedCatalogItemProgress)
            {
                var reachedProgress = (ChildReachedCatalogItemProgress)action;

                var progressChange = ProcessChildReachedCatalogItemProgress(reachedProgress.ItemId, reachedProgress.ProgressStateReached);

                ProcessItemProgressChange(progressChange, reachedProgress.ItemId);

                return;
            }

            if (action is MKHubRefreshPortrait)
            {
                // The action object itself is re-emitted as an event, so it must also implement
                // IFluxEvent or the cast throws.
                EmitChanges((IFluxEvent)action);
                return;
            }
        }

        /// <summary>
        /// Emits Loading, then Success at once when the list is cached; otherwise fetches it
        /// through SetGuestAvatarInfo, which reports Success through the same event instead of the
        /// sync counter.
        /// </summary>
        private void UpdateAvatarList()
        {
            EmitChanges(new MKUserAvatarListStateChanged() { State = ProcessState.Loading});

            if (AvatarList == null)
            {
                new DataFetcher<List<AvatarInfo>>().Fetch(
                    ServiceManager.Instance.LinkList[APIEndpoint.AVATAR_LIST],
                    new AvatarParser(),
                    SetGuestAvatarInfo,
                    ((a) => {
                        // Besides the Failed list state, the shared SyncResult is marked Failed
                        // too.
                        SyncResult = SyncResult.Failed;
                        EmitChanges(new MKUserAvatarListStateChanged() { State = ProcessState.Failed });
                    })
                );
            }
            else
            {
                EmitChanges(new MKUserAvatarListStateChanged() { State = ProcessState.Success });
            }
        }

        private void ProcessItemProgressChange(CatalogItemProgressChange progressChange, string itemId)
        {
            // NoChange results are dropped; otherwise the save is pushed back by 3 seconds through
            // MonoBehaviour Invoke by method name, so five changes one second apart give one save
            // 3 seconds after the last. Analytics is told about every change.
            if (!progressChange.Equals(CatalogItemProgressChange.NoChange))
            {
                // Save progress on db if enough time has passed from the last save action which reset the delay
                CancelInvoke("SaveCurrentChildProgress");
                Invoke("SaveCurrentChildProgress", 3f);

                AnalyticsStore.Instance.NotifyItemProgressChanged(progressChange, itemId);
            }
        }

        /// <summary>
        /// Called only by name through Invoke, so renaming it means updating the string in
        /// ProcessItemProgressChange.
        /// </summary>
        private void SaveCurrentChildProgress()
        {
            CurrentChild.CurrentProgress.Save();
        }

        /// <summary>
        /// Progress only moves forward: a new state is stored only when it compares greater than
        /// the current one. Example: with the state already Opened, a second Opened action raises
        /// the open count to 2, the state is not greater, so OpenedMoreThanOnce is marked and
        /// reported once; later opens return NoChange.
        /// </summary>
        private CatalogItemProgressChange ProcessChildReachedCatalogItemProgress(string itemId, CatalogItemProgress.State newProgressState)
        {
            CatalogItemProgress itemProgress = CurrentChild.CurrentProgress.GetCatalogItemProgress(itemId);

            if (newProgressState == CatalogItemProgress.State.Opened)
            {
                // Counted before the comparison so the milestone check below sees this open.
                itemProgress.NumberOfTimesOpened++;
            }

            if (newProgressState > itemProgress.ProgressState)
            {
                CatalogItemProgress.State previousProgress = itemProgress.ProgressState;
                itemProgress.ProgressState = newProgressState;

                return new CatalogItemProgressChange(previousProgress, newProgressState);
            }
            else
            {
                if (itemProgress.IsMilestoneUnreached(CatalogItemProgress.Milestones.OpenedMoreThanOnce) && itemProgress.NumberOfTimesOpened > 1)
                {
                    itemProgress.MarkMilestoneAsReached(CatalogItemProgress.Milestones.OpenedMoreThanOnce);
                    return new CatalogItemProgressChange(CatalogItemProgress.Milestones.OpenedMoreThanOnce);
                }
            }

            return CatalogItemProgressChange.NoChange;
        }

        /// <summary>
        /// Finds the surprise tied to this catalog item, registering progress for it on first use,
        /// and awards stars from the completion fraction; items without a surprise are ignored.
        /// </summary>
        private void ProcessChildReachedCatalogItemCompletionMilestone(string itemId, float progress)
        {
            SurpriseContentLink relatedSurprise = SurpriseryStore.Instance.GetSurpriseLinkedToCatalogItem(itemId);
            if(relatedSurprise == null)
            {
                return;
            }
            SurpriseProgress surpriseProgress = CurrentChild.CurrentProgress.GetSurpriseProgress(relatedSurprise.SurpriseID) ??
                                                CurrentChild.CurrentProgress.RegisterSurprise(relatedSurprise.SurpriseID);

            ProcessSurpriseProgressReached(surpriseProgress, progress);
        }

        private void ProcessChildReachedDrawingProgress(string drawingName, DrawingProgress progress)
        {
            SurpriseContentLink relatedSurprise = SurpriseryStore.Instance.GetSurpriseLinkedToDrawing(drawingName);
            if (relatedSurprise == null)
            {
                return;
            }
            SurpriseProgress surpriseProgress = CurrentChild.CurrentProgress.GetSurpriseProgress(relatedSurprise.SurpriseID) ??
                                                CurrentChild.CurrentProgress.RegisterSurprise(relatedSurprise.SurpriseID);

            // Drawings report fixed fractions: 1.0 (three stars) for STARTED_DRAWING and 0.5 (two
            // stars) for any other value, using the thresholds in ProcessSurpriseProgressReached.
            float progressToNotify = 0.5f;

            if(progress == DrawingProgress.STARTED_DRAWING)
            {
                progressToNotify = 1f;
            }

            ProcessSurpriseProgressReached(surpriseProgress, progressToNotify);
        }

        /// <summary>
        /// Maps progress to a star tier: 0.6 or more asks for 3, from 0.3 up to 0.6 for 2, from 0.1
        /// up to 0.3 for 1, and below 0.1 for none. Example: 0.45 requests 2. Only the count
        /// UnlockStars returns is added to the child, so nothing is added when it returns 0.
        /// </summary>
        private void ProcessSurpriseProgressReached(SurpriseProgress surpriseProgress, float progress)
        {
            int starsRewarded = 0;
            if (progress >= 0.6f)
            {
                starsRewarded = surpriseProgress.UnlockStars(3);
            }
            else if (progress >= 0.3f)
            {
                starsRewarded = surpriseProgress.UnlockStars(2);
            }
            else if (progress >= 0.1f)
            {
                starsRewarded = surpriseProgress.UnlockStars(1);
            }

            if (starsRewarded > 0)
            {
                CurrentChild.CurrentProgress.AddStars(starsRewarded, "content progress");
            }
        }

        /// <summary>
        /// Counts one finished step; when the count equals the target, marks the sync OK and shows
        /// the stored screen. Guests go to Login unless the target is About or Register, so a guest
        /// asking for the avatar list lands on Login. Since the check is equality, calls past the
        /// target change nothing.
        /// </summary>
        private void FinishSync()
        {
            m_SyncCount++;
            Debug.LogError("Synch finished");
            if (m_SyncCount == m_SyncTarget)
            {
                SyncResult = SyncResult.OK;
                if (CurrentUser.IsGuest 
                    && m_SynchNextState != UserManagerRenderState.About
                    && m_SynchNextState != UserManagerRenderState.Register)
                {
                    RenderState = UserManagerRenderState.Login;
                }
                else
                {
                    RenderState = m_SynchNextState;
                }
                EmitChanges();
            }
        }

        /// <summary>
        /// Marks the sync failed without touching the counter or RenderState, so the view stays in
        /// Synch and shows the failure.
        /// </summary>
        private void FailedSync()
        {
            SyncResult = SyncResult.Failed;
            EmitChanges();
        }

        /// <summary>
        /// Called after CurrentUser or CurrentChild changes so the current parent and child IDs are
        /// logged through CrashlyticsThreadSafe.
        /// </summary>
        private void UpdateCrashlyticsParentChildKeys()
        {
            var parentId = CurrentUser.UserID;
            var childId = CurrentChild.ChildID;
            CrashlyticsThreadSafe.Log($"Current Parent -> {parentId}, current Child -> {childId}");
        }

        /// <summary>
        /// Returns null when no LastUser setting exists, otherwise whatever the database gives for
        /// the saved value; Initialize falls back to the default user on null.
        /// </summary>
        public User GetLastActiveUser()
        {
            Setting lastUserSetting = DBManager.Instance.GetSetting(S_LASTUSER);
            if (lastUserSetting != null)
            {
                return DBManager.Instance.GetUser(lastUserSetting.Value);
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Restores the saved child only when the setting exists, parses as an integer and names a
        /// child of CurrentUser; otherwise, for example after switching to a user without that ID,
        /// the user's first child is used.
        /// </summary>
        public Child GetLastChild()
        {
            Setting setting = DBManager.Instance.GetSetting(S_LASTCHILD);
            int lastId;
            if(setting != null
                && int.TryParse(setting.Value, out lastId)
                && CurrentUser.Children.ContainsKey(lastId))
            {
                return CurrentUser.Children[lastId];
            } else
            {
                return CurrentUser.GetFirstChild();
            }
        }

        ///////////////////
        //      Helper      //
        ///////////////////

        private void SetActiveChild(Child child)
        {
            // Persists the ID as a string under LastChild so GetLastChild restores this child at
            // the next start.
            CurrentChild = child;
            UpdateCrashlyticsParentChildKeys();
            DBManager.Instance.AddSetting(S_LASTCHILD, child.ChildID.ToString());
        }

        //////////////////
        //     Parsers     //
        //////////////////

        private void UserInfoCallback(IServiceRequest result)
        {
            Debug.LogError("UserInfoCallback: " + result.ResponseCode);
            //Fetch User Info
            if (result.ResponseCode == 200)
            {
                CurrentUser.UpdateUser(UserInfo.CreateFromJSON(result.Body), false);

                // Responses only count toward a sync while RenderState is Synch; a later reply
                // still updates the user but is not counted. The other three callbacks follow the
                // same rule.
                if (RenderState == UserManagerRenderState.Synch)
                {
                    FinishSync();
                }
            } else
            {
                if (RenderState == UserManagerRenderState.Synch)
                {
                    FailedSync();
                }
            }
        }

        private void AvatarCallback(IServiceRequest result)
        {
            Debug.LogError("AvatarCallback: " + result.ResponseCode);
            //Fetch Avatar list
            if (result.ResponseCode == 200)
            {
                AvatarSettings aSettings = AvatarSettings.CreateFromJSON(result.Body);
                CurrentUser.UpdateChildren(aSettings);

                if (RenderState == UserManagerRenderState.Synch)
                {
                    FinishSync();
                }
            }
            else
            {
                if (RenderState == UserManagerRenderState.Synch)
                {
                    FailedSync();
                }
            }
        }

        private void NotificationsCallback(IServiceRequest result)
        {
            Debug.LogError("NotificationsCallback: " + result.ResponseCode);
            if (result != null && result.ResponseCode == 200)
            {
                UserNotifications aSettings = UserNotifications.CreateFromJSON(result.Body);
                CurrentUser.UpdateNotifications(aSettings);

                if (RenderState == UserManagerRenderState.Synch)
                {
                    FinishSync();
                }
            }
            else
            {
                if (RenderState == UserManagerRenderState.Synch)
                {
                    FailedSync();
                }
            }
        }

        private void ChildSettingsCallback(IServiceRequest result)
        {
            Debug.LogError("ChildSettingsCallback: " + result.ResponseCode);
            if (result.ResponseCode == 200)
            {
                UserParentalSettings pSettings = UserParentalSettings.CreateFromJSON(result.Body);
                // Only hours_per_day from the parental time settings is applied to the user.
                CurrentUser.UpdateMaxChildTime(pSettings.time_settings.hours_per_day);

                if (RenderState == UserManagerRenderState.Synch)
                {
                    FinishSync();
                }
            }
            else
            {
                if (RenderState == UserManagerRenderState.Synch)
                {
                    FailedSync();
                }
            }
        }

        /// <summary>
        /// Keys HMAC-SHA1 with the ASCII key bytes, writes the 20-byte digest as lowercase
        /// two-digit hex (a byte of 10 becomes 0a) for 40 characters, then Base64-encodes those
        /// ASCII characters into a 56-character string.
        /// </summary>
        public static string ComputeHmac(string input, string key)
        {
            HMACSHA1 myhmacsha1 = new HMACSHA1(System.Text.Encoding.ASCII.GetBytes(key));

            MemoryStream stream = new MemoryStream(System.Text.Encoding.ASCII.GetBytes(input));
            byte[] hashValue = myhmacsha1.ComputeHash(stream);
            
            string hash = "";
            for (int i = 0; i < hashValue.Length; i++)
            {
                hash +=
                    System.Convert.ToString(hashValue[i], 16).PadLeft(2, '0');
            }

            return Convert.ToBase64String(System.Text.Encoding.ASCII.GetBytes(hash));
        }

        private void SetCountryList(IParse<List<Country>> parser)
        {
            // FirstCountry is taken before sorting, so it keeps the server's first entry; Sort
            // then orders by Country's own comparison.
            CountryList = parser.Result;
            FirstCountry = CountryList[0];
            CountryList.Sort();
            if (RenderState == UserManagerRenderState.Synch)
            {
                FinishSync();
            }
            else
            {
                EmitChanges();
            }
        }

        private void SetAvatarInfo(IParse<List<AvatarInfo>> parser)
        {
            AvatarList = parser.Result;
            if (RenderState == UserManagerRenderState.Synch)
            {
                FinishSync();
            }
            else
            {
                EmitChanges();
            }
        }

        /// <summary>
        /// Unlike SetAvatarInfo, never counts a sync step; it reports through the same list state
        /// event that UpdateAvatarList emits.
        /// </summary>
        private void SetGuestAvatarInfo(IParse<List<AvatarInfo>> parser)
        {
            AvatarList = parser.Result;

            EmitChanges(new MKUserAvatarListStateChanged() { State = ProcessState.Success});
        }

        /// <summary>
        /// True only for a signed-in user with exactly one child whose avatar name equals the
        /// localized default child name and whose birthday is 0 or less or whose gender is empty;
        /// guests and users with several children get false.
        /// </summary>
        public bool IsFirstChildInvalid()
        {
            if(CurrentUser != null 
                && !CurrentUser.IsGuest 
                && CurrentUser.Children.Count == 1 
                && CurrentChild.Avatar.Name.Equals(MKLanguageManager.Instance.GetTextValue("REGISTRATION_DEFAULT_CHILD_AVATAR_NAME")))
            {
                if(CurrentChild.Birthday <= 0 || string.IsNullOrEmpty(CurrentChild.Gender))
                {
                    return true;
                }
            }

            return false;
        }

        public void ChangeCountry(string countryCode)
        {
        }

        /// <summary>
        /// Capitalizes the first character and lower-cases the rest, so hELLO becomes Hello; text
        /// must have at least one character because text[0] is read unconditionally.
        /// </summary>
        public static string ToTitleCase(string text)
        {
            return Char.ToUpper(text[0]) + (text.Length > 1 ? text.Substring(1).ToLower() : String.Empty);
        }
    }
}
