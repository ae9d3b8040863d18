/*
 * Turns actions dispatched through the app's Flux dispatcher into screen views and events for
 * Google Analytics and Piwik, plus a few Kochava events. On start, a coroutine waits for the
 * Navigation, ApplicationState and User stores, the ContentManager and, if one is assigned, the
 * Piwik tracker; it then sends the open-app event and sets IsReady. OnDispatch picks a screen or
 * event for each known action type. The string overloads of LogEventInternal and LogScreenInternal
 * fill one shared, cleared event or screen object with user and avatar dimensions, then hand it to
 * both back ends. Piwik dimension indices are translated from the Google Analytics ones through a
 * map built in the constructor. _CurrentScreen holds the last content screen path, and overlays
 * such as the app rater or parent gate log it again when they close.
 */
using UnityEngine;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using FluxUnity;
using KochavaUnity;
using SurpriseryRenderState = Flux.SurpriseryRenderState;



namespace PeldaNor
{

	/// <summary>
	/// A Flux store that owns no app state of its own; it only listens to dispatched actions and
	/// reports them to the analytics back ends.
	/// </summary>
	public class AnalyticsStore : FluxBaseMonoBehaviourPersistentStore<AnalyticsStore>
	{
		/// <summary>
		/// Google Analytics custom dimension indices. Every dimension key stored on an event or
		/// screen must be one of these, because the Piwik path looks each key up in the conversion
		/// map.
		/// </summary>
		static int GA_CUSTOM_DIMENSION_LOG_LOGGED_USER_INDEX = 9;
		static int GA_CUSTOM_DIMENSION_LOG_AVATAR_SEX_INDEX = 2;
		static int GA_CUSTOM_DIMENSION_LOG_AVATAR_AGE_INDEX = 3;
		static int GA_CUSTOM_DIMENSION_LOG_SURPRISE_ITEM_ID = 5;
		static int GA_CUSTOM_DIMENSION_QR_CODE_ID = 7;
		static int GA_CUSTOM_DIMENSION_SURPRISE_ID = 8;
		static int GA_CUSTOM_DIMENSION_CONTENT_TYPE = 10;
		static int GA_CUSTOM_DIMENSION_APP_VERSION = 11;


		/// <summary>
		/// Piwik custom dimension indices, each paired with the matching Google Analytics constant
		/// in the constructor's conversion map.
		/// </summary>
		static int PIWIK_CUSTOM_DIMENSION_LOG_LOGGED_USER_INDEX = 1;
		static int PIWIK_CUSTOM_DIMENSION_LOG_AVATAR_SEX_INDEX = 2;
		static int PIWIK_CUSTOM_DIMENSION_LOG_AVATAR_AGE_INDEX = 3;
		static int PIWIK_CUSTOM_DIMENSION_LOG_SURPRISE_ITEM_ID = 4;
		static int PIWIK_CUSTOM_DIMENSION_QR_CODE_ID = 5;
		static int PIWIK_CUSTOM_DIMENSION_SURPRISE_ID = 4;
		static int PIWIK_CUSTOM_DIMENSION_CONTENT_TYPE = 6;
		static int PIWIK_CUSTOM_DIMENSION_APP_VERSION = 7;


		/// <summary>
		/// Either tracker may be left unassigned; each back-end method returns early when its
		/// tracker is null, so the other one still receives data.
		/// </summary>
		public GoogleAnalyticsV3 googleAnalytics;
		public Piwik.PiwikTrackerBehaviour piwikTracker;

		/// <summary>
		/// Registers this store under the Tracking slot of the store enum, the same kind of id that
		/// StartStore polls for the other stores.
		/// </summary>
		override public int FluxStoreID
		{
			get
			{
				return (int)MKStore.Tracking;
			}
		}

		/// <summary>
		/// Actions reach OnDispatch through the app's shared dispatcher singleton.
		/// </summary>
		override public IFluxDispatcher Dispatcher
		{
			get { return MKDispatcher.Instance; }
		}

		/// <summary>
		/// Becomes true only after StartStore has waited for all its dependencies and sent the
		/// open-app event.
		/// </summary>
		public bool IsReady	{ get; private set; }
		/// <summary>
		/// Static, so the internet status event is sent at most once per app run, after the first
		/// content screen that is actually logged.
		/// </summary>
		static bool _isFirstScreenTrack = true;



		/// <summary>
		/// Maps a Google Analytics dimension index to its Piwik index; filled in the constructor
		/// and only read afterwards.
		/// </summary>
		readonly Dictionary<int, int> _gAtoPiwikCustomDimensionKeyConversion;

		/// <summary>
		/// Single event and screen objects reused for every hit so that no new one is allocated
		/// each time; callers must take them through the GetClean methods.
		/// </summary>
		readonly AnalyticsTrackEvent reusableTrackEvent;
		readonly AnalyticsTrackScreen _reusableTrackScreen;

		string _HubScreenName;

		/// <summary>
		/// Resets the shared event and returns that same instance, so values left by the previous
		/// hit (for example an old label or value) don't carry over. Any reference kept from an
		/// earlier call is wiped as well.
		/// </summary>
		AnalyticsTrackEvent GetCleanReusableEvent()
		{
			reusableTrackEvent.CustomDimensions.Clear();
			reusableTrackEvent.Action = null;
			reusableTrackEvent.Category = null;
			reusableTrackEvent.Label = null;
			reusableTrackEvent.Value = null;

			return reusableTrackEvent;
		}

