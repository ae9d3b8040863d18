/*
 * Drives the avatar edit screen for a child profile. As an observer of UserManagerStore, it shows
 * its placeholder only in the AvatarEdit or ChildAvatarEdit render states. It then loads the child
 * being edited, or a new one, into the name, gender, birthday and avatar-picker widgets, and keeps
 * the edits in m_Gender and m_Birthday until they are applied. ApplyChanges validates the input,
 * builds an update JSON and runs a coroutine that locks the screen and calls the creation and/or
 * update service; on success the edits are copied into the Child and events are dispatched. The
 * gender and birthday pickers come from the shared MessageBox and report back through callbacks.
 */
using System;
using System.Collections;
using System.Text.RegularExpressions;
using FluxUnity;
using UserManagerRenderState = Flux.UserManagerRenderState;
using UnityEngine;
using UnityEngine.UI;

namespace PeldaNor
{
	public class AvatarEditRenderer : FluxBaseRenderer
	{
		public InputScreenSlider InputScreenSlider;

		public GameObject Placeholder;
		public RectTransform Root;
		public AvatarListScroller AvatarScroller;
		public InputField NameField;
		public Text GenderField;
		public Text BirthdayField;
		public Button CancelButton;
		public Text Title;
		public Text Warning;
		public Text NameText;
		public Animator NameAnimator;
		public Animator BirthdayAnimator;
		public Animator GenderAnimator;

		/// <summary>
		/// Guards OnDestroy so the store observer is removed at most once.
		/// </summary>
		bool m_Uregistered;
		/// <summary>
		/// Child shown on screen; reassigned on every Refresh in an edit state and changed by
		/// UpdateChild only after a successful service call.
		/// </summary>
		Child m_Child;
		/// <summary>
		/// True when Refresh built a fresh Child because the store had no ChildEdit; ApplyChanges
		/// then chooses creation instead of update.
		/// </summary>
		bool m_NewChild;
		/// <summary>
		/// Pending gender code: "M", "F", empty after the picker's NONE, or whatever the child
		/// held; compared case-insensitively everywhere.
		/// </summary>
		string m_Gender;
		/// <summary>
		/// Pending birthday as an EpochConverter value; zero or less means not set, and
		/// ApplyChanges then substitutes a default.
		/// </summary>
		int m_Birthday;
		/// <summary>
		/// Set once the screen view is tracked and cleared when the store leaves the edit states,
		/// so each visit logs one analytics event.
		/// </summary>
		private bool _LastLoged;

		private void Start()
		{
			FluxBaseMonoBehaviourStore<UserManagerStore>.Instance.RegisterObserver (this);
			// These defaults are overwritten from the child on each Refresh in an edit state.
			m_Gender = "NotDefined";
			m_Birthday = 0;
		}

		private void Update()
		{
			// Escape acts as the back button only while one of this screen's two render states is
			// current.
			if (Input.GetKeyDown (KeyCode.Escape))
			{
				if (FluxBaseMonoBehaviourStore<UserManagerStore>.Instance.RenderState == UserManagerRenderState.AvatarEdit ||
					FluxBaseMonoBehaviourStore<UserManagerStore>.Instance.RenderState == UserManagerRenderState.ChildAvatarEdit)
				{
					ProcessBackButton ();
				}
			}
		}

		public void OnNameChanged(string value)
		{
			// Mirrors the raw input into the NameText label through TextHelper.SetText.
			string tValue = TextHelper.SetText(value);
            NameText.text = tValue;
        }

