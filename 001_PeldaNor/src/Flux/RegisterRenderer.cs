/*
 * Runs a registration screen with three mutually exclusive panels: input, terms and success. Start
 * registers the component with UserManagerStore, and Refresh resets the form to the input panel
 * while the store's render state is REGISTER. Continue checks the form locally, and then
 * ValidateEmailAndContinue asks a service about the login and fetches terms for the chosen
 * country. TermsScroler reports each toggle through TermCallback, which gates RegisterButton, and
 * Register builds the JSON that StartRegister sends. The chosen country's SMS flag switches the
 * form between an email flow and a phone flow, in which RequestCode fetches the code that Continue
 * compares against.
 */
using System.Collections;
using System.Collections.Generic;
using Flux;
using PeldaNor;
using UnityEngine;
using UnityEngine.UI;
using SmartLocalization;
using System;
using DG.Tweening;
using System.Text.RegularExpressions;

namespace Flux
{
    /// <summary>
    /// Signature of the per-term toggle handler; the TermCallback method matches it and is handed
    /// to TermsScroler.SetTerms.
    /// </summary>
    public delegate void TermCallback(int id, bool value);

    public class RegisterRenderer : FluxBaseRenderer
    {
        public InputScreenSlider InputScreenSlider;

        public Text CountryField;

        public Text BirthdayField;

        public InputField LoginInput;

        public InputField ValidationInput;

        public InputField PasswordInput;

        public InputField CPasswordInput;

        public Button ValidationButton;

        public Text LoginTitle;

        public Text RegisterCompleteSubtitle;

        public Text RegisterCompleteNotice;

        public TermsScroler TermsScroler;

        public Button RegisterButton;

        public GameObject Placeholder;

        public RectTransform Root;

        public GameObject InputPanel;

        public GameObject TermsPanel;

        public GameObject RegistrationSuccessPanel;

        UserManagerStore m_UMStore;
        /// <summary>
        /// Guards OnDestroy so that UnregisterRenderer runs at most once.
        /// </summary>
        bool m_Uregistered = false;

        /// <summary>
        /// Terms from the latest successful terms fetch; null until then, and Register does nothing
        /// while it is null.
        /// </summary>
        Terms m_Terms;

        /// <summary>
        /// Set only after a 200 SMS response; it controls whether the code input is visible and
        /// whether Continue can accept a code in SMS countries.
        /// </summary>
        bool m_CodeRequested = false;
        /// <summary>
        /// Digits taken from the SMS service response body, compared with ValidationInput text in
        /// Continue.
        /// </summary>
        string m_ValidationCode;

        /// <summary>
        /// Selects which panel RefreshViews activates.
        /// </summary>
        enum RegisterViewState
        {
            INPUT = 0,
            TERMS,
            SUCCESS
        }

        RegisterViewState m_State = RegisterViewState.INPUT;

        /// <summary>
        /// Unix-time value from EpochConverter; 0 until Refresh first sets a default.
        /// </summary>
        long m_RegBirthday = 0;

        /// <summary>
        /// Null means the form has never been initialised; Refresh uses this to apply defaults
        /// once.
        /// </summary>
        Country m_RegCountry = null;

        /// <summary>
        /// Cooldown flag that blocks repeated code requests until the RequestCode coroutine clears
        /// it.
        /// </summary>
        bool m_JustRequestCode = false;

        void Start()
        {
            m_UMStore = Flux.UserManagerStore.Instance;
            m_UMStore.RegisterRenderer(this);
        }

        void Update()
        {
            // Escape is only honoured while the store is showing the register view, so other
            // screens keep their own back handling.
            if (Input.GetKeyDown(KeyCode.Escape) && m_UMStore.RenderState == Flux.UserManagerRenderState.REGISTER)
            {
                ProcessBackButton();
            }
        }