		/// <summary>
		/// Resets the shared screen object in the same way: its dimensions are cleared and its name
		/// is set to null before it is reused.
		/// </summary>
		AnalyticsTrackScreen GetCleanReusableScreen()
		{
			_reusableTrackScreen.CustomDimensions.Clear();
			_reusableTrackScreen.ScreenName = null;

			return _reusableTrackScreen;
		}

		/// <summary>
		/// Tracking cannot start at once because it reads other stores and the ContentManager, so
		/// the work is moved into a coroutine that waits for them.
		/// </summary>
		protected override void Initialize()
		{
			StartCoroutine(StartStore());
		}

		/// <summary>
		/// Each loop yields one frame at a time until its dependency exists. The order matters: the
		/// user store must be up before TrackOpenApp reads the current user.
		/// </summary>
		IEnumerator StartStore()
		{
			while(MKDispatcher.Instance.GetStore((int)MKStore.Navigation) == null)
			{
				yield return null;
			}

			while(MKDispatcher.Instance.GetStore((int)MKStore.ApplicationState) == null)
			{
				yield return null;
			}

			while(MKDispatcher.Instance.GetStore((int)MKStore.User) == null)
			{
				yield return null;
			}

			// Checks HasInstance first so that Instance is not read before the ContentManager
			// exists.
			while(ContentManager.HasInstance == false || ContentManager.Instance.Initialized == false)
			{
				yield return null;
			}

			// The Piwik readiness wait is skipped when no tracker is assigned, so Google Analytics
			// alone doesn't block startup.
			if(piwikTracker != null)
			{
				while(!piwikTracker.Initied)
				{
					yield return null;
				}
			}

			// Seeds _CurrentScreen with the hub's default screen, e.g. "Hub" gives "/Hub", so
			// overlays that close before any content change still have a screen to return to.
			_CurrentScreen = "/" + ContentManager.Instance.ContentHubContentInfo.DefaultScreenName;

			TrackOpenApp ();

			// The five-minute timer in Update counts from this moment.
			initialTime = Time.time;

			IsReady = true;
		}

		/// <summary>
		/// Any reachability other than NotReachable, whether carrier data or local network, counts
		/// as opened with internet.
		/// </summary>
		void SendInternetStatusEvent()
		{

			if (Application.internetReachability != NetworkReachability.NotReachable) {

				LogEventInternal ("App", "Opened with internet", "");

			} else {

				LogEventInternal ("App", "Opened without internet", "");
			}
		}



		#region Loggings calls
		/// <summary>
		/// Time.time when startup finished, used by Update.
		/// </summary>
		float initialTime;
		/// <summary>
		/// Latches the five-minute event so it is sent only once per store instance.
		/// </summary>
		bool tracked5minutes;
		/// <summary>
		/// Latches the app version dimension so only the first screen hit of this store instance
		/// carries it.
		/// </summary>
		bool trackedAppVersion;

		/// <summary>
		/// Runs every frame until the five-minute event has fired; after that the check
		/// short-circuits on the flag.
		/// </summary>
		void Update()
		{

			if (tracked5minutes == false)
			{
				// For example, with initialTime 12.0 the event fires on the first frame where
				// Time.time passes 312.0.
				if (Time.time - initialTime > 300) // 5 minutes are 300 seconds
				{
					tracked5minutes = true;

					Track5MinuteEvent();
				}
			}
		}

		/// <summary>
		/// Sends the user id under the "5minutes" key to Kochava only.
		/// </summary>
		void Track5MinuteEvent()
		{
			string id = UserManagerStore.Instance.CurrentUser.UserID.ToString();
			LogEventKochava ("5minutes", id);
		}

