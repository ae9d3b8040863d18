/*
 * Settings screen that edits the current user's profile (name, email, birthday, gender, country),
 * the notification flag and the local cache storage size. Refresh runs as an observer of
 * UserManagerStore. When the render state is Settings, it loads a working copy of the user into
 * m_UInfo, fills the fields from it, and shows the panel. Each editor writes into m_UInfo and
 * dispatches MK_USR_SECTION_CHANGED. Saving happens only after a prompt, either from
 * OnModifiedExit when the store reports Confirmation or from the back button. SaveSettings sends
 * the settings and then the notification preferences, and applies them to the User only if both
 * requests return 200. m_UInfo is set back to null after a save or a discard, so the next Refresh
 * reloads from the user.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using FluxUnity;
using UserManagerRenderState = Flux.UserManagerRenderState;
using SectionStatus = Flux.SectionStatus;
using System.Collections;
using PeldaNor.Cache;
using StoryPlayer.EnhancedUI.EnhancedScroller;
using PeldaNor;
using UnityEngine.Events;
using Object = UnityEngine.Object;

namespace PeldaNor
{
    public class SettingsRenderer : FluxBaseRenderer
    {
        [SerializeField]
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

        /// <summary>
        /// Store fetched in Start. It is used for the render state, section status, country list
        /// and current user.
        /// </summary>
        private UserManagerStore m_UMStore;
        /// <summary>
        /// Guards OnDestroy so the observer is unregistered at most once.
        /// </summary>
        private bool m_Uregistered = false;
        /// <summary>
        /// User captured when the edit buffer is created. It is used to restore invalid fields and
        /// as the target of UpdateUser.
        /// </summary>
        private User m_User;
        /// <summary>
        /// Edit buffer. A null value means no edit session exists, and the next Settings refresh
        /// rebuilds it from the user.
        /// </summary>
        private UserInfo m_UInfo;
        /// <summary>
        /// Storage size in MB. It is read from the cache on load and written back at the start of
        /// SaveSettings.
        /// </summary>
        private int m_Storage;
        /// <summary>
        /// Set on the first plain exit so later Escape presses do not close external content again.
        /// Nothing shown here resets it.
        /// </summary>
        private bool _Exiting;
        void Start()
        {
            m_UMStore = FluxBaseMonoBehaviourStore<UserManagerStore>.Instance;
            m_UMStore.RegisterObserver(this);
        }
        void Update()
        {

            if (Input.GetKeyDown(KeyCode.Escape))
            {
                if (m_UMStore.RenderState == UserManagerRenderState.Settings)
                {
                    ProcessBackButton();
                }
            }

        }
        /// <summary>
        /// Leaving the Settings state only hides the placeholder. Entering it may redirect guests,
        /// run the pending-change check, load the buffer, and show the panel.
        /// </summary>
        public override void Refresh(IFluxEvent refreshEvent)
        {
            if (m_UMStore.RenderState != UserManagerRenderState.Settings)
            {
                Placeholder.SetActive(false);
            }
            else
            {
                // Guests do not get the settings screen. The hub is opened instead, and the
                // listeners and panel are left untouched.
                if(FluxBaseMonoBehaviourStore<UserManagerStore>.Instance.CurrentUser != null && FluxBaseMonoBehaviourStore<UserManagerStore>.Instance.CurrentUser.IsGuest)
                {
                    FluxDispatcher<MKDispatcher>.Instance.Dispatch(new MKOpenHub());
                    return;
                }

                // The value-changed listeners are removed while the fields are filled in code.
                // Otherwise setting NameField.text or EmailField.text would call SetName or
                // SetEmail and dispatch a change event for data the user did not edit.
                NameField.onValueChanged.RemoveListener(SetName);
                EmailField.onValueChanged.RemoveListener(SetEmail);

                // Runs before the buffer check, so a pending Confirmation status is handled with
                // whatever buffer and field values are already present.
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
                    m_UInfo.country = m_User.CountryID.ToString();
                    m_UInfo.allowNotif = m_User.AllowNotifications;
                    // The fields below are filled only when the buffer is new. A refresh during an
                    // ongoing edit keeps the user's unsaved input.
                    m_Storage = CacheManager.Instance.GetStorage();
                    AllowNotifField.AddCallback(OnSetAllowNotif);
                    AllowNotifField.Toggle(m_UInfo.allowNotif);

                    // Finds the country whose ID text matches the user's CountryID. If no entry
                    // matches, CountryField keeps its previous text.
                    foreach (Country c in m_UMStore.CountryList)
                    {
                        if (m_User.CountryID.Equals(c.CountryID.ToString()))
                        {
                            TextHelper.SetText(CountryField, c.Name, false);
                            break;
                        }
                    }

                    // date_of_birth holds Unix time. It is shown as full month name, two-digit day
                    // and four-digit year in the user's culture, then title-cased.
                    DateTime dt = EpochConverter.FromUnixTime(m_UInfo.date_of_birth);
                    BirthdayField.text = TextHelper.SetText(UserManagerStore.ToTitleCase(dt.ToString("MMMM dd, yyyy", m_UMStore.CurrentUser.CultureInfo)));


                    // Only "F" and "M" (in any case) are mapped to a label. Other values leave
                    // GenderField as it was.
                    if (!String.IsNullOrEmpty(m_UInfo.gender))
                    {
                        if (m_UInfo.gender.Equals("F", StringComparison.OrdinalIgnoreCase))
                        {
                            TextHelper.SetText(GenderField, MKLanguageManager.Instance.GetTextValue("GENDER_FEMALE"), false);
                        }
                        else if (m_UInfo.gender.Equals("M", StringComparison.OrdinalIgnoreCase))
                        {
                            TextHelper.SetText(GenderField, MKLanguageManager.Instance.GetTextValue("GENDER_MALE"), false);
                        }
                    }
                    // Shown as a whole number followed by "MB", for example 500 becomes "500MB".
                    StorageField.text = m_Storage + "MB";
                }

                // The listeners are added back after every field has been filled, so only user
                // edits reach SetName and SetEmail from here on.
                NameField.onValueChanged.AddListener(SetName);
                EmailField.onValueChanged.AddListener(SetEmail);
                Placeholder.SetActive(true);
                // The slider gets Root and the placeholder's Canvas. The placeholder is expected
                // to carry a Canvas component.
                InputScreenSlider.Enable(Root, Placeholder.GetComponent<Canvas>());
            }
        }

        public void OnSetAllowNotif()
        {
            // Reads the toggle's current state rather than taking a parameter, so the buffer
            // mirrors the switch after each toggle.
            m_UInfo.allowNotif = AllowNotifField.IsON;
            FluxDispatcher<MKDispatcher>.Instance.Dispatch(new MK_USR_SECTION_CHANGED());
        }
        public void SetBirthday()
        {
            // Ignored while any message box is open, so pickers are not stacked. The gender,
            // country and storage editors use the same check.
            if (MessageBox.Instance.Active)
                return;
            DateTime dt = EpochConverter.FromUnixTime(m_UInfo.date_of_birth);
            // Opens at the buffered birth date. It also passes the current year minus 18, so in
            // year Y the picker receives Y−18.
            MessageBox.Instance.ShowDatePicker(MKLanguageManager.Instance.GetTextValue("SETTINGS_PERSONAL_ACCOUNT_DATE_OF_BIRTH"), dt,
                                               DateTime.Now.Year - 18,
                                               OnBirthdayCallback);
        }

        private void OnBirthdayCallback(object payload)
        {

            DateTime dt = (DateTime)payload;

            BirthdayField.text = TextHelper.SetText(UserManagerStore.ToTitleCase(dt.ToString("MMMM dd, yyyy", m_UMStore.CurrentUser.CultureInfo)));
            // Converted back to Unix time and narrowed to int before being stored in the buffer.
            m_UInfo.date_of_birth = (int)EpochConverter.FromDateTime(dt);
            FluxDispatcher<MKDispatcher>.Instance.Dispatch(new MK_USR_SECTION_CHANGED());
        }

        public void SetGender()
        {
            if (MessageBox.Instance.Active)
                return;

            // Converts the buffered "F" or "M" code into the picker's enum. Anything else opens
            // the picker with NONE.
            Gender g = Gender.NONE;
            if (!String.IsNullOrEmpty(m_UInfo.gender))
            {
                if (m_UInfo.gender.Equals("F", StringComparison.OrdinalIgnoreCase))
                {
                    g = Gender.FEMALE;
                }
                else if (m_UInfo.gender.Equals("M", StringComparison.OrdinalIgnoreCase))
                {
                    g = Gender.MALE;
                }
            }

            MessageBox.Instance.ShowGenderPicker(MKLanguageManager.Instance.GetTextValue("SETTINGS_PERSONAL_ACCOUNT_GENDER"), g, OnGenderCallback);
        }

        private void OnGenderCallback(object payload)
        {
            // NONE clears both the label and the code. MALE and FEMALE store "M" or "F". An
            // unknown value changes nothing but still dispatches the change event below.
            switch ((Gender)payload)
            {
                case Gender.NONE:
                    GenderField.text = "";
                    m_UInfo.gender = "";
                    break;
                case Gender.MALE:
                    m_UInfo.gender = "M";
                    TextHelper.SetText(GenderField, MKLanguageManager.Instance.GetTextValue("GENDER_MALE"), true);
                    break;
                case Gender.FEMALE:
                    m_UInfo.gender = "F";
                    TextHelper.SetText(GenderField, MKLanguageManager.Instance.GetTextValue("GENDER_FEMALE"), true);
                    break;
                default: break;
            }
            FluxDispatcher<MKDispatcher>.Instance.Dispatch(new MK_USR_SECTION_CHANGED());
        }
        public void SetCountry()
        {

            // Does nothing until the store has a country list.
            if (MessageBox.Instance.Active || m_UMStore.CountryList == null)
                return;

            // The buffer keeps the country ID as text, so it is parsed to int to preselect the
            // picker entry. Text that is not numeric makes int.Parse throw.
            MessageBox.Instance.ShowCountryPicker(MKLanguageManager.Instance.GetTextValue("REGISTRATION_USER_INFO_SELECT_COUNTRY"), m_UMStore.CountryList,
                                                  int.Parse(m_UInfo.country), OnCountryCallback);
        }

        private void OnCountryCallback(object payload)
        {
            TextHelper.SetText(CountryField, ((Country)payload).Name, false);
            // Stores the chosen country's ID as text, which is the form SaveSettings sends and
            // compares.
            m_UInfo.country = ((Country)payload).CountryID.ToString();
            FluxDispatcher<MKDispatcher>.Instance.Dispatch(new MK_USR_SECTION_CHANGED());
        }

        public void SetStorage()
        {
            if (MessageBox.Instance.Active)
                return;
            // Opens the slider with 100, 1000, the current storage value and the label format
            // "{0}MB".
            MessageBox.Instance.ShowSlider(MKLanguageManager.Instance.GetTextValue("SETTINGS_CONTENT_STORAGE_TITLE"), 100, 1000, m_Storage, true, "{0}MB", OnSliderCallback);
        }

        private void OnSliderCallback(object payload)
        {
            // The payload is a float. m_Storage truncates it while the label shows the float
            // itself, so 437.8 stores 437 and displays "437.8MB".
            m_Storage = (int)((float)payload);
            StorageField.text = ((float)payload).ToString() + "MB";
            FluxDispatcher<MKDispatcher>.Instance.Dispatch(new MK_USR_SECTION_CHANGED());
        }

        void SetName(string s)
        {
            // The trimmed text goes to both the label and the buffer. For example, "  Ana " is
            // stored as "Ana". The field itself is left untrimmed.
            TextHelper.SetText(NameText, NameField.text.Trim(), false);
            m_UInfo.firstname = NameField.text.Trim();
            FluxDispatcher<MKDispatcher>.Instance.Dispatch(new MK_USR_SECTION_CHANGED());
        }
        void SetEmail(string s)
        {
            // Email is stored exactly as typed, without trimming.
            m_UInfo.email = EmailField.text;
            FluxDispatcher<MKDispatcher>.Instance.Dispatch(new MK_USR_SECTION_CHANGED());
        }
        void OnDestroy()
        {
            if (!m_Uregistered)
            {
                m_Uregistered = true;
                // The store may already be gone during teardown, so unregistering happens only if
                // an instance still exists.
                if (FluxBaseMonoBehaviourStore<UserManagerStore>.InstanceExists)
                {
                    FluxBaseMonoBehaviourStore<UserManagerStore>.Instance.UnregisterObserver(this);
                }
            }
        }

        /// <summary>
        /// Acts only when the store reports Confirmation. An empty name or a malformed email shows
        /// an error, restores that field from the user and returns without asking to save.
        /// Otherwise it asks to save: yes starts SaveSettings, and no drops the buffer and
        /// dispatches MK_USR_SECTION_UNCHANGE.
        /// </summary>
        void OnModifiedExit()
        {
            if (m_UMStore.SectionStatus == SectionStatus.Confirmation)
            {
                if (String.IsNullOrEmpty(NameField.text))
                {
                    MessageBox.Instance.ShowMessageAsync("", MKLanguageManager.Instance.GetTextValue("ERROR_MESSAGE_INVALID_JSON"), false, null);

                    m_UInfo.firstname = m_User.FirstName;
                    NameField.text = TextHelper.SetText(m_UInfo.firstname);
                    return;
                }

                if (!MailValidator.IsEmail(EmailField.text))
                {
                    MessageBox.Instance.ShowMessageAsync("", MKLanguageManager.Instance.GetTextValue("REGISTRATION_USER_INFO_EMAIL_FORMALLY_INVALID"), false, null);

                    EmailField.text = m_UInfo.email = m_User.Email;
                    return;
                }
                MessageBox.Instance.ShowMessageAsync("", MKLanguageManager.Instance.GetTextValue("SETTINGS_SAVE_CHANGE"), true, (a) =>
                {
                    StartCoroutine(SaveSettings());
                }, () =>
                {
                    m_UInfo = null;
                    FluxDispatcher<MKDispatcher>.Instance.Dispatch(new MK_USR_SECTION_UNCHANGE());
                });
            }
        }

        /// <summary>
        /// The screen lock is waited on before any request goes out. The action runs only when both
        /// the settings request and the notification request return 200. Every path ends by
        /// starting the unlock, which is not awaited.
        /// </summary>
        private IEnumerator SaveSettings(UnityAction action = null)
        {

            var ieScreenlock = this.StartCoroutine<bool>(ToggleScreenlock(true));
            yield return ieScreenlock.coroutine;

            // The storage size is written to the cache before the server calls, so it is kept even
            // when they fail.
            CacheManager.Instance.SetStorage(m_Storage);
            // The JSON is built by concatenation, with the string field values escaped.
            string data = "{ \"date_of_birth\": " +
                                   m_UInfo.date_of_birth +
                                    ", \"gender\": \"" + JsonEscape(m_UInfo.gender) +
                                    "\", \"firstname\": \"" + JsonEscape(m_UInfo.firstname) +
                                    "\", \"country\": \"" + JsonEscape(m_UInfo.country) +
                                    "\",  \"email\": \"" + JsonEscape(m_UInfo.email) + "\" }";
            // The request is sent with the current user's locale and the hand-built JSON body.
            SvUpdateSettings service = new SvUpdateSettings(FluxBaseMonoBehaviourStore<UserManagerStore>.Instance.CurrentUser.Locale.ToString(), data);
            Coroutine<IServiceRequest> routine = this.StartCoroutine<IServiceRequest>(UnitySingleton<ServiceManager>.Instance.GetService(service));
            yield return routine.coroutine;
            if (routine.Value.ResponseCode == 200)
            {
                int enable = 0;
                // The notification flag becomes 1 or 0, and the same value is sent for all four
                // notification fields.
                if (m_UInfo.allowNotif) enable = 1;
                data = "{ \"email\": \"" + JsonEscape(m_UInfo.email) +
                        "\", \"mk_events\": " + enable +
                        ", \"mk_promotions\": " + enable +
                        ", \"mk_educational_contents\": " + enable +
                        ", \"email_notification_enable\": " + enable + " }";
                SvUpdateNotifications sNotif = new SvUpdateNotifications(FluxBaseMonoBehaviourStore<UserManagerStore>.Instance.CurrentUser.Locale.ToString(), data);
                Coroutine<IServiceRequest> rNotif = this.StartCoroutine<IServiceRequest>(UnitySingleton<ServiceManager>.Instance.GetService(sNotif));
                yield return rNotif.coroutine;
                if (rNotif.Value.ResponseCode == 200)
                {
                    bool changedCountry = false;
                    // The check runs before UpdateUser receives the buffer. m_User's CountryID is
                    // compared with the buffered country text.
                    if (!m_User.CountryID.Equals(m_UInfo.country))
                    {
                        changedCountry = true;
                    }
                    m_User.UpdateUser(m_UInfo, true);
                    // Dropping the buffer makes the next Settings refresh reload every field from
                    // the updated user.
                    m_UInfo = null;
                    FluxDispatcher<MKDispatcher>.Instance.Dispatch(new MK_USR_SECTION_UNCHANGE());
                    if (changedCountry)
                    {
                        FluxDispatcher<MKDispatcher>.Instance.Dispatch(new MKUserCountryChanged());
                    }
                    if (action != null)
                    {
                        action();
                    }
                }
                else
                {

                    MessageBox.Instance.ShowMessageAsync("", MKLanguageManager.Instance.GetTextValue("ERROR_MESSAGE_SERVICE_UNAVAILABLE"), false, null);
                }
            }
            else
            {
                MessageBox.Instance.ShowMessageAsync("", MKLanguageManager.Instance.GetTextValue("ERROR_MESSAGE_SERVICE_UNAVAILABLE"), false, null);
            }
            StartCoroutine(ToggleScreenlock(false));
        }
        public void ProcessBackButton()
        {
            if (MessageBox.Instance.Active)
                return;
            // Any status other than Inactive counts as unsaved changes. Yes saves and closes the
            // content only if the save succeeds. No discards the buffer and closes immediately.
            if (m_UMStore.SectionStatus != SectionStatus.Inactive)
            {
                MessageBox.Instance.ShowMessageAsync("", MKLanguageManager.Instance.GetTextValue("SETTINGS_SAVE_CHANGE"), true, (a) =>
                {
                    StartCoroutine(SaveSettings(() =>
                    {
                        ContentManager.CloseExternalContent();
                    }));
                }, () =>
                {
                    m_UInfo = null;
                    FluxDispatcher<MKDispatcher>.Instance.Dispatch(new MK_USR_SECTION_UNCHANGE());
                    ContentManager.CloseExternalContent();
                });
                return;
            }
            // With nothing pending, the first press closes the external content and later presses
            // do nothing.
            if (!_Exiting)
            {
                _Exiting = true; 
                ContentManager.CloseExternalContent();
            }
        }
        private IEnumerator ToggleScreenlock(bool isON)
        {
            // When unlocking and no ScreenlockHelper exists, it yields false and stops instead of
            // waiting for an instance. In every other case it waits for the instance, toggles it,
            // places it at z = -2 and yields true.
            if (!isON && AssetSingleton<ScreenlockHelper>.Instance == null)
            {
                yield return false;  //do not waitfor instance if something fails
                yield break;
            }
            var t = this.StartCoroutine<ScreenlockHelper>(AssetSingleton<ScreenlockHelper>.WaitForInstance());
            yield return t.coroutine;
            AssetSingleton<ScreenlockHelper>.Instance.Toggle(isON);
            AssetSingleton<ScreenlockHelper>.Instance.gameObject.transform.position = new Vector3(0f, 0f, -2f);
            yield return true;
        }

        private static string JsonEscape(string s)
        {
            if (s == null)
                return "";
            System.Text.StringBuilder sb = new System.Text.StringBuilder(s.Length);
            foreach (char c in s)
            {
                if (c == '"') sb.Append("\\\"");
                else if (c == '\\') sb.Append("\\\\");
                else if (c < ' ') sb.AppendFormat("\\u{0:x4}", (int)c);
                else sb.Append(c);
            }
            return sb.ToString();
        }
    }
}