        public override void Refresh()
        {
            // Hides the screen when the store has moved to another view.
            if (m_UMStore.RenderState != Flux.UserManagerRenderState.REGISTER)
            {
                Placeholder.SetActive(false);
                return;
            }

            //If not a guest return to login page
            if (UserManagerStore.Instance.CurrentUser != null && !UserManagerStore.Instance.CurrentUser.IsGuest)
            {
                // Returns to the terms-free input panel if terms are showing, otherwise dispatches
                // USR_VIEW_LOGIN.
                ProcessBackButton ();
            }

            // First-time defaults: the first country and a birthday one year back, which gives age
            // 1, so Continue rejects it until the user picks a real date.
            if (m_RegCountry == null)
            {
                m_RegCountry = m_UMStore.FirstCountry ;
                m_RegBirthday = PeldaNor.EpochConverter.FromDateTime(DateTime.Now.AddYears(-1));
                m_CodeRequested = false;
            }
            CountryField.text = m_RegCountry.Name;

            ToggleFields();

            // Zero means no birthday yet, so the field text and login input stay untouched.
            if (m_RegBirthday > 0)
            {
                DateTime time = PeldaNor.EpochConverter.FromUnixTime(m_RegBirthday);
                BirthdayField.text = TextHelper.SetText(UserManagerStore.ToTitleCase(time.ToString("MMMM dd, yyyy", m_UMStore.CurrentUser.CultureInfo)));

                LoginInput.interactable = true;
            }
            Placeholder.SetActive(true);

            // Every refresh lands on the input panel, discarding a terms or success view.
            m_State = RegisterViewState.INPUT;
            RefreshViews();

            // Hands the root and canvas to the slider, presumably so the form can shift when input
            // fields are focused.
            InputScreenSlider.Enable(Root, Placeholder.GetComponent<Canvas>());
        }

        void OnDestroy()
        {
            if (!m_Uregistered)
            {
                m_Uregistered = true;
                Flux.UserManagerStore.Instance.UnregisterRenderer(this);
            }
        }

        public void OpenPrivacyPolicyURL()
        {
            Application.OpenURL(AppConfig.PrivacyPolicyURL);
        }

        public void ProcessBackButton()
        {
            // From terms, back only swaps panels and keeps the typed data; from input or success
            // it leaves for the login view.
            if(m_State==RegisterViewState.TERMS)
            {
                m_State = RegisterViewState.INPUT;
                RefreshViews();
            }
            else
            {
                Flux.FluxDispatcher.Instance.Dispatch(new Flux.FluxAction(Flux.FluxActionType.USR_VIEW_LOGIN));
            }
        }

        public void Exit()
        {
            Flux.FluxDispatcher.Instance.Dispatch(new Flux.FluxAction(Flux.FluxActionType.OPEN_CATALOG));
        }

        void RefreshViews()
        {
            // Each branch turns the other two panels off before enabling its own, so exactly one
            // panel is visible.
            switch(m_State)
            {
                case RegisterViewState.INPUT:
                    TermsPanel.SetActive(false);
                    RegistrationSuccessPanel.SetActive(false);
                    InputPanel.SetActive(true);
                    break;
                case RegisterViewState.TERMS:
                    InputPanel.SetActive(false);
                    RegistrationSuccessPanel.SetActive(false);
                    TermsPanel.SetActive(true);
                    break;
                case RegisterViewState.SUCCESS:
                    TermsPanel.SetActive(false);
                    InputPanel.SetActive(false);
                    RegistrationSuccessPanel.SetActive(true);
                    break;
            }
        }    

        /// <summary>
        /// Counts whole years, subtracting one when this year's birthday is still ahead; e.g. a
        /// year difference of 18 with the birthday next month gives 17, which Continue rejects.
        /// </summary>
        static int CalculateAge(DateTime BirthDate)
        {
            int age = DateTime.Now.Year - BirthDate.Year;
            if (DateTime.Now.Month < BirthDate.Month || (DateTime.Now.Month == BirthDate.Month && DateTime.Now.Day < BirthDate.Day))
                age--;
            return age;
        }