		/// <summary>
		/// Called by the store on each change; hides the screen outside the edit states, otherwise
		/// rebuilds every field from the selected child.
		/// </summary>
		public override void Refresh (IFluxEvent refreshEvent)
		{
			UserManagerStore s = FluxBaseMonoBehaviourStore<UserManagerStore>.Instance;
			if (s.RenderState != UserManagerRenderState.AvatarEdit &&
				s.RenderState != UserManagerRenderState.ChildAvatarEdit)
			{
				// Leaving the screen re-arms LogScreen for the next visit.
				_LastLoged = false;
				Placeholder.SetActive (false);
				return;
			}

			// Guests are sent to the hub instead of seeing the editor.
			if (FluxBaseMonoBehaviourStore<UserManagerStore>.Instance.CurrentUser != null && FluxBaseMonoBehaviourStore<UserManagerStore>.Instance.CurrentUser.IsGuest) {
				FluxDispatcher<MKDispatcher>.Instance.Dispatch (new MKOpenHub ());
				return;
			}

			LogScreen ();
			
			// Fields are cleared first so values from a previous child never linger when the next
			// child lacks them.
			GenderField.text = "";
			NameField.text = "";
			BirthdayField.text = "";

            // ChildAvatarEdit edits the current child; AvatarEdit edits the store's ChildEdit, or
            // a new Child built from CurrentUser when none is set.
            if (s.RenderState == UserManagerRenderState.ChildAvatarEdit)
            {
                m_Child = s.CurrentChild;
                m_NewChild = false;
            }
            else
            {
				m_Child = s.ChildEdit;
				m_NewChild = false;
				if (m_Child == null)
				{
					m_NewChild = true;
					m_Child = new Child(s.CurrentUser);
				}
			}

			CancelButton.interactable = s.AvatarEditCanCancel;
			// For an invalid first child the cancel button is hidden, and stars (with 30 added),
			// unlocked avatars, images, gender and birthday are copied from the default user's
			// child data and saved before display.
			if (FluxBaseMonoBehaviourStore<UserManagerStore>.Instance.IsFirstChildInvalid ())
			{
				CancelButton.gameObject.SetActive (false);
				Debug.LogError ("Adding starts to new child");
				m_Child.CurrentProgress.OverrideStars (30 + s.DefaultUser.Children [-1].CurrentProgress.CurrentStarCount);
				m_Child.CurrentProgress.OverrideAvatars (s.DefaultUser.Children [-1].CurrentProgress.UnlockedAvatarImages);

				m_Child.Avatar.ImgPortrait = s.DefaultUser.Children [-1].Avatar.ImgPortrait;
				m_Child.Avatar.ImgSleep = s.DefaultUser.Children [-1].Avatar.ImgSleep;
				m_Child.Avatar.ImgWink = s.DefaultUser.Children [-1].Avatar.ImgWink;
				m_Child.Gender = s.DefaultUser.Children [-1].Gender;
				m_Child.Birthday = s.DefaultUser.Children [-1].Birthday;
				m_Child.CurrentProgress.Save ();
			}
			else
				CancelButton.gameObject.SetActive (true);

			// The edit buffers start from the child's stored values, so an Apply without changes
			// resends them.
			NameField.text = m_Child.Avatar.Name;
			NameText.text = TextHelper.SetText(m_Child.Avatar.Name);
			m_Gender = m_Child.Gender;
			m_Birthday = m_Child.Birthday;

			if (s.AvatarList != null)
			{
				// A child without a portrait gets the first AvatarList entry, including its sleep
				// and wink images.
				if (string.IsNullOrEmpty(m_Child.Avatar.ImgPortrait))
				{
					m_Child.Avatar.ImgPortrait = s.AvatarList [0].AvatarPortrait;
					m_Child.Avatar.ImgSleep = s.AvatarList [0].AvatarSleep;
					m_Child.Avatar.ImgWink = s.AvatarList [0].AvatarWink;
				}

				// Builds the picker list from the unlocked avatar IDs in their stored order; IDs
				// not found in AvatarList are dropped.
				var AvatarInfoList = new System.Collections.Generic.List<AvatarInfo>();
				for(int i = 0; i < m_Child.CurrentProgress.UnlockedAvatarImages.Count; i++)
				{
					AvatarInfo info = s.AvatarList.Find(x => x.AvatarID == m_Child.CurrentProgress.UnlockedAvatarImages[i]);
					if(info != null)
					{
						AvatarInfoList.Add(info);
					}
				}

				// Takes a digit run, any one character and ".png" from the portrait path, e.g.
				// "faces/avatar12b.png" yields "12b.png", then finds the AvatarList entry whose
				// portrait contains it.
				Regex rx = new Regex(@"\d+(.\.png)");
				var image = rx.Match (m_Child.Avatar.ImgPortrait).Value;	
				AvatarInfo selectedAvatarInfo = s.AvatarList.Find (x => x.AvatarPortrait.Contains(image));
				
				//Fix when CurrentProgress.UnlockedAvatarImages don't have the avatar, unlock the avatar
				if (!AvatarInfoList.Contains(selectedAvatarInfo) && selectedAvatarInfo != null)
				{
					// Unlocking and saving keeps the child's current avatar selectable in the
					// scroller and persisted in its progress.
					m_Child.CurrentProgress.UnlockAvatar(selectedAvatarInfo);
					AvatarInfoList.Add (selectedAvatarInfo);
					m_Child.CurrentProgress.Save ();
				}

				// The scroller receives the current portrait, this renderer and the filtered list.
				AvatarScroller.SetData (m_Child.Avatar.ImgPortrait, this, AvatarInfoList);
			}

			// Birthday and gender text is filled only in AvatarEdit; in ChildAvatarEdit their rows
			// are hidden further down.
			if (m_Child.Birthday > 0 && s.RenderState == UserManagerRenderState.AvatarEdit)
            {
                var bday = EpochConverter.FromUnixTime (m_Child.Birthday);
				// Formatted as the full month name, day and year in the user's culture, then
				// title-cased.
				TextHelper.SetText (BirthdayField, UserManagerStore.ToTitleCase (bday.ToString ("MMMM dd, yyyy", s.CurrentUser.CultureInfo)), true);
			}
			if (!string.IsNullOrEmpty(m_Child.Gender) && s.RenderState == UserManagerRenderState.AvatarEdit)
            {
				// Gender codes other than F or M leave the field empty.
				if (m_Child.Gender.Equals("F", System.StringComparison.InvariantCultureIgnoreCase))
				{
					TextHelper.SetText (GenderField, UnitySingleton<MKLanguageManager>.Instance.GetTextValue("GENDER_FEMALE"));
                }
				else if (m_Child.Gender.Equals("M", System.StringComparison.InvariantCultureIgnoreCase))
				{
                    TextHelper.SetText (GenderField, UnitySingleton<MKLanguageManager>.Instance.GetTextValue("GENDER_MALE"));
                } 				
			}

			if (s.RenderState == UserManagerRenderState.ChildAvatarEdit)
			{
				BirthdayField.transform.parent.gameObject.SetActive(false);
				GenderField.transform.parent.gameObject.SetActive(false);
				Warning.text = "";
			} 
			else 
			{
				Warning.text = ""; 
				BirthdayField.transform.parent.gameObject.SetActive(true);
				GenderField.transform.parent.gameObject.SetActive(true);
			}


			// The title text appears only when creating a child or when the first child is
			// invalid.
			if (m_NewChild || FluxBaseMonoBehaviourStore<UserManagerStore>.Instance.IsFirstChildInvalid())
				TextHelper.SetText (Title, UnitySingleton<MKLanguageManager>.Instance.GetTextValue("LOGIN_SELECT_AVATAR_CREATE_NEW"), true);
			else
				Title.text = "";
			Placeholder.SetActive (true);
			// Shown last, after every field is set, and handed to InputScreenSlider with the root
			// and the placeholder's Canvas.
			InputScreenSlider.Enable (Root, Placeholder.GetComponent<Canvas> ());
		}