		/// <summary>
		/// Exactly one branch runs for each action, and action types not listed are ignored.
		/// Overlay close actions (app rater, parent gate) log their event and then log
		/// _CurrentScreen again, so the analytics screen goes back to the content underneath.
		/// </summary>
		public override void OnDispatch (IFluxAction action)
		{
			
			// Built on every dispatch from the active content. With no active content the
			// null-conditional gives null and the result is just "/".
			string _ContentScreen = "/" + AppNavigationStore.Instance.ActiveContent?.DefaultScreenName;

			// The app rater and parent gate branches below log their event and then re-log
			// _CurrentScreen, marking the return to the content under the overlay.
			if (action is MKAppRaterAccepted) {

				LogEventInternal ("AppRater", "AcceptOption","");
				LogScreenInternal (_CurrentScreen);

			} else if (action is MKAppRaterRejected) {

				LogEventInternal ("AppRater", "RejectedOption","");				
				LogScreenInternal (_CurrentScreen);

			} else if (action is MKAppRaterLater) {

				LogEventInternal ("AppRater", "LaterOption","");				
				LogScreenInternal (_CurrentScreen);

			} else if (action is MKReasonDoRegister) {

				LogEventInternal ("ReasonToRegister","RegisterOption","");

			} else if (action is MKCancelReasonToRegister) {

				LogEventInternal ("ReasonToRegister","CancelOption","");

			} else if (action is MKParentGateOpen) {

				// An empty dimensions dictionary is passed in, so only the default user and avatar
				// dimensions are attached.
				LogScreenInternal (_ContentScreen + "/ParentGate", new Dictionary<int, string>());

			} else if (action is MKParentGateVerified) {

				LogEventInternal ("ParentGate","Verified","");
				LogScreenInternal (_CurrentScreen);

			} else if (action is MKParentGateCancel) {

				LogEventInternal ("ParentGate","CancelOption","");
				LogScreenInternal (_CurrentScreen);

			} else if (action is MKUserDoLogin) {

				TrackLogin ();

			} else if (action is MKUserDoLogout) {

				TackLogout ();

			} else if (action is MK_USR_SET_ACTIVE_CHILD) {

				TrackAvatarChange ();

			} else if (action is MK_USR_ADD_AVATAR) {

				TrackAddAvatar ();

			} else if (action is MK_USR_DEL_AVATAR) {

				TrackDeleteAvatar ();

			} else if (action is MKFinishedOpeningScene) {

				TrackContentChange ();

			} else if (action is MKServiceOpenened) {

				TrackServiceAccess ();

			} else if (action is MK_USR_CHANGE_SLEEP_TIME) {

				int time = ((MK_USR_CHANGE_SLEEP_TIME)action).SleepTime;
				TrackSleepTimeChange (time);

			} else if (action is MK_BUBBLE_GOALCOMPLETE) {

				TrackSurpriseGameEnd (((MK_BUBBLE_GOALCOMPLETE)action).GameType);

			} else if (action is MK_SUP_MINIGAME_ENDED) {

				TrackSurpriseGameEnd (((MK_SUP_MINIGAME_ENDED)action).GameType);

			} else if (action is MK_SLEEP_LOCK_DID_HIDE) {

				TrackSleepLockDidHide ();

			} else if (action is MK_SLEEP_LOCK_DID_SHOW) {

				TrackSleepLockDidShow ();

			} else if (action is MK_USR_VIEW_REGISTER) {

				RegisterDidStart ();

			} else if (action is MK_USR_DO_REGISTER) {

				RegisterDidFinish (((MK_USR_DO_REGISTER)action).UserID);

			} else if (action is MK_ANALYTICS_TRACK_EVENT) {

				// Only category, action, label and value of the supplied event are forwarded; any
				// custom dimensions it carries are not sent.
				TrackEvent ( ((MK_ANALYTICS_TRACK_EVENT)action).AnalyticsTrackEvent);

			} else if (action is MK_ANALYTICS_TRACK_SCREEN) {

                // Empty or null screen names are dropped rather than logged.
                string screen = ((MK_ANALYTICS_TRACK_SCREEN)action).Screen;

                if (string.IsNullOrEmpty(screen) == false)
                {
                    LogScreenInternal(screen);
                }
            }

            else if (action is MK_CHILD_STARS_GAINED) {
			
				// Star changes with no change object are ignored; otherwise the reason becomes the
				// label and the amount the event value.
				var change = (action as MK_CHILD_STARS_GAINED).AvatarStarChange;

				if (change != null) {

					LogEventInternal ("Stars", "earned", change.Reason, change.Amount);
				}

			} else if (action is MK_CHILD_STARS_USED) {
			
				var change = (action as MK_CHILD_STARS_USED).AvatarStarChange;

				if (change != null) {

					LogEventInternal ("Stars", "used", change.Reason, change.Amount);
				}

			}

			else if (action is TrackAnalyticsEventAction)
			{
				// Same path as MK_ANALYTICS_TRACK_EVENT: the custom dimensions of the supplied
				// event are not forwarded.
				var analyticsEvent = ((TrackAnalyticsEventAction)action).Event;
				TrackEvent(analyticsEvent);
			}
			else if (action is TrackAnalyticsScreenAction)
			{
				// The screen name is appended to _CurrentScreen, so it is logged relative to the
				// content currently open.
				TrackAnalyticsScreenAction trackScreen = (TrackAnalyticsScreenAction) action;
				TrackScreenInContent(trackScreen.ScreenName, trackScreen.Dimensions);
			}

			else if (action is MKHubPanelProcessNewState) {
			
				// States not listed in the switch return without logging anything.
				HubScreenState newState = ((MKHubPanelProcessNewState)action).NewState;

				switch (newState) {

				case HubScreenState.Catalog:
					// The breadcrumb is reversed and then appended in that order; e.g. "/Hub" with
					// reversed titles Animals, Dogs gives "/Hub/Animals/Dogs".
					List<CatalogContainer> currentCatalogBreadcrumb =  HubNavigatorStore.CurrentBreadcrumb.Reverse().ToList();
					CatalogContainer[] catalogs = currentCatalogBreadcrumb.ToArray ();

					string screenName = _ContentScreen;

					foreach (var catalogContainer in catalogs) {
					
						screenName = screenName + "/" + catalogContainer.EnglishTitle;
					}

					LogScreenInternal(screenName);
					break;

				case HubScreenState.AvatarPicker:
				case HubScreenState.AvatarEdit:
				case HubScreenState.NewContent:
				case HubScreenState.Waka:
				case HubScreenState.ReasonToRegister:
				case HubScreenState.AppRater:
				case HubScreenState.ParentalGate:
					// The enum name becomes the last path part, e.g. "/Hub/AvatarEdit".
					LogScreenInternal(_ContentScreen + "/" + newState.ToString());
					break;

				case HubScreenState.None:
					LogScreenInternal(_ContentScreen);
					break;

				// Returning here ends OnDispatch, which is the same as breaking, because nothing
				// follows the if-chain.
				default:
						return;
				}


			
			} else if (action is MKDownloadChange) {
			
				// A download start is logged as its own screen, e.g. "/Hub/Download/ItemName"; a
				// success or an error both go back to the content screen, and other states log
				// nothing.
				MKDownloadChange change = (MKDownloadChange)action;

				if (change.State == MKDownloadChange.DownloadState.Started) {
				
					LogScreenInternal (_ContentScreen + "/" + HubScreenState.Download.ToString() + "/" + change.ItemName);

				} else if (change.State == MKDownloadChange.DownloadState.FinishedWithSuccess || change.State == MKDownloadChange.DownloadState.FinishedWithError) {
				
					LogScreenInternal (_ContentScreen);
				}
				
			} else if (action is MKReceivedDeepLinkCode) {
			
				// Logs the deep-link code as the label of a single event.
				var reqAction = (MKReceivedDeepLinkCode)action;

				string code = reqAction.Code;

				LogEventInternal("DeepLink", "App Already Installed", "QRCode -> " + code);
			}
		}