        public void Continue()
        {
            // An open dialog blocks the action, which stops repeated taps from stacking messages
            // or coroutines.
            if (Singleton<MessageBox>.Instance.Active) return;

            int age = CalculateAge(PeldaNor.EpochConverter.FromUnixTime(m_RegBirthday));

            if (age < 18)
            {
                Singleton<MessageBox>.Instance.ShowMessageAsync(string.Empty, LanguageManager.Instance.GetTextValue("registration_noeligibility"),false, null);
                return;
            }
            
            // SMS countries require that a code was requested and typed exactly; other countries
            // require the login to be a valid email.
            if (m_RegCountry.SMS) // app regrister only for sms validation
            {
                if (!m_CodeRequested || !ValidationInput.text.Equals(m_ValidationCode))
                {
                    Singleton<MessageBox>.Instance.ShowMessageAsync(string.Empty, LanguageManager.Instance.GetTextValue("VERIFICATION_CODE_KO_MESSAGE"),false, null);
                    return;
                }
            }
            else
            {
                if (!MailValidator.IsEmail(LoginInput.text))
                {
                    Singleton<MessageBox>.Instance.ShowMessageAsync(string.Empty,LanguageManager.Instance.GetTextValue("REGISTRATION_USER_INFO_EMAIL_FORMALLY_INVALID"),false, null);
                    return;
                }
            }

            //MIN 6 & MAX 255, AT LEAST {number, lowercase}
            if (!Regex.IsMatch(PasswordInput.text, "^(?=.*\\d)(?=.*[a-z]).{6,255}$"))
            {
                Singleton<MessageBox>.Instance.ShowMessageAsync(string.Empty, LanguageManager.Instance.GetTextValue("Password_info_1") + "\n" + LanguageManager.Instance.GetTextValue("Password_info_2") + "\n" + LanguageManager.Instance.GetTextValue("Password_info_3"),false, null);
                return ;
            }

            if (!PasswordInput.text.Equals(CPasswordInput.text))
            {
                Singleton<MessageBox>.Instance.ShowMessageAsync(string.Empty, LanguageManager.Instance.GetTextValue("REGISTRATION_USER_INFO_PASSWORD_NOT_EQUAL_TO_CONFIRM_PASSWORD"),false, null);
                return;
            }

            // All local checks passed; the remote availability check and terms fetch run
            // asynchronously.
            StartCoroutine(ValidateEmailAndContinue());
        }

        private IEnumerator ValidateEmailAndContinue()
        {
            // Locks the screen for both service calls; the lock is released at the end whatever
            // the outcome.
            Singleton<ScreenlockHelper>.Instance.Toggle(true);

            SvEmailValidation request = new SvEmailValidation(LoginInput.text);
            Coroutine<IServiceRequest> r = this.StartCoroutine<IServiceRequest>(Singleton<ServiceManager>.Instance.GetService(request));
            yield return r.coroutine;

            // A null response shows no message and only unlocks the screen.
            if (r.Value != null)
            {
                int _responseCode = r.Value.ResponseCode;
                if (_responseCode == 200)
                {
                    // A 200 body containing "false" in any case continues to terms; any other 200
                    // body is treated as an address already registered.
                    if (r.Value.Body.IndexOf("false", StringComparison.OrdinalIgnoreCase) >= 0)
                    {
                        SvTerms tRequest = new SvTerms(UserManagerStore.Instance.CurrentUser.Locale.ToString(), m_RegCountry.CountryID);
                        Coroutine<IServiceRequest> rInfo = this.StartCoroutine<IServiceRequest>(Singleton<ServiceManager>.Instance.GetService(tRequest));
                        yield return rInfo.coroutine;

                        if (rInfo.Value != null && rInfo.Value.ResponseCode == 200)
                        {
                            // The SMS flag is passed so the parsed terms can depend on the flow.
                            ShowTerms(Terms.CreateFromJSON(rInfo.Value.Body, m_RegCountry.SMS));
                        }
                        else
                        {
                            Singleton<MessageBox>.Instance.ShowMessageAsync(string.Empty, LanguageManager.Instance.GetTextValue("ERROR_GENERIC_NETWORK"),false, null);
                        }
                    }
                    else
                    {
                        Singleton<MessageBox>.Instance.ShowMessageAsync(string.Empty, LanguageManager.Instance.GetTextValue("REGISTRATION_DUPLICATE_ADDRESS_DIALOG_MESSAGE"),false, null);
                    }
                }
                else
                {
                    Singleton<MessageBox>.Instance.ShowMessageAsync(string.Empty, LanguageManager.Instance.GetTextValue("ERROR_GENERIC_NETWORK"),false, null);
                }
            }
            Singleton<ScreenlockHelper>.Instance.Toggle(false);
        }