		public void AvatarNameNotice()
		{
			UnitySingleton<MessageBox>.Instance.ShowMessageAsync ("", UnitySingleton<MKLanguageManager>.Instance.GetTextValue ("Avatar_info_4"));
		}

		/// <summary>
		/// Ignored while a message box is open; a selected avatar and a valid name are both needed
		/// before any request starts.
		/// </summary>
		public void ApplyChanges()
		{
			if (UnitySingleton<MessageBox>.Instance.Active)
				return;

			if (AvatarScroller.SelectedAvatarInfo == null)
			{
				UnitySingleton<MessageBox>.Instance.ShowMessageAsync ("", UnitySingleton<MKLanguageManager>.Instance.GetTextValue ("ERROR_GENERIC_NETWORK"));
				return;
			}

			if (!ValidateFields ())
				return;

			// An empty gender is sent as "?", and an unset birthday becomes the date five years
			// before now, so the JSON always carries both.
			if (string.IsNullOrEmpty (m_Gender))
				m_Gender = "?";

			if (m_Birthday <= 0)
			{
				DateTime n = System.DateTime.Now.AddYears(-5);
				m_Birthday = (int) EpochConverter.FromDateTime (n);
			}

			// The JSON carries the pending fields plus the child's current stars, unlocked
			// drawings and unlocked avatars.
			string json = Child.GetUpdateJson (NameField.text, m_Gender, m_Birthday, AvatarScroller.SelectedAvatarInfo.AvatarID, m_Child.CurrentProgress.CurrentStarCount, m_Child.CurrentProgress.UnlockedCreatorDrawingNames, m_Child.CurrentProgress.UnlockedAvatarImages);
            // A new child goes through creation (create, then update); an existing one goes only
            // through update.
            StartCoroutine ((!m_NewChild) ? StartAvatarUpdate (json, FluxBaseMonoBehaviourStore<UserManagerStore>.Instance.IsFirstChildInvalid()) : StartAvatarCreation (json));
        }