		void RegisterDidStart()
		{
			LogEventInternal("User", "Register", "Start");
		}

		/// <summary>
		/// The same user id that Google Analytics sees as "Finished" is also sent to Kochava as
		/// "registration".
		/// </summary>
		void RegisterDidFinish(string userID)
		{
			LogEventInternal("User", "Register", "Finished");
			LogEventKochava ("registration", userID);
		}

		/// <summary>
		/// Sends only the Kochava open-app event; nothing goes to Google Analytics or Piwik.
		/// </summary>
		private void TrackOpenApp()
		{
			string id = UserManagerStore.Instance.CurrentUser.UserID.ToString();
			LogEventKochava ("openApp", id);
		}

		/// <summary>
		/// Passes the key and value straight to the Kochava tracker, with no user or avatar
		/// dimensions.
		/// </summary>
		void LogEventKochava(string key, string value)
		{
			Tracker.SendEvent (key, value);
		}

		/// <summary>
		/// Unlike the string overload of LogEventInternal, this sets the logged-user dimension to
		/// "true" outright and reads gender and age without checking AreSexAndAgeDefined.
		/// </summary>
		private void TrackLogin()
		{
			Child child = UserManagerStore.Instance.CurrentChild;

			// The chained setters act on the shared event returned by GetCleanReusableEvent, and
			// the finished object goes straight to both back ends.
			LogEventInternal(
				GetCleanReusableEvent()
				.SetEventCategory("User")
				.SetEventAction("Login")
				.SetCustomDimension(GA_CUSTOM_DIMENSION_LOG_LOGGED_USER_INDEX, "true")
				.SetCustomDimension(GA_CUSTOM_DIMENSION_LOG_AVATAR_SEX_INDEX, child.Gender)
				.SetCustomDimension(GA_CUSTOM_DIMENSION_LOG_AVATAR_AGE_INDEX, AgeGroup(child.Age)));
			
			// A login also sends the Kochava "openApp" event with the now-current user id.
			string id = UserManagerStore.Instance.CurrentUser.UserID.ToString();
			LogEventKochava ("openApp", id);
		}

		/// <summary>
		/// The age is sent as is, e.g. 7 gives "7"; no banding is applied.
		/// </summary>
		string AgeGroup(int age)
		{
			return age.ToString();
		}

		private void TackLogout()
		{
			LogEventInternal("User", "Logout", null);
		}

		private void TrackAvatarChange()
		{
			LogEventInternal("Avatar", "Change", null);
		}

		private void TrackAddAvatar()
		{
			LogEventInternal("Avatar", "Add", null);
		}

		private void TrackDeleteAvatar()
		{
			LogEventInternal("Avatar", "Delete", null);
		}

		/// <summary>
		/// Reads the fields into arguments before the string overload clears the shared event, so
		/// this works even if ev is that shared instance.
		/// </summary>
		private void TrackEvent(AnalyticsTrackEvent ev)
		{
			LogEventInternal(ev.Category, ev.Action, ev.Label, ev.Value);
		}

		/// <summary>
		/// Logs a completion screen, e.g. "/Surprisery/Game/Memory/Complete", then two events with
		/// counts from the current child's progress.
		/// </summary>
		private void TrackSurpriseGameEnd(SurpriseryMiniGameType gameType)
		{
			LogScreenInternal("/Surprisery/Game/" + gameType.ToString() + "/Complete");

			ChildProgress progress = UserManagerStore.Instance.CurrentChild.CurrentProgress;

			// Sums the per-game play counters; e.g. 2 Arkanoid, 1 Bublezor, 0 Bucket and 3 Memory
			// give the label "6", sent with value 0.
			int totalCompleted = progress.ArkanoidPlayedGames + progress.BublezorPlayedGames + progress.BucketPlayedGames + progress.MemoryPlayedGames;

			LogEventInternal("Surprisery", "Completed Games", totalCompleted.ToString(), 0);
			LogEventInternal("Surprisery", "Unique completed Games", progress.UniquePlayedGames.ToString(), 0);
		}

