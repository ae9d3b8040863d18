/*
 * Holds the signed-in or guest user, the active child, the avatar and country lists and the
 * current screen state, and changes them in response to dispatched actions. The singleton builds
 * itself once during type initialization. At that point it restores the last user and child from
 * the local settings database, counts the session and registers with the dispatcher, which then
 * calls OnDispatch. Sync actions start service calls and list downloads, and each successful
 * result calls FinishSync. When the count reaches the target, the store leaves Synch for the
 * requested screen. Observers hear of changes through EmitChanges, either as a plain notification
 * or as a specific event object.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Text;
using System.Security.Cryptography;
using System.IO;

using System;

using DG.Tweening;
using PeldaNor;

namespace Flux 
{
	public class UserManagerStore : FluxBaseStore 
	{
		/// <summary>
		/// These are keys into DBManager's settings: LastUser holds an email and LastChild holds a
		/// child ID as text, and both are read back at startup.
		/// </summary>
		private const string S_LASTUSER = "LastUser";
		private const string S_LASTCHILD = "LastChild";
		private const string S_APP_RATER_ACCEPTED_OR_DISMISSED_DB_KEY = "app_rater_accepted_or_dismissed";
		private const string S_NUMBER_OF_SESSIONS = "number_of_sessions";

		/// <summary>
		/// Navigation action held back while a section awaits confirmation; it is replayed when
		/// USR_SECTION_UNCHANGE arrives.
		/// </summary>
		FluxAction m_BeforeConfirmAction = null;

		/// <summary>
		/// Completed sync steps for the current sync; FinishSync compares this with m_SyncTarget
		/// for exact equality.
		/// </summary>
		int m_SyncCount = 0;

		int m_SyncTarget = 0;

		/// <summary>
		/// Screen to show when the current sync completes, subject to the guest rule in FinishSync.
		/// </summary>
		UserManagerRenderState m_SynchNextState;
            
        //------------------------------------------------------------------
        #region Singleton Members

        private static readonly UserManagerStore m_Instance = new UserManagerStore();
		/// <summary>
		/// Runs once during type initialization of the static field, so DBManager, InternetChecker
		/// and FluxDispatcher must already be usable then.
		/// </summary>
		private UserManagerStore() 
		{
			Initialize();
		}

		#endregion

		#region FluxStore members

		public override StoreType StoreType 
		{
			get 
			{
				return StoreType.USERMANAGER_STORE;
			}
		}

		public UserManagerRenderState RenderState {get; private set;}

		public User CurrentUser { get; private set; }

		public User DefaultUser { get; private set; }

		public Child CurrentChild { get; private set; }

		public List<AvatarInfo> AvatarList { get; private set; }

        

		/// <summary>
		/// Child opened in the avatar editor, taken from the USR_VIEW_AVATAREDITOR payload or from
		/// CurrentChild for the first edit after login.
		/// </summary>
		public Child ChildEdit { get; private set; }

	

		public List<Country> CountryList { get; private set; }

		public Country FirstCountry { get; private set; }

		public SectionStatus SectionStatus { get; private set; }

		/// <summary>
		/// Starts true and is false only during the forced first edit after login; USR_UPD_AVATAR
		/// sets it back to true.
		/// </summary>
		public bool AvatarEditCanCancel { get; private set; }

		public int NumberOfSessions { get; private set; }
		public bool AppRaterAcceptedOrDismissed { get; private set; }

		public int MaxChildTime { get; private set; }

		public SyncResult SyncResult { get; private set; }

		public static UserManagerStore Instance 
		{
			get 
			{
				return m_Instance;
			}
		}

		static void DisplayInfo()
		{
			Instance.Log(Instance.CurrentUser);
		}

		/// <summary>
		/// Returns true for every child; no check is made here.
		/// </summary>
		public bool CanWakaGameBePlayedByCurrentChild
		{
			get
			{
				return true;
			}
		}

		#endregion
		

		// Inicialmente consulta a base de dados local
		void Initialize()
		{
			DefaultUser = User.Default;
			// When GetLastActiveUser yields null, the guest default user is used instead.
			CurrentUser = GetLastActiveUser();
			
			if( CurrentUser == null )
			{
				CurrentUser = User.Default;
            }
			
			// This must come after the user is chosen, because GetLastChild looks the ID up in
			// CurrentUser's children.
			CurrentChild = GetLastChild();

            // The guest default user takes the detected country code only when one is known; an
            // empty code leaves it unchanged.
            if (!string.IsNullOrEmpty(InternetChecker.Instance.CountryCode))
            {

                User.Default.SetCountryCode(InternetChecker.Instance.CountryCode);
            }


            // This dereferences CurrentChild.Avatar, so startup expects the chosen user to yield a
            // child with an avatar.
            this.Log(
				"Child: " + 
				CurrentChild.Avatar.Name +
				" ID: " +
				CurrentChild.ChildID
			);
			FluxDispatcher.Instance.RegisterStore( this );
			AvatarEditCanCancel = true;

			// Session counter: it is read with a default of 0, incremented, and written back once
			// per store creation, so the first launch stores 1.
			NumberOfSessions = DBManager.Instance.GetSetting(S_NUMBER_OF_SESSIONS, 0);
			NumberOfSessions ++;
			DBManager.Instance.AddSetting(S_NUMBER_OF_SESSIONS, NumberOfSessions);
			AppRaterAcceptedOrDismissed = DBManager.Instance.GetSetting(S_APP_RATER_ACCEPTED_OR_DISMISSED_DB_KEY, false);
		}

		void DummyInitialize()
		{
			CurrentUser = User.CreateDummy();
			CurrentChild = GetLastChild();
			
			FluxDispatcher.Instance.RegisterStore( this );
			RenderState = UserManagerRenderState.AvatarList;
			EmitChanges();
		}

		
		/// <summary>
		/// A signed-in user needs 6 completions: four service callbacks plus the country list and
		/// the avatar list. A guest needs only the country list. A list that is already loaded
		/// counts at once through a direct FinishSync call. For example, a signed-in user with both
		/// lists cached reaches 2 here and finishes after the four callbacks.
		/// </summary>
		void ProcessSync(UserManagerRenderState nextState)
		{
			m_SynchNextState = nextState;

			var aCL = ServiceManager.Instance.LinkList[APIEndpoint.COUNTRY_LIST];
			// The country list URL template receives the locale and the country ID as its two
			// format arguments.
			var uRL = string.Format(aCL, CurrentUser.Locale.ToString(), CurrentUser.CountryID);
			
			if(!CurrentUser.IsGuest)
			{
				RenderState = UserManagerRenderState.Synch;
				m_SyncCount = 0;
				m_SyncTarget = 6;
				SyncResult = Flux.SyncResult.Loading;
				
				// INIT SYNC
				ServiceManager.Instance.GetUserInfoAsync(CurrentUser.Locale.ToString(), UserInfoCallback);
				ServiceManager.Instance.GetUserAvatarsAsync(CurrentUser.Locale.ToString(), AvatarCallback);
				ServiceManager.Instance.GetUserNotificationsAsync(CurrentUser.Locale.ToString(), NotificationsCallback);
                ServiceManager.Instance.GetChildSettingsAsync(CurrentUser.Locale.ToString(), ChildSettingsCallback);

                // A failed list fetch marks the sync Failed without touching the counter, so the
                // screen stays in Synch until a retry starts a new sync.
                if (CountryList == null)
				{
					new DataFetcher<List<Country>>().Fetch(
						uRL, 
						new CountryParser(),
						SetCountryList,
						(a)=>{ SyncResult = Flux.SyncResult.Failed; EmitChanges(); }
					);
				}
				else
				{
					FinishSync();
				}
				
				if (AvatarList == null)
				{
					new DataFetcher<List<AvatarInfo>>().Fetch(
						ServiceManager.Instance.LinkList[APIEndpoint.AVATAR_LIST],
						new AvatarParser(),
						SetAvatarInfo,
						(a)=>{ SyncResult = Flux.SyncResult.Failed; EmitChanges(); }
					);
				}
				else
				{
					FinishSync();
				}
			}
			else
			{
				RenderState = UserManagerRenderState.Synch;
				m_SyncCount = 0;
				m_SyncTarget = 1;
				SyncResult = Flux.SyncResult.Loading;
				
				if (CountryList == null)
				{
					new DataFetcher<List<Country>>().Fetch(
						uRL, 
						new CountryParser(),
						SetCountryList,
						(a)=>{ SyncResult = Flux.SyncResult.Failed; EmitChanges(); }
					);
				}
				else
				{
					FinishSync();
				}
			}
			// For a guest whose country list is cached, FinishSync has already switched screens
			// above, and this emit repeats the final state.
			EmitChanges();
		}

		/// <summary>
		/// Emits Loading first so the editor can show progress. It then emits Success at once if
		/// avatars are cached, or Success or Failed when the fetch ends. The sync counter is not
		/// involved.
		/// </summary>
		void OpenCatalogAvatarEdit()
		{
			OpenChildAvatarEditEvent eventArgs=new OpenChildAvatarEditEvent();
			eventArgs.State=ProcessState.Loading;
			EmitChanges(eventArgs);
			if (AvatarList == null) {
				new DataFetcher<List<AvatarInfo>>().Fetch (
					ServiceManager.Instance.LinkList [APIEndpoint.AVATAR_LIST],
					new AvatarParser (),
					SetGuestAvatarInfo,
					(a) => {
						SyncResult = Flux.SyncResult.Failed; 
						EmitChanges(new OpenChildAvatarEditEvent{State=ProcessState.Failed}); }
				);
			} else {
				eventArgs =new OpenChildAvatarEditEvent();
				eventArgs.State=ProcessState.Success;
				EmitChanges(eventArgs);
			}
		}

		//-------------------------------------------------------------
		// ACTION HANDLER
		//-------------------------------------------------------------
		public override void OnDispatch( FluxAction action ) 
		{
			// Single entry point for dispatched actions; most cases change state and then call
			// EmitChanges so observers redraw.
			this.Log("SurpriseryStore => ProcessAction() " + action.ActionType);
			switch (action.ActionType) 
			{
			case FluxActionType.OPEN_SETTINGS:
			case FluxActionType.USR_SYNC_DATA:
			case FluxActionType.USR_VIEW_LOGIN:
				// Synch and Loading are emitted before ProcessSync so the sync screen appears even
				// if the sync completes synchronously.
				RenderState = UserManagerRenderState.Synch;
				SyncResult = Flux.SyncResult.Loading;
				EmitChanges();
				ProcessSync(UserManagerRenderState.AvatarList);
				break;
			case FluxActionType.USR_OPEN_CHILD_AVATAR_EDIT:
				RenderState = UserManagerRenderState.CatalogAvatarEdit;
				OpenCatalogAvatarEdit();
				break;
			case FluxActionType.USR_VIEW_REGISTER:
				RenderState = UserManagerRenderState.Register;
				EmitChanges();
				break;
			case FluxActionType.USR_VIEW_AVATARS:
				// With unsaved changes, the action is parked and SectionStatus becomes
				// Confirmation so the UI can ask the user; USR_SECTION_UNCHANGE later replays it.
				// Settings, about and child settings use the same gate.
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
				break;
			case FluxActionType.USR_VIEW_SETTINGS:
				if(SectionStatus == SectionStatus.OK)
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
				break;
			case FluxActionType.USR_VIEW_CHILDAVATAREDITOR:
				RenderState = UserManagerRenderState.Synch;
				ProcessSync(UserManagerRenderState.ChildAvatarEdit);
				break;
			case FluxActionType.USR_VIEW_AVATARFIRSTEDIT:
				RenderState = UserManagerRenderState.Synch;
				AvatarEditCanCancel = false;
				ChildEdit = CurrentChild;
				EmitChanges();
				ProcessSync(UserManagerRenderState.AvatarEdit);
				break;
				
			case FluxActionType.USR_VIEW_ABOUT:
				if(SectionStatus == SectionStatus.OK)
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
				break;
			case FluxActionType.USR_VIEW_CHILDSETTINGS:
				if(SectionStatus == SectionStatus.OK)
				{
					RenderState = UserManagerRenderState.ChildSettings;
					EmitChanges();
				}
				else
				{
					m_BeforeConfirmAction = action;
					SectionStatus = SectionStatus.Confirmation;
					EmitChanges();
				}
				break;
			case FluxActionType.USR_SECTION_CHANGED:
				// Marks the open section as changed without emitting, so later navigation to a
				// gated screen is held for confirmation.
				SectionStatus = SectionStatus.Changed;
				break;
			case FluxActionType.USR_SECTION_UNCHANGE:
				SectionStatus = SectionStatus.OK;
				// The replay runs with status OK, so it passes its own gate, and the field is
				// cleared afterwards.
				if(m_BeforeConfirmAction!=null)
				{
					OnDispatch(m_BeforeConfirmAction);
					m_BeforeConfirmAction = null;
				}
				break;
			case FluxActionType.USR_CLOSE_EDIT:
				RenderState = UserManagerRenderState.AvatarList;
				EmitChanges();
				break;
			case FluxActionType.USR_ADD_AVATAR:
				RenderState = UserManagerRenderState.AvatarList;
				Child childNew = (Child)action.Payload;
				// A null payload or user still switches to AvatarList and emits; only the
				// dictionary and database updates are skipped.
				if (childNew!=null&&CurrentUser!=null) {
					CurrentUser.Children.Add
					(
						childNew.ChildID, 
						childNew
					);
					DBManager.Instance.UpdateChild (childNew);
				}
				EmitChanges();
				break;
			case FluxActionType.USR_UPD_AVATAR:
				AvatarEditCanCancel = true;
				Child upChild = (Child)action.Payload;
				if (upChild!=null&&CurrentUser!=null) {
					DBManager.Instance.UpdateChild(upChild);
				}
				// Saving from the catalog-launched editor returns the app to the catalog.
				if(RenderState == UserManagerRenderState.ChildAvatarEdit)
				{
					FluxDispatcher.Instance.Dispatch(new FluxAction(FluxActionType.OPEN_CATALOG, null));
				}
				EmitChanges();
				break;
			case FluxActionType.USR_DEL_AVATAR:
				RenderState = UserManagerRenderState.AvatarList;
				Child delChild = (Child)action.Payload;
				// Deletion only proceeds when more than one child exists, so a user always keeps
				// at least one child.
				if (delChild!=null&&CurrentUser!=null&&CurrentUser.Children.Count>1) {
					CurrentUser.Children.Remove(delChild.ChildID);
					Debug.Log("Removing child on manager store");
					DBManager.Instance.RemoveChild(delChild);
					// If the deleted child was active, the first child in enumeration order
					// becomes active; the LastChild setting is not rewritten here.
					if(CurrentChild == delChild)
					{
						foreach (KeyValuePair<int, Child> entry in CurrentUser.Children) {
						   	CurrentChild = entry.Value;
							break;
						}
					}
				}
				EmitChanges();
				break;
			case FluxActionType.USR_VIEW_AVATAREDITOR:
				RenderState = UserManagerRenderState.AvatarEdit;
				ChildEdit = (Child)action.Payload;
				// Unlike the sync path, this fetch has no failure handler. Because RenderState is
				// not Synch, SetAvatarInfo emits changes when the list arrives.
				if (AvatarList == null) {
					new DataFetcher<List<AvatarInfo>>().Fetch (
						ServiceManager.Instance.LinkList [APIEndpoint.AVATAR_LIST],
						new AvatarParser (),
						SetAvatarInfo
					);
				}
				EmitChanges();
				break;
			case FluxActionType.USR_DO_LOGIN:
				// The unboxing cast throws on a null payload or any other type than KeyValuePair
				// of UserInfo and AvatarSettings.
				var uInfoLogin = (KeyValuePair<UserInfo, AvatarSettings>)action.Payload;
				var uInfo = uInfoLogin.Key;
				var aSettings = uInfoLogin.Value;

				if (uInfo != null) 
				{
					// A user already stored under this email is updated in place; otherwise a new
					// user is built from the server info.
					var localUser = DBManager.Instance.GetUser(uInfo.email);
					if (localUser == null)
					{
						localUser = User.CreateUser(uInfo);
					}
					else
					{
						localUser.UpdateUser(uInfo);
					}
					CurrentUser = localUser;
					CurrentUser.UpdateChildren(aSettings);
					CurrentChild = GetLastChild();

					DBManager.Instance.AddSetting(S_LASTUSER, localUser.Email);
					this.Log("Setting user default: " + localUser.Email);
					
				}

				// A signed-in user whose single child still looks unedited is sent straight to the
				// first avatar edit, which disables cancel and syncs first.
				if (IsFirstChildInvalid())
				{
					goto case FluxActionType.USR_VIEW_AVATARFIRSTEDIT;
				}
				EmitChanges();
				break;
			case FluxActionType.USR_DO_LOGOUT:
				// LastUser is overwritten with a single space rather than removed; this case emits
				// nothing itself and relies on the OPEN_CATALOG dispatch.
				DBManager.Instance.AddSetting(S_LASTUSER, " ");
				CurrentUser = User.Default;	
				CurrentChild = GetLastChild();
				FluxDispatcher.Instance.Dispatch(new FluxAction(FluxActionType.OPEN_CATALOG, null));
				break;
			case FluxActionType.USR_UPD_LOCALE:
				Locale newLocale = (Locale)action.Payload;
				CurrentUser.SetLocale(newLocale);
				// A guest's locale change stays in memory; only a signed-in user is written to the
				// database.
				if (!CurrentUser.IsGuest)
				{
					DBManager.Instance.UpdateUser(CurrentUser);
				}
				EmitChanges();
				break;

			case FluxActionType.USR_SET_ACTIVE_CHILD:
				int newChild = (int)action.Payload;

				// The choice is persisted only when the ID differs, but ActiveChildChanged is
				// emitted in both cases.
				if (newChild != CurrentChild.ChildID)
				{
					SetActiveChild(CurrentUser.Children[newChild]);
				}

				EmitChanges(new ActiveChildChanged());
				break;

            case FluxActionType.USR_UPD_GUEST_COUNTRY:

                // Only the guest default user is updated, and no change is emitted.
                if (!string.IsNullOrEmpty(InternetChecker.Instance.CountryCode))
                {
                    User.Default.SetCountryCode(InternetChecker.Instance.CountryCode);
                }
                break;
			case FluxActionType.APP_RATER_ACCEPTED:
			case FluxActionType.APP_RATER_REJECTED:
				// Accepting and rejecting both set the same persistent flag.
				AppRaterAcceptedOrDismissed = true;
				DBManager.Instance.AddSetting(S_APP_RATER_ACCEPTED_OR_DISMISSED_DB_KEY, true);
				EmitChanges();
				break;
			case FluxActionType.OPEN_REGISTER:
				RenderState = UserManagerRenderState.Synch;
				SyncResult = Flux.SyncResult.Loading;
				EmitChanges();
				ProcessSync(UserManagerRenderState.Register);
				break;
			case FluxActionType.WAKABUBBLE_START:
				Child child = CurrentChild;
				// Stores today's date on the active child's progress without emitting a change.
				child.AProgress.SetLastDayWakaGamePlayed(DateTime.Today);
				break;
			case FluxActionType.USR_COUNTRY_CHANGED:
				EmitChanges (new UserCountryChangeEvent ());
				break;
			case FluxActionType.REASON_REGISTER_OPEN:
				EmitChanges (new RTROpenEvent ());
				break;
			case FluxActionType.USR_CHILD_AVATAR_CHANGE:
				EmitChanges (new ChildAvatarChanged ());
				break;
			case FluxActionType.USR_CLOSE_CHILD_AVATAR_EDIT:
				RenderState = UserManagerRenderState.None;
				EmitChanges ();
				break;
			}
		}
            
		/// <summary>
		/// Each call counts one finished step, and only the call that makes the count equal the
		/// target switches screens. A guest is sent to Login unless the target screen is About or
		/// Register.
		/// </summary>
		void FinishSync()
		{
			m_SyncCount ++;
			if (m_SyncCount == m_SyncTarget)
			{
				SyncResult = Flux.SyncResult.OK;
				if(CurrentUser.IsGuest && 
					m_SynchNextState != UserManagerRenderState.About &&
					m_SynchNextState!= UserManagerRenderState.Register)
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

		void FailedSync()
		{
			SyncResult = Flux.SyncResult.Failed;
			EmitChanges();
		}

		public User GetLastActiveUser()
		{
			// Returns null when no LastUser setting exists; otherwise it returns whatever
			// DBManager gives for that email.
			var setting = DBManager.Instance.GetSetting(S_LASTUSER);
			if (setting != null)
			{
				return DBManager.Instance.GetUser(setting.Value);
			}
			return null;
		}

		public Child GetLastChild()
		{
			// Falls back to CurrentUser's first child when the setting is missing, is not an
			// integer, or names a child this user lacks. For example, a stored 7 after switching
			// to a user without child 7 falls back.
			var setting = DBManager.Instance.GetSetting(S_LASTCHILD);
			int childID;
			if (setting != null && int.TryParse(setting.Value, out childID) && CurrentUser.Children.ContainsKey(childID))
			{
				return CurrentUser.Children[childID];
			}
			
			return CurrentUser.GetFirstChild();
		}

		void SetActiveChild(Child child)
		{
			CurrentChild = child;
			DBManager.Instance.AddSetting(S_LASTCHILD, child.ChildID.ToString());
		}

		// Callbacks
		void UserInfoCallback(IServiceRequest result) 
		{
			// Only status 200 counts as success. A result arriving after the store has left Synch
			// still updates the user, but it neither counts nor fails the sync; the other three
			// service callbacks follow the same rule.
			if(result.ResponseCode == 200)
			{
				CurrentUser.UpdateUser(UserInfo.CreateFromJSON(result.Body));
				
				if(RenderState == UserManagerRenderState.Synch)
				{
					FinishSync();
				}
			}
			else if(RenderState == UserManagerRenderState.Synch)
			{
				FailedSync();
			}
		}

		void AvatarCallback(IServiceRequest result) 
		{
			if(result.ResponseCode == 200)
			{

				var aSettings = AvatarSettings.CreateFromJSON(result.Body);
				CurrentUser.UpdateChildren(aSettings);
				if(RenderState == UserManagerRenderState.Synch)
				{
					FinishSync();
				}
			}
			else if(RenderState == UserManagerRenderState.Synch)
			{
				FailedSync();
			}
		}

		void NotificationsCallback(IServiceRequest result) 
		{
			if(result.ResponseCode == 200)
			{
				var uNote = UserNotifications.CreateFromJSON(result.Body);
				CurrentUser.UpdateNotifications(uNote);
				
				if(RenderState == UserManagerRenderState.Synch)
				{
					FinishSync();
				}
			}
			else if(RenderState == UserManagerRenderState.Synch)
			{
				FailedSync();
			}
		}

        void ChildSettingsCallback(IServiceRequest result)
        {
            if (result.ResponseCode == 200)
            {
                var cSettings = UserParentalSettings.CreateFromJSON(result.Body);
                // Only hours_per_day from the time settings is passed to the user.
                CurrentUser.UpdateMaxChildTime(cSettings.time_settings.hours_per_day);

                if (RenderState == UserManagerRenderState.Synch)
                {
                    FinishSync();
                }
            }
            else if (RenderState == UserManagerRenderState.Synch)
            {
                FailedSync();
            }
        }

        // HELPERS
        public static string ComputeHmac(string input, string key)
		{
			// Key and input are ASCII-encoded, so non-ASCII characters become question marks
			// before hashing.
			byte[] keyByte = Encoding.ASCII.GetBytes(key);
			HMACSHA1 hmacsha1 = new HMACSHA1(keyByte);
			byte[] messageBytes = Encoding.ASCII.GetBytes(input);
			MemoryStream stream = new MemoryStream(messageBytes);
			// The 20-byte HMAC-SHA1 digest becomes 40 lowercase hex characters. Those characters
			// are then Base64-encoded, giving a 56-character result rather than plain hex.
			byte[] hashmessage = hmacsha1.ComputeHash(stream);
			string hashStr = string.Empty;
			for (int i = 0; i < hashmessage.Length; i++)
			{
				hashStr += hashmessage[i].ToString("x2");
			}
			
			return Convert.ToBase64String(Encoding.ASCII.GetBytes(hashStr));
		}

		private void SetCountryList(IParse<List<Country>> parser)
		{
			// FirstCountry is read before sorting, so it keeps the first entry in the fetched
			// order; the parsed list must hold at least one country.
			CountryList = parser.Result;
			FirstCountry=CountryList[0];
			CountryList.Sort();
			// During a sync, the arrival counts as a step; outside a sync, observers are notified
			// directly.
			if(RenderState == UserManagerRenderState.Synch)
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
			if(RenderState == UserManagerRenderState.Synch)
			{
				FinishSync();
			}
			else
			{
				EmitChanges();
			}
		}

		private void SetGuestAvatarInfo(IParse<List<AvatarInfo>> parser)
		{
			// Serves the catalog editor path and reports through the editor event rather than the
			// sync counter.
			AvatarList = parser.Result;
			EmitChanges(new OpenChildAvatarEditEvent{State =ProcessState.Success});
		}

		public bool IsFirstChildInvalid()
		{
			// True only for a signed-in user with exactly one child whose avatar name equals the
			// localized default name and whose birthday is not positive or whose gender is empty.
			if (CurrentUser != null && !CurrentUser.IsGuest && CurrentUser.Children.Count == 1)
			{
				if (CurrentChild.Avatar.Name.Equals(MKLanguageManager.Instance.GetTextValue("REGISTRATION_DEFAULT_CHILD_AVATAR_NAME")) && 
					 (CurrentChild.Birthday <= 0 || string.IsNullOrEmpty(CurrentChild.Gender)))
				{
					return true;
				}
			}

			return false;
		}

		public void ChangeCountry(string countryCode)
		{
			
		}

        public static string ToTitleCase(string text)
        {
            // Needs a non-empty string: "hELLO" becomes "Hello", a single character is only
            // upper-cased, and an empty string throws when reading text[0].
            return char.ToUpper(text[0]) + (text.Length > 1 ? text.Substring(1).ToLower() : string.Empty);
        }
	}
}