        public void ShowInfoPassword()
        {
            Singleton<MessageBox>.Instance.ShowMessageAsync(string.Empty, LanguageManager.Instance.GetTextValue("Password_info_1") + "\n" + LanguageManager.Instance.GetTextValue("Password_info_2") + "\n" + LanguageManager.Instance.GetTextValue("Password_info_3"));
        }

        void ShowTerms(Terms terms)
        {
            m_Terms = terms;
            this.Log("Showing terms");
            // Disabled until TermCallback finds every mandatory term accepted.
            RegisterButton.interactable= false;
            TermsScroler.SetTerms(terms, this.TermCallback);

            m_State = RegisterViewState.TERMS;
            RefreshViews();
        }

        void ShowSuccess()
        {
            if (m_RegCountry.SMS == true)
            {
                RegisterCompleteSubtitle.gameObject.SetActive(false);
                RegisterCompleteNotice.gameObject.SetActive(false);
            }
            else
            {
                RegisterCompleteSubtitle.gameObject.SetActive(true);
                RegisterCompleteSubtitle.text = string.Format(LanguageManager.Instance.GetTextValue("REGISTRATION_COMPLETED_MESSAGE_1"), LoginInput.text) + "\n" + LanguageManager.Instance.GetTextValue("Registration_verification");
                RegisterCompleteNotice.gameObject.SetActive(true);
            }

            m_State = RegisterViewState.SUCCESS;
            RefreshViews();
        }
            
        /// <summary>
        /// Rescans every term on each toggle, updating the one whose parsed id matches and
        /// recomputing whether all mandatory terms are accepted; e.g. with two mandatory terms and
        /// only one ticked, the button stays disabled. Int32.Parse throws on a non-numeric id.
        /// </summary>
        void TermCallback(int id, bool value)
        {
            bool newState = true;
            for(int i=0; i<m_Terms.terms_conds.Count; i++)
            {
                TermsCond aux = m_Terms.terms_conds[i];
                if(Int32.Parse(aux.id)==id)
                {
                    aux.accepted = value;
                }

                if(!aux.accepted && aux.mandatory)
                {
                    newState = false;
                }
            }

            RegisterButton.interactable = newState;
        }

        public void Register()
        {
            // Nothing to register before terms were fetched.
            if (m_Terms == null) return;

            if (Singleton<MessageBox>.Instance.Active) return;

            // Repeats TermCallback's mandatory check so that registration cannot proceed even if
            // the button state is stale.
            bool newState = true;
            for (int i = 0; i < m_Terms.terms_conds.Count; i++)
            {
                TermsCond aux = m_Terms.terms_conds[i];

                if (!aux.accepted && aux.mandatory)
                {
                    newState = false;
                }
            }

            if (newState)
            {
                // Prepare JSON body
                UserRegister registration = new UserRegister() { country = m_RegCountry.CountryID.ToString(), date_of_birth = m_RegBirthday,
                                                                 email = LoginInput.text, password = ServiceManager.ToMD5Hash(PasswordInput.text), gender = "M",
                                                                  terms_conds = new List<UserTermsCond>(), pincode = "1234"  };

                // Every term is sent with its accepted state, including optional ones left
                // unticked.
                for (int i = 0; i < m_Terms.terms_conds.Count; i++)
                {
                    TermsCond aux = m_Terms.terms_conds[i];
                    registration.terms_conds.Add(new UserTermsCond() { id = aux.id, accepted = aux.accepted });
                }

                registration.AvatarName = LanguageManager.Instance.GetTextValue("REGISTRATION_DEFAULT_PARENT_AVATAR_NAME");
                registration.ChildAvatarName = LanguageManager.Instance.GetTextValue("REGISTRATION_DEFAULT_CHILD_AVATAR_NAME");

                // The password is sent as the ServiceManager.ToMD5Hash result, never as the typed
                // text.
                string json = registration.ToJson();
                this.Log("Sending registration request");
                StartCoroutine(StartRegister(json));
            }
        }