		/// <summary>
		/// Every event from here carries the logged-user dimension as "true" or "false"; sex and
		/// age are added only when the child has both set. A null label or value is left unset
		/// rather than sent as empty.
		/// </summary>
		private void LogEventInternal(string category, string action, string label, int? value = null)
		{
			DebugLog("Logging event " + category + "." + action + "." + label);

			AnalyticsTrackEvent eventInfo = GetCleanReusableEvent();
			eventInfo.SetEventCategory(category);
			eventInfo.SetEventAction(action);

			// An empty string is still set as a label; only null skips it.
			if (label != null)
			{
				eventInfo.SetEventLabel(label);
			}

			// Guests get "false" and signed-in users "true", so this dimension is always present.
			if (UserManagerStore.Instance.CurrentUser.IsGuest == false)
			{
				eventInfo.SetCustomDimension(GA_CUSTOM_DIMENSION_LOG_LOGGED_USER_INDEX, "true");
			}
			else
			{
                eventInfo.SetCustomDimension(GA_CUSTOM_DIMENSION_LOG_LOGGED_USER_INDEX, "false");
            }

			Child child = UserManagerStore.Instance.CurrentChild;

			// Avatars without both sex and age send neither dimension.
			if (child.AreSexAndAgeDefined)
			{
				eventInfo.SetCustomDimension(GA_CUSTOM_DIMENSION_LOG_AVATAR_SEX_INDEX, child.Gender);
				eventInfo.SetCustomDimension(GA_CUSTOM_DIMENSION_LOG_AVATAR_AGE_INDEX, AgeGroup(child.Age));
			}
				
			if (value.HasValue)
			{
				eventInfo.SetEventValue(value.Value);
			}

			LogEventInternal(eventInfo);
		}

		/// <summary>
		/// Fans one event out to both back ends in a fixed order; each one skips itself when its
		/// tracker is missing.
		/// </summary>
		void LogEventInternal(AnalyticsTrackEvent trackEvent)
		{
			LogEventInGoogleAnalytics(trackEvent);
			LogEventInPiwik(trackEvent);
		}

		/// <summary>
		/// Builds a new hit and copies only the non-null fields onto it, so a missing label or
		/// value is left off the hit instead of being sent as null.
		/// </summary>
		void LogEventInGoogleAnalytics(AnalyticsTrackEvent trackEvent)
		{
			if (googleAnalytics == null)
			{
				return;
			}

			EventHitBuilder eventHitBuilder = new EventHitBuilder();
			
			if (trackEvent.Action != null)
			{
				eventHitBuilder = eventHitBuilder.SetEventAction(trackEvent.Action);
			}

			if (trackEvent.Category != null)
			{
				eventHitBuilder = eventHitBuilder.SetEventCategory(trackEvent.Category);
			}

			if (trackEvent.Label != null)
			{
				eventHitBuilder = eventHitBuilder.SetEventLabel(trackEvent.Label);
			}

			if (trackEvent.Value != null)
			{
				eventHitBuilder = eventHitBuilder.SetEventValue(trackEvent.Value.Value);
			}

			// Folds every custom dimension into the builder, keeping the builder each setter
			// returns.
			eventHitBuilder = trackEvent.CustomDimensions.Aggregate(eventHitBuilder, (current, dimension) => current.SetCustomDimension(dimension.Key, dimension.Value));

			googleAnalytics.LogEvent(eventHitBuilder);
		}

		/// <summary>
		/// Needs every dimension key to exist in the conversion map; a key missing from it makes
		/// the dictionary indexer throw KeyNotFoundException before the event is sent.
		/// </summary>
		void LogEventInPiwik(AnalyticsTrackEvent trackEvent)
		{
			if (piwikTracker == null)
			{
				return;
			}

			foreach (var customDimension in trackEvent.CustomDimensions)
			{
				// Translates the index, e.g. Google Analytics index 9 (logged user) becomes Piwik
				// index 1.
				int piwikCustomDimensionIndex = _gAtoPiwikCustomDimensionKeyConversion[customDimension.Key];

				piwikTracker.SetCustomDimension(piwikCustomDimensionIndex, customDimension.Value);
			}

			// Piwik needs every argument, so null text fields are sent as "" and a missing value
			// as 0.
			piwikTracker.SendEvent(trackEvent.Category ?? "", trackEvent.Action ?? "", trackEvent.Label ?? "", trackEvent.Value ?? 0);
		}

		/// <summary>
		/// Closing the sleep lock logs the screen that was open before it.
		/// </summary>
		private void TrackSleepLockDidHide()
		{
			LogScreenInternal(_CurrentScreen);
		}

		/// <summary>
		/// While the time limit lock is showing, the screen is logged under a fixed path.
		/// </summary>
		private void TrackSleepLockDidShow()
		{
			LogScreenInternal("/time_limit");
		}

		/// <summary>
		/// Does nothing when no service is active; otherwise the view name is logged with a leading
		/// slash.
		/// </summary>
		private void TrackServiceAccess()
		{
			if (AppNavigationStore.Instance.ActiveService != null)
			{
				string screenName = "/" + AppNavigationStore.Instance.ActiveService.ViewName;

				LogScreenInternal(screenName);
			}
		}

		/// <summary>
		/// The last content screen path. It is set at startup and on each content change and is
		/// re-logged when overlays close; TrackScreenInContent also uses it as the prefix.
		/// </summary>
		string _CurrentScreen;