		/// <summary>
		/// Runs after the validation message is dismissed; waits one second, then triggers the
		/// Invalid animation on each field that breaks its rule.
		/// </summary>
		IEnumerator ShowInvalid()
		{
			yield return new WaitForSeconds (1f);

			// Name rule here: non-empty, only letters, digits and underscore, at most 10
			// characters and no spaces.
			if (string.IsNullOrEmpty (NameField.text) || !System.Text.RegularExpressions.Regex.IsMatch(NameField.text, "^[\\p{L}0-9_]*$") || NameField.text.Length > 10 || NameField.text.Contains(" "))
				NameAnimator.SetTrigger("Invalid");

			if (FluxBaseMonoBehaviourStore <UserManagerStore>.Instance.RenderState == UserManagerRenderState.AvatarEdit)
            {
                // A birthday earlier than the parent account's birthday is flagged, e.g. a child
                // value of 100 against a parent value of 200.
                if (m_Birthday < 0 || m_Birthday < FluxBaseMonoBehaviourStore<UserManagerStore>.Instance.CurrentUser.Birthday)
					BirthdayAnimator.SetTrigger("Invalid");

				if (string.IsNullOrEmpty (m_Gender)) 
					GenderAnimator.SetTrigger("Invalid");
			}
		}

		/// <summary>
		/// Locks the screen, creates the avatar from the locale, name and avatar ID, then pushes
		/// the full JSON to the new child ID; the screen is unlocked at the end on every path.
		/// </summary>
		IEnumerator StartAvatarCreation(string json)
		{
			var lockCoroutine = this.StartCoroutine<bool> (this.ToggleScreenlock (true));
			yield return lockCoroutine.coroutine;

			// Double quotes in the name get a backslash, e.g. a"b is sent as a\"b.
			var p = new SvCreateAvatar (FluxBaseMonoBehaviourStore<UserManagerStore>.Instance.CurrentUser.Locale.ToString (), NameField.text.Replace ("\"", "\\\""), AvatarScroller.SelectedAvatarInfo.AvatarID);
			var routine = this.StartCoroutine<IServiceRequest> (UnitySingleton<ServiceManager>.Instance.GetService (p));
			yield return routine.coroutine;

			if (routine.Value.ResponseCode == 200)
			{
				// The new child ID is the first digit run in the response body, e.g.
				// {"id":42,"n":7} gives 42.
				int nChildId = Int32.Parse (Regex.Match (routine.Value.Body, @"\d+").Value);
				m_Child.SetID (nChildId);


				var u = new SvUpdateAvatar (FluxBaseMonoBehaviourStore<UserManagerStore>.Instance.CurrentUser.Locale.ToString (), m_Child.ChildID, json);
				var rInfo = this.StartCoroutine<IServiceRequest> (UnitySingleton<ServiceManager>.Instance.GetService (u));
				yield return rInfo.coroutine;

				if (rInfo.Value.ResponseCode == 200)
				{
                    // UpdateChild, MK_USR_ADD_AVATAR and clearing m_NewChild run only when the
                    // success message is dismissed; after that a later Apply takes the update
                    // path.
                    UnitySingleton<MessageBox>.Instance.ShowMessageAsync ("", UnitySingleton<MKLanguageManager>.Instance.GetTextValue ("CREATED_AVATAR_MESSAGE"), false,
						(a) => {
							UpdateChild ();
							FluxDispatcher<MKDispatcher>.Instance.Dispatch (new MK_USR_ADD_AVATAR (){ Child = m_Child });
							m_NewChild = false;
						});

				}
                else
                {
                    UnitySingleton<MessageBox>.Instance.ShowMessageAsync ("", UnitySingleton<MKLanguageManager>.Instance.GetTextValue ("ERROR_GENERIC_NETWORK"));
				}
			}
			else if (routine.Value.ResponseCode == 466)
			{
                // A 466 response shows the duplicate-child message.
                UnitySingleton<MessageBox>.Instance.ShowMessageAsync ("", UnitySingleton<MKLanguageManager>.Instance.GetTextValue ("ERROR_MESSAGE_AVATAR_CHILD_DUPLICATE"));
            }
            else
            {
                UnitySingleton<MessageBox>.Instance.ShowMessageAsync ("", UnitySingleton<MKLanguageManager>.Instance.GetTextValue ("ERROR_GENERIC_NETWORK"));
			}

			StartCoroutine (this.ToggleScreenlock (false));
		}