        public void Login()
        {
            // Prevent multiple taps
            if (Singleton<MessageBox>.Instance.Active) return;

            StartCoroutine(StartLogin());
        }

        private IEnumerator StartLogin()
        {
            // Hashes the same way as Register, so the login matches the stored registration.
            string passwordHash = ServiceManager.ToMD5Hash(PasswordInput.text);

            Coroutine<bool> r = this.StartCoroutine<bool>(Singleton<ServiceManager>.Instance.Login(LoginInput.text, passwordHash));
            yield return r.coroutine;

            if (r.Value == true)
            {
                // Only a valid first child leads to the catalog; otherwise no navigation is
                // dispatched here.
                if (!Flux.UserManagerStore.Instance.IsFirstChildInvalid())
                {
                    Flux.FluxDispatcher.Instance.Dispatch(new Flux.FluxAction(Flux.FluxActionType.OPEN_CATALOG));
                }
            }
            else
            {
                Flux.FluxDispatcher.Instance.Dispatch(new Flux.FluxAction(Flux.FluxActionType.USR_VIEW_LOGIN));
            }
        }

        private IEnumerator StartRegister(string json)
        {
            Singleton<ScreenlockHelper>.Instance.Toggle(true);
            SvRegister request = new SvRegister(UserManagerStore.Instance.CurrentUser.Locale.ToString(), json);
            Coroutine<IServiceRequest> routine = this.StartCoroutine<IServiceRequest>(Singleton<ServiceManager>.Instance.GetService(request));
            yield return routine.coroutine;

            // Unlocks before inspecting the result, so either branch leaves the screen usable.
            Singleton<ScreenlockHelper>.Instance.Toggle(false);

            if (routine.Value.ResponseCode == 200)
            {
                // Extract User ID
                string userID = Regex.Match(routine.Value.Body, @"\d+").Value;

                Flux.FluxDispatcher.Instance.Dispatch(new Flux.FluxAction(Flux.FluxActionType.USR_DO_REGISTER, userID));

                // Show success panel
                ShowSuccess();
            }
            else
            {
                Singleton<MessageBox>.Instance.ShowMessageAsync(string.Empty, LanguageManager.Instance.GetTextValue("ERROR_GENERIC_NETWORK"),false, null);
            }
        }

        public void SetBirthday()
        {
            // Blocked while a dialog is open, like the other form actions.
            if (Singleton<MessageBox>.Instance.Active) return;

            DateTime time = PeldaNor.EpochConverter.FromUnixTime(m_RegBirthday);
            // The picker starts at the stored birthday and is given the previous year's number as
            // an extra bound argument.
            Singleton<MessageBox>.Instance.ShowDatePicker(LanguageManager.Instance.GetTextValue("SETTINGS_PERSONAL_ACCOUNT_DATE_OF_BIRTH"), time, DateTime.Now.Year - 1, OnBirthdayCallback);
        }