		/// <summary>
		/// Rebuilds _CurrentScreen for the content that just finished opening, adds
		/// content-specific suffixes and dimensions, and logs it. Paths that end up empty or just
		/// "/" are not logged.
		/// </summary>
		private void TrackContentChange()
		{
			// Set before the null check, so with no active content _CurrentScreen becomes "/" and
			// the later returns leave it that way.
			_CurrentScreen = "/" + AppNavigationStore.Instance.ActiveContent?.DefaultScreenName;

			Dictionary<int, string> dimensions = new Dictionary<int, string>();

			ContentInfo active = AppNavigationStore.Instance.ActiveContent;

			if (active == null)
			{
				return;
			}

			// Only the Surprisery machine view gets extra detail; other Surprisery render states
			// keep the plain content path.
			if (active.ContentType == ContentType.Surprisery)
            {
                SurpriseryRenderState renderState = SurpriseryStore.Instance.RenderState;
                if (renderState == SurpriseryRenderState.MACHINE)
                {
                    SurpriseryStore.SurpriseUnlockSource source = SurpriseryStore.Instance.CurrentUnlockSource;

                    // A Daily unlock gives e.g. "/Surprisery/Machine/Surprise_unlock/Daily"; a QR
                    // unlock also attaches the code, if one is pending.
                    if (source == SurpriseryStore.SurpriseUnlockSource.Daily)
                    {
                        _CurrentScreen += "/Machine/Surprise_unlock/Daily";
                    }
                    else if (source == SurpriseryStore.SurpriseUnlockSource.QRCode)
                    {
                        _CurrentScreen += "/Machine/Surprise_unlock/QR";
                        string qrCode = SurpriseryStore.Instance.UnprocessedCodeToUnlock;
                        if (qrCode != null)
                        {
                            dimensions.Add(GA_CUSTOM_DIMENSION_QR_CODE_ID, qrCode);
                        }
                    }

                    // Added in the machine state whatever the unlock source; the key differs from
                    // the QR one, so Add does not collide.
                    dimensions.Add(GA_CUSTOM_DIMENSION_SURPRISE_ID, SurpriseryStore.Instance.ItemToUnlock.ToString());
                }

			}
			else if (active.ContentType == ContentType.Minigames)
			{

				// Minigames are tagged only when launched with Surprisery game parameters; other
				// payloads keep the plain path.
				if (active.Payload is PlaySurpriseryGameParameters)
				{
					PlaySurpriseryGameParameters obj = active.Payload as PlaySurpriseryGameParameters;
                    if(AppNavigationStore.Instance.PreviousContent != null)
                    {
                        // Prefixes the previous content's screen; e.g. previous "Surprisery",
                        // current "/Games" and type Bubble give "/Surprisery + /Games/Bubble".
                        _CurrentScreen = "/" + AppNavigationStore.Instance.PreviousContent.DefaultScreenName + " + " + _CurrentScreen;
                    }

					_CurrentScreen += "/" + obj.MiniGameType;
				}
			}
            else if (active.ContentType == ContentType.StoryPlayer)
            {
                // The story payload picks the path: a played story appends its title, while
                // creating or reading replaces the path with the story maker's default screen and
                // a "/Creating" or "/Reading" suffix.
                object obj = ContentManager.Instance.GetPayload(ContentType.StoryPlayer);
                if(obj is StoryPlayerParams)
                {
                    string title = (obj as StoryPlayerParams)?.EnglishTitle;
                    if(!string.IsNullOrEmpty(title))
                    {
                        _CurrentScreen = _CurrentScreen + "/" + title;
                    }
                    
                }

                else if(obj is CreateStory)
                {
                    // The whole path is replaced rather than appended, so the story player's own
                    // screen name does not appear.
                    _CurrentScreen = "/" + ContentManager.Instance.GetContentDefaultScreenName(ContentType.StoryMaker) + "/Creating";

                   
                }

                else if (obj is ReadCreatedStory)
                {
                    _CurrentScreen = "/" + ContentManager.Instance.GetContentDefaultScreenName(ContentType.StoryMaker) + "/Reading";


                }
            }

			// Also catches the "/" left when the content has no default screen name.
			if(string.IsNullOrEmpty(_CurrentScreen) || _CurrentScreen == "/")
			{
				return;
			}


			// Only these content types get a content-type dimension; every other type sends none.
			switch (active.ContentType)
			{
				case ContentType.StoryPlayer:
					dimensions.Add(GA_CUSTOM_DIMENSION_CONTENT_TYPE, "Story");
					break;
				case ContentType.AngryBirds:
				case ContentType.Emoji:
				case ContentType.IxraDor:
				case ContentType.Ralvovik:
                case ContentType.HotWheels:
                    dimensions.Add(GA_CUSTOM_DIMENSION_CONTENT_TYPE, "Other");
					break;
				default:
					break;
			}

			LogScreenInternal(_CurrentScreen, dimensions);

			// Placed after the first screen that is actually logged, so the static flag is not
			// used up by a content change that returned early.
			if (_isFirstScreenTrack)
			{
				_isFirstScreenTrack = false;
				SendInternetStatusEvent ();
			}

		}


		/// <summary>
		/// Only logs when a video service is active; other services or none return silently.
		/// </summary>
		public void TrackVideoOpen (string videoName, string videoCollection = null)
		{
			AppServiceInfo videoService = AppNavigationStore.Instance.ActiveService;

			if (videoService == null || videoService.ServiceType != AppServiceType.VideoService)
			{
				return;
			}
			
			// No leading slash is added here; e.g. view "Videos", collection "Cartoons", video
			// "Ep1" give "Videos/Cartoons/Ep1".
			string screenName = videoService.ViewName;

			if(videoCollection != null)
			{
				screenName = screenName + "/" + videoCollection;
			}

			screenName = screenName + "/" + videoName;

			Dictionary<int, string> dimensions = new Dictionary<int, string> ();
			dimensions.Add (GA_CUSTOM_DIMENSION_CONTENT_TYPE, "Video");
			LogScreenInternal (screenName, dimensions);
		}