		/// <summary>
		/// Sends the JSON for the existing child ID; on 200 it copies the edits into the Child and
		/// dispatches MK_USR_UPD_AVATAR. Unlocking and MK_USR_CLOSE_EDIT follow for every response
		/// code.
		/// </summary>
		IEnumerator StartAvatarUpdate(string json, bool isFirstChild)
		{
			var l = this.StartCoroutine<bool> (this.ToggleScreenlock (true));
			yield return l.coroutine;

			var rInfo = this.StartCoroutine<IServiceRequest> (UnitySingleton<ServiceManager>.Instance.GetService(new SvUpdateAvatar (FluxBaseMonoBehaviourStore<UserManagerStore>.Instance.CurrentUser.Locale.ToString (), m_Child.ChildID, json)));
			yield return rInfo.coroutine;
			if (rInfo.Value.ResponseCode == 200)
			{
				UpdateChild ();
				FluxDispatcher<MKDispatcher>.Instance.Dispatch (new MK_USR_UPD_AVATAR (){ Child = m_Child });
			}
			else if (rInfo.Value.ResponseCode == 466)
			{
                UnitySingleton<MessageBox>.Instance.ShowMessageAsync ("", UnitySingleton<MKLanguageManager>.Instance.GetTextValue ("ERROR_MESSAGE_AVATAR_CHILD_DUPLICATE"));
            } 
            else 
            {
                UnitySingleton<MessageBox>.Instance.ShowMessageAsync ("", UnitySingleton<MKLanguageManager>.Instance.GetTextValue ("ERROR_GENERIC_NETWORK"));
            }
				
			StartCoroutine (this.ToggleScreenlock (false) );
			FluxDispatcher< MKDispatcher >.Instance.Dispatch (new MK_USR_CLOSE_EDIT (){ });
		}

		/// <summary>
		/// Copies the pending fields into the Child; the image paths change only when an avatar is
		/// selected in the scroller.
		/// </summary>
		private void UpdateChild()
		{
			m_Child.Avatar.Name = NameField.text;
			m_Child.Gender = m_Gender;
			m_Child.Birthday = m_Birthday;
			if (AvatarScroller.SelectedAvatarInfo != null)
			{
				m_Child.Avatar.ImgPortrait = AvatarScroller.SelectedAvatarInfo.AvatarPortrait;
				m_Child.Avatar.ImgSleep = AvatarScroller.SelectedAvatarInfo.AvatarSleep;
				m_Child.Avatar.ImgWink = AvatarScroller.SelectedAvatarInfo.AvatarWink;
			}
		}

		/// <summary>
		/// Opens the picker preselected from m_Gender; unknown or empty codes preselect NONE.
		/// </summary>
		public void PickGender()
		{
			if (UnitySingleton<MessageBox>.Instance.Active)
				return;
			
			Gender g = Gender.NONE;
			if (!string.IsNullOrEmpty (m_Gender))
			{
				if (m_Gender.Equals ("F", System.StringComparison.InvariantCultureIgnoreCase))
					g = Gender.FEMALE;
				else if (m_Gender.Equals ("M", System.StringComparison.InvariantCultureIgnoreCase))
					g = Gender.MALE;
			}

			UnitySingleton<MessageBox>.Instance.ShowGenderPicker (UnitySingleton<MKLanguageManager>.Instance.GetTextValue("SETTINGS_PERSONAL_ACCOUNT_GENDER"), g,  OnGenderCallback);
		}
			
		/// <summary>
		/// Stores the picker result as "M", "F" or empty and updates the label to match.
		/// </summary>
		void OnGenderCallback(object payload)
		{
			switch ((Gender)payload) 
			{
			case Gender.NONE: 
				GenderField.text = ""; 
				m_Gender = "";
				break;
            case Gender.MALE:
				m_Gender = "M";
				TextHelper.SetText (GenderField, UnitySingleton<MKLanguageManager>.Instance.GetTextValue("GENDER_MALE"));
                break;
            case Gender.FEMALE:
				m_Gender = "F";
				TextHelper.SetText (GenderField, UnitySingleton<MKLanguageManager>.Instance.GetTextValue("GENDER_FEMALE"));
                break;
            }
		}

