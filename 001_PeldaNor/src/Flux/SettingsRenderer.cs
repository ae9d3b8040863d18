/*
 * Edits the current user's profile on the settings screen. Changes are held in a UserInfo draft
 * copied from the User, and every edit dispatches USR_SECTION_CHANGED. Refresh builds the draft
 * only when it is null, so edits survive later refreshes until a save or a discard clears it. When
 * the store's SectionStatus is Confirmation, OnModifiedExit validates the name and email and then
 * asks whether to save. SaveSettings applies the local storage size, sends a settings request and
 * then a notifications request, and only when both return 200 writes the draft into the User and
 * dispatches USR_SECTION_UNCHANGE. The back button asks to save whenever SectionStatus is not
 * NoChange.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using PeldaNor;
using System.Collections;

namespace Flux
{
    public class SettingsRenderer : FluxBaseRenderer
    {
        public InputScreenSlider InputScreenSlider;
        public GameObject Placeholder;
        public RectTransform Root;
        public InputField NameField;
        public Text NameText;
        public InputField EmailField;
        public Text BirthdayField;
        public Text CountryField;
        public Text StorageField;
        public Text GenderField;
        public MCToggleButton AllowNotifField;

        private UserManagerStore m_UMStore;
        /// <summary>
        /// Guards OnDestroy so that the store unregistration runs at most once.
        /// </summary>
        private bool m_Uregistered;
        /// <summary>
        /// The user captured when the draft was built. Validation failures restore the name and
        /// email from it, and SaveSettings compares countries against it.
        /// </summary>
        private User m_User;
        /// <summary>
        /// Pending edits. Null means the next Refresh rebuilds the draft from the current user.
        /// </summary>
        private UserInfo m_UInfo;
        /// <summary>
        /// Cache size in MB. It is read from CacheManager when the draft is built and written back
        /// at the start of SaveSettings.
        /// </summary>
        private int m_Storage;

        private void Start()
        {
            m_UMStore = UserManagerStore.Instance;
            m_UMStore.RegisterObserver(this);
        }

        private void Update()
        {
            if (Input.GetKeyDown(KeyCode.Escape) && m_UMStore.RenderState == UserManagerRenderState.Settings)
            {
                ProcessBackButton();
            }
        }

        public override void Refresh(IFluxEvent refreshEvent)
        {
            if (m_UMStore.RenderState != UserManagerRenderState.Settings)
            {
                Placeholder.SetActive(false);
                return;
            }

            // A guest is sent straight to the catalog, and the placeholder is never activated for
            // them.
            if (UserManagerStore.Instance.CurrentUser != null && UserManagerStore.Instance.CurrentUser.IsGuest)
            {
                FluxDispatcher.Instance.Dispatch(new FluxAction(FluxActionType.OPEN_CATALOG));
                return;
            }

            // The listeners are removed before the fields are written below, so programmatic text
            // changes do not run SetName or SetEmail and mark the section as changed. Re-adding
            // them afterwards also keeps a single registration across repeated refreshes.
            NameField.onValueChanged.RemoveListener(SetName);
            EmailField.onValueChanged.RemoveListener(SetEmail);

            // Runs on every visible Refresh but only acts when SectionStatus is Confirmation.
            OnModifiedExit();

            if (m_UInfo == null)
            {
                m_UInfo = new UserInfo();
                m_User = m_UMStore.CurrentUser;

                m_UInfo.firstname = m_User.FirstName;
                NameField.text = m_UInfo.firstname;
                NameText.text = TextHelper.SetText(m_UInfo.firstname);

                m_UInfo.gender = m_User.Gender;

                EmailField.text = m_UInfo.email = m_User.Email;
                m_UInfo.date_of_birth = m_User.Birthday;

                // The draft keeps the country as text, and SetCountry parses it back with
                // int.Parse.
                m_UInfo.country = m_User.CountryID.ToString();
                
                m_UInfo.allowNotif = m_User.AllowNotifications;

                m_Storage = Singleton<Cache.CacheManager>.Instance.GetStorage();

                AllowNotifField.AddCallback(OnSetAllowNotif);
                AllowNotifField.Toggle(m_UInfo.allowNotif);

                // Compares the user's CountryID with each country's ID rendered as text and stops
                // at the first match. If nothing matches, CountryField keeps its previous text.
                foreach(Country c in m_UMStore.CountryList)
                {
                    if (m_User.CountryID.Equals(c.CountryID.ToString()))
                    {
                        TextHelper.SetText(CountryField, c.Name, false);
                        break;
                    }
                }

                // A birthday is shown only when it is a positive Unix time. It is formatted in the
                // user's culture and title-cased, for example "March 05, 1990".
                if (m_UInfo.date_of_birth > 0)
                {
                    System.DateTime time = EpochConverter.FromUnixTime(m_UInfo.date_of_birth);
                    BirthdayField.text = TextHelper.SetText(UserManagerStore.ToTitleCase(time.ToString("MMMM dd, yyyy", m_UMStore.CurrentUser.CultureInfo)));
                }

                // Gender codes "F" and "M" are matched case-insensitively. Any other value leaves
                // GenderField untouched.
                if (!string.IsNullOrEmpty(m_UInfo.gender))
                {
                    if (m_UInfo.gender.Equals("F", System.StringComparison.OrdinalIgnoreCase))
                    {
                        TextHelper.SetText(GenderField, Singleton<MKLanguageManager>.Instance.GetTextValue("GENDER_FEMALE"), false);
                    }
                    else if (m_UInfo.gender.Equals("M", System.StringComparison.OrdinalIgnoreCase))
                    {
                        TextHelper.SetText(GenderField, Singleton<MKLanguageManager>.Instance.GetTextValue("GENDER_MALE"), false);
                    }
                }

                StorageField.text = m_Storage +"MB";
            }

            NameField.onValueChanged.AddListener(SetName);
            EmailField.onValueChanged.AddListener(SetEmail);

            Placeholder.SetActive(true);
            InputScreenSlider.Enable(Root, Placeholder.GetComponent<Canvas>());
        }

        public void OnSetAllowNotif()
        {
            m_UInfo.allowNotif = AllowNotifField.IsON;
            FluxDispatcher.Instance.Dispatch(new FluxAction(FluxActionType.USR_SECTION_CHANGED));
        }

        /// <summary>
        /// The picker opens on the draft birthday, or on the current UTC time when none is set, and
        /// receives the current local year minus 18.
        /// </summary>
        public void SetBirthday()
        {
            if (Singleton<MessageBox>.Instance.Active)
            {
                return;
            }

            System.DateTime time;
            if (m_UInfo.date_of_birth <= 0)
            {
                time = System.DateTime.UtcNow;
            }
            else
            {
                time = EpochConverter.FromUnixTime(m_UInfo.date_of_birth);
            }

            Singleton<MessageBox>.Instance.ShowDatePicker(
                Singleton<MKLanguageManager>.Instance.GetTextValue("SETTINGS_PERSONAL_ACCOUNT_DATE_OF_BIRTH"), 
                time,
                System.DateTime.Now.Year - 18,
                OnBirthdayCallback);
        }

        /// <summary>
        /// The payload must be a DateTime. It is stored as Unix seconds narrowed to int, which
        /// matches the int check in Refresh.
        /// </summary>
        private void OnBirthdayCallback (object payload)
        {
            System.DateTime time = (System.DateTime)payload;
            BirthdayField.text = TextHelper.SetText(UserManagerStore.ToTitleCase(time.ToString("MMMM dd, yyyy", m_UMStore.CurrentUser.CultureInfo)));

            m_UInfo.date_of_birth = (int)EpochConverter.FromDateTime(time);
            FluxDispatcher.Instance.Dispatch(new FluxAction(FluxActionType.USR_SECTION_CHANGED));
        }

        /// <summary>
        /// Maps the draft's "F" or "M" code to the Gender value the picker starts on. An empty or
        /// unrecognised code starts at NONE.
        /// </summary>
        public void SetGender()
        {
            if (Singleton<MessageBox>.Instance.Active)
            {
                return;
            }


            Gender start = Gender.NONE;
            if (!string.IsNullOrEmpty(m_UInfo.gender))
            {
                if (m_UInfo.gender.Equals("F", System.StringComparison.OrdinalIgnoreCase))
                {
                    start = Gender.FEMALE;
                }
                else if (m_UInfo.gender.Equals("M", System.StringComparison.OrdinalIgnoreCase))
                {
                    start = Gender.MALE;
                }
            }

            Singleton<MessageBox>.Instance.ShowGenderPicker(
                Singleton<MKLanguageManager>.Instance.GetTextValue("SETTINGS_PERSONAL_ACCOUNT_GENDER"),
                start,
                OnGenderCallback);
        }

        /// <summary>
        /// NONE clears both the label and the draft code. An empty code is what Refresh and
        /// SetGender treat as unset.
        /// </summary>
        private void OnGenderCallback(object payload)
        {
            Gender g = (Gender)payload;
            switch (g)
            {
                case Gender.NONE:
                    GenderField.text = string.Empty;
                    m_UInfo.gender = string.Empty;
                    break;

                case Gender.MALE:
                    m_UInfo.gender = "M";
                    TextHelper.SetText(GenderField, Singleton<MKLanguageManager>.Instance.GetTextValue("GENDER_MALE"), true);
                    break;

                case Gender.FEMALE:
                    m_UInfo.gender = "F";
                    TextHelper.SetText(GenderField, Singleton<MKLanguageManager>.Instance.GetTextValue("GENDER_FEMALE"), true);
                    break;
            }

            FluxDispatcher.Instance.Dispatch(new FluxAction(FluxActionType.USR_SECTION_CHANGED));
        }

        /// <summary>
        /// Does nothing without a country list. int.Parse requires the draft country to be numeric
        /// text.
        /// </summary>
        public void SetCountry()
        {
            if (Singleton<MessageBox>.Instance.Active || m_UMStore.CountryList == null)
            {
                return;
            }

            Singleton<MessageBox>.Instance.ShowCountryPicker(
                Singleton<MKLanguageManager>.Instance.GetTextValue("REGISTRATION_USER_INFO_SELECT_COUNTRY"),
                m_UMStore.CountryList,
                int.Parse(m_UInfo.country),
                OnCountryCallback);
        }

        private void OnCountryCallback(object payload)
        {
            TextHelper.SetText(CountryField, ((Country)payload).Name, false);

            m_UInfo.country = ((Country)payload).CountryID.ToString();
            FluxDispatcher.Instance.Dispatch(new FluxAction(FluxActionType.USR_SECTION_CHANGED));
        }

        /// <summary>
        /// Opens a slider from 100 to 1000 MB starting at the current m_Storage value, with each
        /// value displayed through "{0}MB".
        /// </summary>
        public void SetStorage ()
        {
            if (Singleton<MessageBox>.Instance.Active)
            {
                return;
            }

            Singleton<MessageBox>.Instance.ShowSlider(
                Singleton<MKLanguageManager>.Instance.GetTextValue("SETTINGS_CONTENT_STORAGE_TITLE"), 100f, 1000f, m_Storage, true, "{0}MB", 
                OnSliderCallback);
        }

        /// <summary>
        /// The float payload is truncated for m_Storage, but the label shows the float itself. For
        /// example, 250.7 stores 250 and displays "250.7MB".
        /// </summary>
        private void OnSliderCallback(object payload)
        {
            m_Storage = (int)((float)payload);

            StorageField.text = ((float)payload) + "MB";
            FluxDispatcher.Instance.Dispatch(new FluxAction(FluxActionType.USR_SECTION_CHANGED));
        }

        /// <summary>
        /// Reads the field directly rather than the argument. The trimmed text goes to both the
        /// label and the draft.
        /// </summary>
        private void SetName(string s)
        {
            TextHelper.SetText(NameText, NameField.text.Trim(), false);
            m_UInfo.firstname = NameField.text.Trim();

            FluxDispatcher.Instance.Dispatch(new FluxAction(FluxActionType.USR_SECTION_CHANGED));
        }

        /// <summary>
        /// Stores the email untrimmed; its format is checked later in OnModifiedExit.
        /// </summary>
        private void SetEmail(string s)
        {
            m_UInfo.email = EmailField.text;
            FluxDispatcher.Instance.Dispatch(new FluxAction(FluxActionType.USR_SECTION_CHANGED));
        }

        private void OnDestroy()
        {
            if (!m_Uregistered)
            {
                m_Uregistered = true;
                UserManagerStore.Instance.UnregisterObserver(this);
            }
        }

        /// <summary>
        /// Checks run in order and stop at the first failure. An empty name restores the name from
        /// m_User, and an invalid email restores both the field and the draft email; either way no
        /// save prompt appears. If both pass, "yes" starts SaveSettings, and "no" drops the draft
        /// and dispatches USR_SECTION_UNCHANGE, so the next Refresh rebuilds the draft from the
        /// user.
        /// </summary>
        private void OnModifiedExit()
        {
            if (m_UMStore.SectionStatus == SectionStatus.Confirmation)
            {
                if (string.IsNullOrEmpty(NameField.text))
                {
                    Singleton<MessageBox>.Instance.ShowMessageAsync(
                        string.Empty,
                        Singleton<MKLanguageManager>.Instance.GetTextValue("ERROR_MESSAGE_INVALID_JSON"));

                    m_UInfo.firstname = m_User.FirstName;
                    NameField.text = TextHelper.SetText(m_UInfo.firstname);
                    return;
                }

                if (!MailValidator.IsEmail(EmailField.text))
                {
                    Singleton<MessageBox>.Instance.ShowMessageAsync(
                        string.Empty,
                        Singleton<MKLanguageManager>.Instance.GetTextValue("REGISTRATION_USER_INFO_EMAIL_FORMALLY_INVALID"));
                    
                    EmailField.text = m_UInfo.email = m_User.Email;
                    return;
                }

                Singleton<MessageBox>.Instance.ShowMessageAsync(
                    string.Empty,
                    Singleton<MKLanguageManager>.Instance.GetTextValue("SETTINGS_SAVE_CHANGE"),
                    true,
                    delegate { StartCoroutine(SaveSettings()); },
                    delegate { m_UInfo = null; FluxDispatcher.Instance.Dispatch(new FluxAction(FluxActionType.USR_SECTION_UNCHANGE)); });
            }
        }

        private static string EscapeJson(string s)
        {
            if (s == null)
            {
                return string.Empty;
            }

            var sb = new System.Text.StringBuilder(s.Length);
            foreach (char c in s)
            {
                switch (c)
                {
                    case '"': sb.Append("\\\""); break;
                    case '\\': sb.Append("\\\\"); break;
                    default:
                        if (c < ' ')
                        {
                            sb.Append("\\u").Append(((int)c).ToString("x4"));
                        }
                        else
                        {
                            sb.Append(c);
                        }
                        break;
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// The screen is locked first, and the storage size is applied locally before any request,
        /// so it stays changed even if the requests fail. The firstname goes through EscapeJson,
        /// and the birth date is written as a bare number.
        /// </summary>
        private IEnumerator SaveSettings(UnityAction action = null)
        {
            var result = MonoBehaviorExt.StartCoroutine<bool>(this, ToggleScreenlock(true));
            yield return result.coroutine;

            Singleton<Cache.CacheManager>.Instance.SetStorage(m_Storage);

            string json = "{ \"date_of_birth\": " + m_UInfo.date_of_birth.ToString() + ", \"gender\": \"" + m_UInfo.gender + "\", \"firstname\": \"" +
                EscapeJson(m_UInfo.firstname) + "\", \"country\": \"" + m_UInfo.country + "\",  \"email\": \"" + m_UInfo.email + "\" }";
            SvUpdateSettings request = new SvUpdateSettings(UserManagerStore.Instance.CurrentUser.Locale.ToString(), json);
            var routine = MonoBehaviorExt.StartCoroutine<IServiceRequest>(this, Singleton<ServiceManager>.Instance.GetService(request));
            yield return routine.coroutine;
            // The notifications request is sent only after the settings request returns 200. The
            // single allowNotif flag is written as 0 or 1 into all four notification keys.
            if (routine.Value.ResponseCode == 200)
            {
                int bNotif = 0;

                if (m_UInfo.allowNotif)
                {
                    bNotif = 1;
                }

                json = "{ \"email\": \"" + m_UInfo.email + 
                    "\", \"mk_events\": " + bNotif + 
                    ", \"mk_promotions\": " + bNotif + 
                    ", \"mk_educational_contents\": " + bNotif + 
                    ", \"email_notification_enable\": " + bNotif + " }";
                SvUpdateNotifications nRequest = new SvUpdateNotifications(UserManagerStore.Instance.CurrentUser.Locale.ToString(), json);
                var rNotif = MonoBehaviorExt.StartCoroutine<IServiceRequest>(this, Singleton<ServiceManager>.Instance.GetService(nRequest));
                yield return rNotif.coroutine;
                if (rNotif.Value.ResponseCode == 200)
                {
                    // Must be computed before UpdateUser copies the draft into the user, or the
                    // comparison would always find them equal.
                    bool countryUpdated = false;
                    if (!m_User.CountryID.Equals(m_UInfo.country))
                    {
                        countryUpdated = true;
                    }

                    m_User.UpdateUser(m_UInfo, true);
                    // Clearing the draft makes the next Refresh copy fresh values from the updated
                    // user.
                    m_UInfo = null;

                    FluxDispatcher.Instance.Dispatch(new FluxAction(FluxActionType.USR_SECTION_UNCHANGE));
                    if (countryUpdated)
                    {
                        FluxDispatcher.Instance.Dispatch(new FluxAction(FluxActionType.USR_COUNTRY_CHANGED));
                    }

                    // Runs only when both requests succeed. With SaveAndExit, a failed save leaves
                    // the user on the settings screen with the draft intact.
                    if (action != null)
                    {
                        action();
                    }
                }
                else
                {
                    Singleton<MessageBox>.Instance.ShowMessageAsync(
                        string.Empty,
                        Singleton<MKLanguageManager>.Instance.GetTextValue("ERROR_MESSAGE_SERVICE_UNAVAILABLE"));
                }
            }
            else
            {
                Singleton<MessageBox>.Instance.ShowMessageAsync(
                    string.Empty,
                    Singleton<MKLanguageManager>.Instance.GetTextValue("ERROR_MESSAGE_SERVICE_UNAVAILABLE"));
            }

            // The screen is unlocked after every outcome: success or either failure message.
            StartCoroutine(ToggleScreenlock(false));
        }

        public void ProcessBackButton()
        {
            if (Singleton<MessageBox>.Instance.Active)
            {
                return;
            }

            // Any status other than NoChange asks before leaving. "Yes" saves and then opens the
            // catalog; "no" discards the draft, resets the status and opens the catalog anyway.
            if (m_UMStore.SectionStatus != SectionStatus.NoChange)
            {
                Singleton<MessageBox>.Instance.ShowMessageAsync(
                    string.Empty,
                    Singleton<MKLanguageManager>.Instance.GetTextValue("SETTINGS_SAVE_CHANGE"),
                    true,
                    SaveAndExit,
                    delegate { m_UInfo = null; FluxDispatcher.Instance.Dispatch(new FluxAction(FluxActionType.USR_SECTION_UNCHANGE)); FluxDispatcher.Instance.Dispatch(new FluxAction(FluxActionType.OPEN_CATALOG)); });
            }
            else
            {
                FluxDispatcher.Instance.Dispatch(new FluxAction(FluxActionType.OPEN_CATALOG));
            }
        }

        /// <summary>
        /// When unlocking with no ScreenlockHelper instance, it yields false and stops. Otherwise
        /// it waits for the instance, toggles it and yields true.
        /// </summary>
        IEnumerator ToggleScreenlock(bool isON)
        {
            if (!isON && AssetSingleton<ScreenlockHelper>.Instance == null)
            {
                yield return false;
                yield break;
            }

            var result = MonoBehaviorExt.StartCoroutine<ScreenlockHelper>(this, AssetSingleton<ScreenlockHelper>.WaitForInstance());
            yield return result.coroutine;

            //position screenlock in front of all screens
            AssetSingleton<ScreenlockHelper>.Instance.Toggle(isON);
            AssetSingleton<ScreenlockHelper>.Instance.gameObject.transform.position = new Vector3(0, 0, -2f);
            yield return true;
        }
		
		/// <summary>
		/// Has the object parameter that the message box callback signature requires. It saves with
		/// an action that opens the catalog only after a full success.
		/// </summary>
		void SaveAndExit (object a) 
		{
			StartCoroutine(SaveSettings(delegate { FluxDispatcher.Instance.Dispatch(new FluxAction(FluxActionType.OPEN_CATALOG)); }));
		}
    }
}