		/// <summary>
		/// Joins the name onto the current content path; e.g. "/Stories" and "Page2" give
		/// "/Stories/Page2".
		/// </summary>
		void TrackScreenInContent(string screenName, Dictionary<int, string> customDimensions)
		{
			string fullScreenName = _CurrentScreen + "/" + screenName;

			if (string.IsNullOrEmpty(fullScreenName))
			{
				return;
			}

			// A null dimension set is replaced with an empty one, so only the default dimensions
			// are sent.
			if(customDimensions == null)
			{
				customDimensions = new Dictionary<int, string>();
			}

			LogScreenInternal(fullScreenName, customDimensions);
		}

		/// <summary>
		/// Turns a catalog item's state or milestone change into a content-quality event with the
		/// item's English title as label. Unknown items and other change types send nothing.
		/// </summary>
		public void NotifyItemProgressChanged(CatalogItemProgressChange progressChange, string itemId)
		{
			ICatalogItem item = CatalogStore.Instance.GetCatalogItemById(itemId);

			string category = "";
			string action = "";
			string label = "";

			// A missing item is reported to Crashlytics and no event is sent.
			if (item == null)
			{
				CrashlyticsThreadSafe.LogError("Catalog item with id " + itemId + " could not be found!");
				return;
			}

			if (progressChange.Type == CatalogItemProgressChange.ChangeType.NewStateReached)
			{
				var oldState = progressChange.OldState;
				var newState = progressChange.NewState;

				// Relies on the state enum's order: an item that goes straight from NotViewed to
				// StartedDownloading or later is reported as VIEW, so the first view is still
				// counted.
				if(newState >= CatalogItemProgress.State.StartedDownloading && oldState == CatalogItemProgress.State.NotViewed)
				{
					category = GetEventCategory(item);
					action = GetEventAction(CatalogItemProgress.State.Viewed);
					label = item.EnglishTitle;
				}
				else
				{
					category = GetEventCategory(item);
					action = GetEventAction(newState);
					label = item.EnglishTitle;
				}
				
				// A new event object is built here, not the shared one; TrackEvent forwards its
				// category, action and label.
				TrackEvent(new AnalyticsTrackEvent()
				{
					Category = category,
					Action = action,
					Label = label
				});
			}
			else if (progressChange.Type == CatalogItemProgressChange.ChangeType.MilestoneReached)
			{
				var milestone = progressChange.MilestoneReached;

				category = GetEventCategory(item);
				action = GetEventAction(milestone);
				label = item.EnglishTitle;
				
				TrackEvent(new AnalyticsTrackEvent()
				{
					Category = category,
					Action = action,
					Label = label
				});
			}
		}

		/// <summary>
		/// Maps the three reported states to fixed action names; every other state becomes "OTHER".
		/// </summary>
		string GetEventAction(CatalogItemProgress.State state)
		{
			if(state == CatalogItemProgress.State.Viewed)
			{
				return "VIEW";
			}
			else if(state == CatalogItemProgress.State.StartedDownloading)
			{
				return "START_DOWNLOAD";
			}
			else if(state == CatalogItemProgress.State.Opened)
			{
				return "OPEN";
			}

			return "OTHER";
		}

		/// <summary>
		/// Flag test: "OPENED_MORE_THAN_ONCE" wins whenever that bit is set, whatever other bits
		/// are set too.
		/// </summary>
		string GetEventAction(CatalogItemProgress.Milestones milestones)
		{
			if ((milestones & CatalogItemProgress.Milestones.OpenedMoreThanOnce) != 0)
			{
				return "OPENED_MORE_THAN_ONCE";
			}

			return "OTHER";
		}

		/// <summary>
		/// Videos and the listed content types get a category; anything else, including content
		/// whose type can't be resolved, gets an empty category.
		/// </summary>
		string GetEventCategory(ICatalogItem item)
		{
			if (item is CatalogVideo)
			{
				return "Content Quality - Video";
			}
			else if(item is CatalogContent)
			{
				CatalogContent content = (CatalogContent) item;

				ContentType? contentType = ContentManager.Instance.GetContentType(content.ContentID);

				if(contentType.HasValue)
				{
					switch (contentType.Value)
					{
						case ContentType.StoryMaker:
						case ContentType.AngryBirds:
						case ContentType.Emoji:
						case ContentType.IxraDor:
						case ContentType.Ralvovik:
						case ContentType.HotWheels:
						case ContentType.EmojiMusic:
							return "Content Quality - Other";
					}
				}
			}

			// The empty category is still sent; the Piwik path sends it as is.
			return string.Empty;
		}

		/// <summary>
		/// Every screen carries the logged-user dimension, sex and age when both are defined, and
		/// the app version on this instance's first screen only. Caller dimensions are applied
		/// last.
		/// </summary>
		void LogScreenInternal(string screenTitle, Dictionary<int, string> customDimensions = null)
		{
			DebugLog("Logging screen " + screenTitle);

			AnalyticsTrackScreen screenEvent = GetCleanReusableScreen();
			screenEvent.ScreenName = screenTitle;

			User currentUser = UserManagerStore.Instance.CurrentUser;

			// Only the first screen hit after startup carries the app version dimension.
			if (trackedAppVersion == false)
			{
				Debug.LogError("TRACKING APP VERSION " + Application.version);
				screenEvent.SetCustomDimension(GA_CUSTOM_DIMENSION_APP_VERSION, Application.version);
				trackedAppVersion = true;
			}

			screenEvent.SetCustomDimension(GA_CUSTOM_DIMENSION_LOG_LOGGED_USER_INDEX, currentUser.IsGuest == false ? "true" : "false");

			Child child = UserManagerStore.Instance.CurrentChild;

			if (child.AreSexAndAgeDefined)
			{
				screenEvent.SetCustomDimension(GA_CUSTOM_DIMENSION_LOG_AVATAR_SEX_INDEX, child.Gender);
				screenEvent.SetCustomDimension(GA_CUSTOM_DIMENSION_LOG_AVATAR_AGE_INDEX, AgeGroup(child.Age));
			}

			CrashlyticsThreadSafe.Log("Current screen : " + screenEvent.ScreenName);
			// Caller dimensions are set after the defaults, so one with the same key is set last.
			if (customDimensions != null)
			{
				foreach (int key in customDimensions.Keys)
				{
					string val = customDimensions[key];
					screenEvent.SetCustomDimension(key, val);
				}
			}

			LogScreenInternal(screenEvent);
		}