		/// <summary>
		/// The picker starts at the stored birthday, or one year before now (UTC) when none is set;
		/// Now.Year - 1 is passed as the picker's year argument.
		/// </summary>
		public void SetBirthday()
		{
			if (UnitySingleton<MessageBox>.Instance.Active)
				return;
			
			System.DateTime start = System.DateTime.UtcNow;
			if (m_Birthday <= 0)
				start = start.AddYears (-1);
			else
				start = EpochConverter.FromUnixTime (m_Birthday);
			UnitySingleton<MessageBox>.Instance.ShowDatePicker (UnitySingleton<MKLanguageManager>.Instance.GetTextValue("SETTINGS_PERSONAL_ACCOUNT_DATE_OF_BIRTH"), start, System.DateTime.Now.Year - 1,  OnBirthdayCallback);
		}

		void OnBirthdayCallback(object payload)
		{
			var date = (DateTime)payload;
			TextHelper.SetText (BirthdayField, UserManagerStore.ToTitleCase (date.ToString ("MMMM dd, yyyy", FluxBaseMonoBehaviourStore<UserManagerStore>.Instance.CurrentUser.CultureInfo)));
			// Stored as an int from EpochConverter, the same form that Refresh reads back with
			// FromUnixTime.
			m_Birthday = (int) EpochConverter.FromDateTime (date);
		}

		/// <summary>
		/// Removes the store observer once, and only while InstanceExists is true.
		/// </summary>
		void OnDestroy()
		{
			if (!m_Uregistered)
			{
				m_Uregistered = true;
				if (FluxBaseMonoBehaviourStore<UserManagerStore>.InstanceExists)
					FluxBaseMonoBehaviourStore<UserManagerStore>.Instance.UnregisterObserver (this);
			}
		}

		/// <summary>
		/// Back is ignored while a message box is open or when the store forbids cancelling;
		/// ChildAvatarEdit closes the external content, while AvatarEdit returns to the avatar
		/// list.
		/// </summary>
		public void ProcessBackButton()
		{
			if (UnitySingleton<MessageBox>.Instance.Active)
				return;
			
			if (!FluxBaseMonoBehaviourStore<UserManagerStore>.Instance.AvatarEditCanCancel)
				return;

			if (FluxBaseMonoBehaviourStore<UserManagerStore>.Instance.RenderState == UserManagerRenderState.ChildAvatarEdit)
				ContentManager.CloseExternalContent();
			else
				FluxDispatcher<MKDispatcher>.Instance.Dispatch(new MK_USR_VIEW_AVATARS());
		}

		/// <summary>
		/// Checks for an empty name, length over 10 and spaces; on failure it shows three info
		/// lines and, once they are dismissed, runs ShowInvalid to animate the bad fields.
		/// </summary>
		private bool ValidateFields()
		{
			if (string.IsNullOrEmpty (NameField.text) || NameField.text.Length > 10 || NameField.text.Contains(" ")) 
			{
				UnitySingleton<MessageBox>.Instance.ShowMessageAsync ("", UnitySingleton<MKLanguageManager>.Instance.GetTextValue ("Avatar_info_1") + "\n"
                	+ UnitySingleton<MKLanguageManager>.Instance.GetTextValue ("Avatar_info_2") + "\n"
                	+ UnitySingleton<MKLanguageManager>.Instance.GetTextValue ("Avatar_info_3"),
						   												 false, (a) => StartCoroutine(ShowInvalid()));
				return false;
			}

			return true;
		}

		/// <summary>
		/// Yields false and stops when asked to unlock with no ScreenlockHelper; otherwise it waits
		/// for the instance, toggles it, moves it to z -2 and yields true.
		/// </summary>
		private IEnumerator ToggleScreenlock(bool isON)
        {
            if (!isON && AssetSingleton<ScreenlockHelper>.Instance == null)
            {
                yield return false;
                yield break;
            }

            var sl = this.StartCoroutine<ScreenlockHelper> (AssetSingleton<ScreenlockHelper>.WaitForInstance ());
            yield return sl.coroutine;

            AssetSingleton<ScreenlockHelper>.Instance.Toggle (isON);
            AssetSingleton<ScreenlockHelper>.Instance.gameObject.transform.position = new Vector3 (0, 0, -2);

            yield return true;
        }

		private void LogScreen()
		{
			if (!_LastLoged)
			{
				_LastLoged = true;
				FluxDispatcher<MKDispatcher>.Instance.Dispatch(new TrackAnalyticsScreenAction() { ScreenName = "Avatar/Edit" });
			}
		}
	}
}