        void OnBirthdayCallback(object payload)
        {
            // The payload is cast directly to DateTime; the field shows it with the user's culture
            // and the epoch value is stored for the age check.
            DateTime time = (DateTime)payload;
            BirthdayField.text = TextHelper.SetText(UserManagerStore.ToTitleCase(time.ToString("MMMM dd, yyyy", m_UMStore.CurrentUser.CultureInfo)));
            m_RegBirthday = PeldaNor.EpochConverter.FromDateTime(time);
        }

        public void SetCountry()
        {
            Singleton<MessageBox>.Instance.ShowCountryPicker(LanguageManager.Instance.GetTextValue("REGISTRATION_USER_INFO_SELECT_COUNTRY"), m_UMStore.CountryList, m_RegCountry.CountryID, OnCountryCallback);
        }

        void OnCountryCallback(object payload)
        {
            CountryField.text = ((Country)payload).Name;
            m_RegCountry = (Country)payload;
            // Switches the login title and code widgets to match the new country's SMS flag.
            ToggleFields();
        }

        public void RequestCode()
        {
            // Empty input or an active cooldown makes the call do nothing.
            if (!string.IsNullOrEmpty(LoginInput.text) && !m_JustRequestCode)
            {
                // Numbers without a leading "+" get "+86" prepended, so "0123" becomes "+860123",
                // and the input field is updated to show it.
                if (!LoginInput.text.StartsWith("+"))
                {
                    LoginInput.text = "+86" + LoginInput.text;
                }
                    
                m_JustRequestCode = true;
                StartCoroutine(RequestCode(LoginInput.text));
            }
        }

        private IEnumerator RequestCode(string phone)
        {
            Singleton<ScreenlockHelper>.Instance.Toggle(true);
            SvSMSValidation request = new SvSMSValidation(UserManagerStore.Instance.CurrentUser.Locale.ToString(), phone);
            Coroutine<IServiceRequest> routine = this.StartCoroutine<IServiceRequest>(Singleton<ServiceManager>.Instance.GetService(request));
            yield return routine.coroutine;

            Singleton<ScreenlockHelper>.Instance.Toggle(false);

            // On success the digits in the body become the expected code, the code field appears,
            // and further requests stay blocked for 30 seconds.
            if (routine.Value.ResponseCode == 200)
            {
                m_ValidationCode = Regex.Match(routine.Value.Body, @"\d+").Value;
                this.Log("Code received");
                m_CodeRequested = true;
                ToggleFields();
                yield return new WaitForSeconds(30f);
                m_JustRequestCode = false;
            }
            else if(routine.Value.ResponseCode == 482)
            {
                Singleton<MessageBox>.Instance.ShowMessageAsync(string.Empty, LanguageManager.Instance.GetTextValue("SENDING_SMS_KO_MESSAGE"),false, null);
                yield return new WaitForSeconds(10f);
                m_JustRequestCode = false;
            }
            else if(routine.Value.ResponseCode == 483)
            {
                Singleton<MessageBox>.Instance.ShowMessageAsync(string.Empty, LanguageManager.Instance.GetTextValue("PHONE_ALREDY_REGISTERED_MESSAGE"),false, null);
                yield return new WaitForSeconds(10f);
                m_JustRequestCode = false;
            }
            else
            {
                m_JustRequestCode = false;
            }
        }

        /// <summary>
        /// The code input's parent container is shown only in SMS countries after a code was
        /// received.
        /// </summary>
        void ToggleFields()
        {
            if (m_RegCountry.SMS)
            {
                 TextHelper.SetText(LoginTitle, LanguageManager.Instance.GetTextValue("LABEL_INSERT_PHONE_HINT"));
                ValidationButton.gameObject.SetActive(true);
                ValidationInput.transform.parent.gameObject.SetActive(m_CodeRequested);
            }
            else
            {
                TextHelper.SetText(LoginTitle, LanguageManager.Instance.GetTextValue("registration_field_1"));
                ValidationButton.gameObject.SetActive(false);
                ValidationInput.transform.parent.gameObject.SetActive(false);
            }
        }
    }
}