		/// <summary>
		/// Sends the finished screen to Google Analytics first and then to Piwik.
		/// </summary>
		void LogScreenInternal(AnalyticsTrackScreen screenEvent)
		{
			LogScreenInGoogleAnalytics(screenEvent);
			LogScreenInPiwik(screenEvent);
		}

		/// <summary>
		/// Screen names go to Google Analytics as is, with each custom dimension added to the
		/// app-view hit.
		/// </summary>
		void LogScreenInGoogleAnalytics(AnalyticsTrackScreen trackEvent)
		{
			if (googleAnalytics == null)
			{
				return;
			}

            AppViewHitBuilder eventHitBuilder = new AppViewHitBuilder().SetScreenName(trackEvent.ScreenName);

            
			foreach (var customDimension in trackEvent.CustomDimensions)
			{
                eventHitBuilder.SetCustomDimension(customDimension.Key, customDimension.Value);
			}
			
            googleAnalytics.LogScreen(eventHitBuilder);
		}

		/// <summary>
		/// As with events, every dimension key must be in the conversion map or the lookup throws
		/// before the page is sent.
		/// </summary>
		void LogScreenInPiwik(AnalyticsTrackScreen trackEvent)
		{
			if (piwikTracker == null)
			{
				return;
			}

			foreach (var customDimension in trackEvent.CustomDimensions)
			{
				// E.g. the content-type index 10 becomes Piwik index 6.
				int piwikCustomDimensionIndex = _gAtoPiwikCustomDimensionKeyConversion[customDimension.Key];

				piwikTracker.SetCustomDimension(piwikCustomDimensionIndex, customDimension.Value);
			}

            piwikTracker.SendPage(trackEvent.ScreenName);
		}

		/// <summary>
		/// Has an empty body, so the messages built by callers are never output.
		/// </summary>
		void DebugLog(string message)
		{
		}

		/// <summary>
		/// The new time limit is sent as the event value, e.g. 30 gives value 30.
		/// </summary>
		private void TrackSleepTimeChange(int newTime)
		{
			LogEventInternal("Parent", "Settings", "Change time limit", newTime);
		}

		#endregion // Loggings calls

		/// <summary>
		/// Runs before Initialize. It fills the conversion map and creates the shared event and
		/// screen objects that every later hit uses.
		/// </summary>
		public AnalyticsStore()
		{
			#region GoogleAnalytics -> Piwik Conversion Initialization
			// Each Google Analytics index constant gets one entry; Add would throw if two Google
			// Analytics constants had the same value.
			_gAtoPiwikCustomDimensionKeyConversion = new Dictionary<int, int>();
			_gAtoPiwikCustomDimensionKeyConversion.Add(GA_CUSTOM_DIMENSION_LOG_LOGGED_USER_INDEX, PIWIK_CUSTOM_DIMENSION_LOG_LOGGED_USER_INDEX);
			_gAtoPiwikCustomDimensionKeyConversion.Add(GA_CUSTOM_DIMENSION_LOG_AVATAR_SEX_INDEX, PIWIK_CUSTOM_DIMENSION_LOG_AVATAR_SEX_INDEX);
			_gAtoPiwikCustomDimensionKeyConversion.Add(GA_CUSTOM_DIMENSION_LOG_AVATAR_AGE_INDEX, PIWIK_CUSTOM_DIMENSION_LOG_AVATAR_AGE_INDEX);
			_gAtoPiwikCustomDimensionKeyConversion.Add(GA_CUSTOM_DIMENSION_LOG_SURPRISE_ITEM_ID, PIWIK_CUSTOM_DIMENSION_LOG_SURPRISE_ITEM_ID);
			_gAtoPiwikCustomDimensionKeyConversion.Add(GA_CUSTOM_DIMENSION_QR_CODE_ID, PIWIK_CUSTOM_DIMENSION_QR_CODE_ID);
			_gAtoPiwikCustomDimensionKeyConversion.Add(GA_CUSTOM_DIMENSION_SURPRISE_ID, PIWIK_CUSTOM_DIMENSION_SURPRISE_ID);
			_gAtoPiwikCustomDimensionKeyConversion.Add(GA_CUSTOM_DIMENSION_CONTENT_TYPE, PIWIK_CUSTOM_DIMENSION_CONTENT_TYPE);
            _gAtoPiwikCustomDimensionKeyConversion.Add(GA_CUSTOM_DIMENSION_APP_VERSION, PIWIK_CUSTOM_DIMENSION_APP_VERSION);

            #endregion

            // Created once here and then only cleared, never replaced, so the readonly fields
            // always point to the same two objects.
            reusableTrackEvent = new AnalyticsTrackEvent();
			_reusableTrackScreen = new AnalyticsTrackScreen();
		}
	}
}
