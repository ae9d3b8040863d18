/*
 * Drives the first registration step: birthday, country, login, an SMS code for SMS countries, and
 * a password. The login is a phone number when the country's SMS flag is set and an email
 * otherwise. Three FieldValidators report changes to OnFieldUpdate, which fills the step progress
 * image and toggles the continue animations. Continue runs local checks in order, then
 * ValidateEmailAndContinue asks the server whether the login is free and fetches terms before
 * raising OnContinue. Start subscribes to validators that OnEnable looks up, so it relies on Unity
 * calling OnEnable first.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System;
using System.Collections.Generic;
using PeldaNor;
using FluxUnity;
using System.Text.RegularExpressions;

namespace PeldaNor
{
    public class RegisterInput : MonoBehaviour
    {
        public Text CountryField;
        public Text BirthdayField;

        public Button ValidationButton;

        public Text LoginTitle;
        public Text LoginExample;

        public InputField LoginInput;
        public InputField ValidationInput;
        public InputField PasswordInput;

        public Button ContinueButton;
        public Animator ProgressBarAnimator;
        public Image Step1Image;

        /// <summary>
        /// Raised with the collected fields and the parsed terms once every check passes; nothing
        /// happens if there is no subscriber.
        /// </summary>
        public event RegistrationStep1 OnContinue;

        /// <summary>
        /// Birthday as Unix seconds from EpochConverter.FromDateTime; set to 25 years before now on
        /// the first enable.
        /// </summary>
        private long _RegBirthday;
        /// <summary>
        /// Country, birthday and _CodeRequested are initialised only while this is null, so they
        /// persist across disable and re-enable.
        /// </summary>
        private Country _RegCountry;
        private UserManagerStore _UMStore;

        private bool _CodeRequested;
        /// <summary>
        /// Digits taken from the SMS service reply; Continue compares the entered code with it.
        /// </summary>
        private string _ValidationCode;

        /// <summary>
        /// Throttle flag, set when a code request starts and checked by RequestCode. It clears 30
        /// seconds after a success, 10 seconds after a 482 or 483 reply, or at once on any other
        /// reply.
        /// </summary>
        private bool _JustRequestCode;

        /// <summary>
        /// Components found on the matching input fields in OnEnable.
        /// </summary>
        private FieldValidator _LoginValidator;
        private FieldValidator _PasswordValidator;
        private FieldValidator _CodeValidator;

        private Animator _ContinueAnimator;
        private Animator _ProgressAnimator;

        private void Start()
        {
            _LoginValidator.OnUpdate.AddListener(OnFieldUpdate);
            _PasswordValidator.OnUpdate.AddListener(OnFieldUpdate);
            _CodeValidator.OnUpdate.AddListener(OnFieldUpdate);
        }

        public void OnFieldUpdate()
        {

            // Starts at 2, and each passing check adds one, so the fill ranges from 0.4 to 1.0.
            // Example: valid login, invalid password and a non-SMS country give 4 and a fill of
            // 0.8. Only 5 marks the step complete.
            int checks = 2;

            if(_LoginValidator.IsValid)
            {
                checks++;
            }

            if(_PasswordValidator.IsValid)
            {
                checks++;
            }

            // Countries without SMS have no code field, so this check counts as passed for them.
            if(_CodeValidator.IsValid || !_RegCountry.SMS)
            {
                checks++;
            }

            bool step = (checks == 5);

            Step1Image.fillAmount = checks / 5.0F;
            ProgressBarAnimator.SetBool("", step);
            ProgressBarAnimator.SetBool("Button", step);
            _ContinueAnimator.SetBool("Valid", step);
            ProgressBarAnimator.SetBool("Step_01", true);
        }

        public void OnEnable()
        {

            _UMStore = FluxBaseMonoBehaviourStore<UserManagerStore>.Instance;

            if (_LoginValidator == null)
            {
                _LoginValidator = LoginInput.GetComponent<FieldValidator>();
            }

            if (_PasswordValidator == null)
            {
                _PasswordValidator = PasswordInput.GetComponent<FieldValidator>();
            }

            if (_CodeValidator == null)
            {
                _CodeValidator = ValidationInput.GetComponent<FieldValidator>();
            }

            if (_ContinueAnimator == null)
            {
                _ContinueAnimator = ContinueButton.GetComponent<Animator>();
            }

            // First enable only: the country defaults to the store's FirstCountry and the birthday
            // to 25 years ago.
            if (_RegCountry == null)
            {
                _RegCountry = _UMStore.FirstCountry;
                _RegBirthday = EpochConverter.FromDateTime(DateTime.Now.AddYears(-25)); //Hack: 25 years old
                _CodeRequested = false;
            }

            // Fallback when FirstCountry is null; an empty CountryList throws here.
            if (_RegCountry == null)
            {
                _RegCountry = _UMStore.CountryList[0];
            }

            if (_RegCountry.SMS)
            {
                _LoginValidator.Type = FieldType.PhoneNumber;
            }
            else
            {
                _LoginValidator.Type = FieldType.Email;
            }

            // A birthday before 1970 gives a negative value, and then the label and login input
            // are left as they were.
            if (_RegBirthday > 0)
            {
                DateTime date = EpochConverter.FromUnixTime(_RegBirthday);
                BirthdayField.text = TextHelper.SetText(UserManagerStore.ToTitleCase(date.ToString("MMMM dd, yyyy", _UMStore.CurrentUser.CultureInfo)));
                LoginInput.interactable = true;
            }

            // Login and password are cleared on every enable, while country and birthday are kept.
            LoginInput.text = "";
            PasswordInput.text = "";

            TextHelper.SetText(CountryField, _RegCountry.Name);

            ToggleFields();
            OnFieldUpdate();
        }

        public void SetBirthday()
        {
            // Ignored while a message box is open, as in Continue.
            if (MessageBox.Instance.Active)
                return;

            DateTime date = EpochConverter.FromUnixTime(_RegBirthday);

            MessageBox.Instance.ShowDatePicker(MKLanguageManager.Instance.GetTextValue("SETTINGS_PERSONAL_ACCOUNT_DATE_OF_BIRTH"), date, DateTime.Now.Year, OnBirthdayCallback);
        }

        private void OnBirthdayCallback(object payload)
        {
            DateTime date = (DateTime)payload;
            BirthdayField.text = TextHelper.SetText(UserManagerStore.ToTitleCase(date.ToString("MMMM dd, yyyy", _UMStore.CurrentUser.CultureInfo)));
            // Stored as Unix seconds. FromUnixTime returns it as UTC with the same calendar
            // fields, which CalculateAge compares.
            _RegBirthday = EpochConverter.FromDateTime(date);

            if (CalculateAge(EpochConverter.FromUnixTime(_RegBirthday)) < 18)
            {
                // Invoke finds the method by its name string, so renaming
                // ShowRegistrationNoEligibilityPopupAndExit stops the delayed popup without a
                // compile error.
                Invoke("ShowRegistrationNoEligibilityPopupAndExit", 1.5f);
            }

        }

        private void ShowRegistrationNoEligibilityPopupAndExit()
        {
            MessageBox.Instance.ShowMessageAsync("",
                MKLanguageManager.Instance.GetTextValue("registration_noeligibility"), false,
                (object _) =>
                {
                    // Closing this popup leaves the registration content entirely.
                    ContentManager.CloseExternalContent();
                }
            );
        }

        public void SetCountry()
        {

            List<Country> allCountries = _UMStore.CountryList;

            MessageBox.Instance.ShowCountryPicker(MKLanguageManager.Instance.GetTextValue("REGISTRATION_USER_INFO_SELECT_COUNTRY")
                , allCountries
                , _RegCountry.CountryID
                , OnCountryCallback);
        }

        private void OnCountryCallback(object payload)
        {
            TextHelper.SetText(CountryField, ((Country)payload).Name);
            _RegCountry = (Country)payload;

            // Changing country switches how the login validator checks the field and which fields
            // ToggleFields shows.
            if (_RegCountry.SMS)
            {
                _LoginValidator.Type = FieldType.PhoneNumber;
            }
            else
            {
                _LoginValidator.Type = FieldType.Email;
            }

            ToggleFields();
            OnFieldUpdate();
        }

        public void RequestCode()
        {

            // An empty login and a request inside the throttle window both end at the same error
            // message.
            if (!string.IsNullOrEmpty(LoginInput.text) && !_JustRequestCode)
            {
                if (!LoginInput.text.StartsWith("+"))
                {
                    // A number without a leading plus gets +86 in front, and the field text is
                    // updated too: "13800000000" becomes "+8613800000000".
                    LoginInput.text = "+86" + LoginInput.text;
                }

                _JustRequestCode = true;
                StartCoroutine(RequestCode(LoginInput.text));
            }
            else
            {
                MessageBox.Instance.ShowMessageAsync("", MKLanguageManager.Instance.GetTextValue("ERROR_MESSAGE_INVALID_JSON"));
            }
        }

        private IEnumerator RequestCode(string phone)
        {
            // Not awaited, so the request may start before the lock finishes turning on.
            StartCoroutine(ToggleScreenlock(true));

            SvSMSValidation service = new SvSMSValidation(UserManagerStore.Instance.CurrentUser.Locale.ToString(), phone);

            Coroutine<IServiceRequest> routine = this.StartCoroutine<IServiceRequest>(ServiceManager.Instance.GetService(service));
            yield return routine.coroutine;

            StartCoroutine(ToggleScreenlock(false));

            if (routine.Value.ResponseCode == 200)
            {

                //Hack: Extracts the code and puts into validation String field.
                _ValidationCode = Regex.Match(routine.Value.Body, @"\d+").Value;

                // The first run of digits in the body becomes the code, e.g. {"code":"4821"} gives
                // 4821; earlier digits anywhere in the body would be taken instead. The validator
                // is looked up again in case OnEnable has not cached it.
                if (_CodeValidator == null)
                {
                    _CodeValidator = ValidationInput.GetComponent<FieldValidator>();
                }

                // The code field's validator now accepts only this value, which feeds the third
                // check in OnFieldUpdate.
                _CodeValidator.ValidationString = _ValidationCode;

                _CodeRequested = true;
                // Reveals the code field now that _CodeRequested is true.
                ToggleFields();

                //Disallow spam, wait 30 secs to re-request the code
                yield return new WaitForSeconds(30F);
                _JustRequestCode = false;
            }
            else if (routine.Value.ResponseCode == 482)
            {
                MessageBox.Instance.ShowMessageAsync("", MKLanguageManager.Instance.GetTextValue("SENDING_SMS_KO_MESSAGE"));
                yield return new WaitForSeconds(10F);
                _JustRequestCode = false;
            }
            else if (routine.Value.ResponseCode == 483)
            {
                MessageBox.Instance.ShowMessageAsync("", MKLanguageManager.Instance.GetTextValue("PHONE_ALREDY_REGISTERED_MESSAGE"));
                yield return new WaitForSeconds(10F);
                _JustRequestCode = false;
            }
            else
            {
                // Any other reply releases the throttle at once, with no message.
                _JustRequestCode = false;
            }

        }

        private void ToggleFields()
        {
            // In SMS mode the code field shows only after a successful code request. Otherwise
            // both the validate button and the code field are hidden.
            if (_RegCountry.SMS)
            {
                TextHelper.SetText(LoginTitle, MKLanguageManager.Instance.GetTextValue("LABEL_INSERT_PHONE_HINT"));
                TextHelper.SetText(LoginExample, MKLanguageManager.Instance.GetTextValue("PHONE_LABEL"));

                ValidationButton.gameObject.SetActive(true);
                ValidationInput.transform.parent.gameObject.SetActive(_CodeRequested);
            }
            else
            {
                TextHelper.SetText(LoginTitle, MKLanguageManager.Instance.GetTextValue("registration_field_1"));
                TextHelper.SetText(LoginExample, MKLanguageManager.Instance.GetTextValue("EMAIL_LABEL"));

                ValidationButton.gameObject.SetActive(false);
                ValidationInput.transform.parent.gameObject.SetActive(false);
            }
        }

        public void Continue()
        {

            // Checks run in a fixed order, and the first failure shows a message and returns. The
            // order is: open message box, birthday label, age, login format, SMS code, password,
            // then server validation.
            if (MessageBox.Instance.Active)
                return;

            if (string.IsNullOrEmpty(BirthdayField.text))
            {
                MessageBox.Instance.ShowMessageAsync("", MKLanguageManager.Instance.GetTextValue("ERROR_MESSAGE_MANDATORY_FIELD")
                    , false
                    , (object _) =>
                    {
                        // Plays the birthday row's "Invalid" animation after the message is
                        // closed.
                        BirthdayField.transform.parent.gameObject.GetComponent<Animator>().SetTrigger("Invalid");
                    }
                 );

                return;
            }

            if (CalculateAge(EpochConverter.FromUnixTime(_RegBirthday)) < 18)
            {
                MessageBox.Instance.ShowMessageAsync("",
                    MKLanguageManager.Instance.GetTextValue("registration_noeligibility"), false,
                    (object _) => {
                        
                        // An underage user is sent to the hub instead of continuing.
                        FluxDispatcher<MKDispatcher>.Instance.Dispatch(new MKOpenHub()); 
                    }
                );

                return;
            }

            if (_RegCountry.SMS)
            {
                if (!MailValidator.IsPhone(LoginInput.text))
                {
                    MessageBox.Instance.ShowMessageAsync("", MKLanguageManager.Instance.GetTextValue("ERROR_MESSAGE_INVALID_JSON"), false,
                        (object _) =>
                        {
                        }
                    );

                    return;
                }

                // Fails if no code was requested yet or if the entry differs from the stored code;
                // the comparison is exact.
                if (!_CodeRequested || !(ValidationInput.text.Equals(_ValidationCode)))
                {
                    MessageBox.Instance.ShowMessageAsync("", MKLanguageManager.Instance.GetTextValue("VERIFICATION_CODE_KO_MESSAGE"), false,
                        (object _) =>
                        {
                        }
                    );

                    return;
                }
                

            }
            else
            {
                if (!MailValidator.IsEmail(LoginInput.text))
                {
                    MessageBox.Instance.ShowMessageAsync("", MKLanguageManager.Instance.GetTextValue("REGISTRATION_USER_INFO_EMAIL_FORMALLY_INVALID"), false,
                        (object _) =>
                        {
                        }
                    );

                    return;
                }
            }



            // Requires 6 to 255 characters with at least one digit and one letter: "abc123"
            // passes, while "abcdef" and "12345" fail.
            if (!Regex.IsMatch(PasswordInput.text, @"^(?=.*\d)(?=.*[a-zA-Z]).{6,255}$"))
            {
                MessageBox.Instance.ShowMessageAsync("", MKLanguageManager.Instance.GetTextValue("Password_info_1") + "\n" + MKLanguageManager.Instance.GetTextValue("Password_info_2") + "\n" + MKLanguageManager.Instance.GetTextValue("Password_info_3"), false,
                    (object _) =>
                    {
                    }
                );

                return;
            }

            StartCoroutine(ValidateEmailAndContinue());

        }

        private IEnumerator ValidateEmailAndContinue()
        {
            Coroutine<bool> coroutine = this.StartCoroutine<bool>(ToggleScreenlock(true));
            yield return coroutine.coroutine;

            // The login text is sent whether it is an email or a phone number.
            SvEmailValidation serviceEmail = new SvEmailValidation(LoginInput.text);
            Coroutine<IServiceRequest> routineEmail = this.StartCoroutine<IServiceRequest>(ServiceManager.Instance.GetService(serviceEmail));
            yield return routineEmail.coroutine;

            if (routineEmail.Value != null)
            {
                // Unlocks before handling the reply, so the terms request below runs without the
                // lock.
                this.StartCoroutine<bool>(ToggleScreenlock(false));

                switch (routineEmail.Value.ResponseCode)
                {
                    case 200:
                        {
                            // A "false" anywhere in the body, in any case, lets registration
                            // proceed. Any other 200 body gets the duplicate-address message.
                            if (routineEmail.Value.Body.IndexOf("false", StringComparison.OrdinalIgnoreCase) >= 0)
                            {
                                SvTerms serviceTerms = new SvTerms(UserManagerStore.Instance.CurrentUser.Locale.ToString(), _RegCountry.CountryID);
                                Coroutine<IServiceRequest> routine = this.StartCoroutine<IServiceRequest>(ServiceManager.Instance.GetService(serviceTerms));
                                yield return routine.coroutine;

                                if (routine.Value.ResponseCode == 200)
                                {

                                    if (OnContinue != null)
                                    {
                                        RegistrationInputFields inputFields = new RegistrationInputFields
                                        {
                                            Birthday = _RegBirthday,
                                            Login = LoginInput.text,
                                            Country = _RegCountry,
                                            Password = PasswordInput.text
                                        };

                                        // Terms.CreateFromJSON receives the SMS flag along with
                                        // the body.
                                        OnContinue(inputFields, Terms.CreateFromJSON(routine.Value.Body, _RegCountry.SMS));
                                    }
                                }
                                else
                                {
                                    MessageBox.Instance.ShowMessageAsync("", MKLanguageManager.Instance.GetTextValue("ERROR_GENERIC_NETWORK"), false, null, null);
                                }
                            }
                            else
                            {
                                MessageBox.Instance.ShowMessageAsync("", MKLanguageManager.Instance.GetTextValue("REGISTRATION_DUPLICATE_ADDRESS_DIALOG_MESSAGE"), false, null, null);
                            }
                        }
                        break;

                    default:
                        {
                            MessageBox.Instance.ShowMessageAsync("", MKLanguageManager.Instance.GetTextValue("ERROR_GENERIC_NETWORK"), false, null, null);
                        }
                        break;
                }

            }
        }

        /// <summary>
        /// Shows the same three password rules that Continue shows when a password is rejected.
        /// </summary>
        public void ShowInfoPassword()
        {
            MessageBox.Instance.ShowMessageAsync("", MKLanguageManager.Instance.GetTextValue("Password_info_1") + "\n" + MKLanguageManager.Instance.GetTextValue("Password_info_2") + "\n" + MKLanguageManager.Instance.GetTextValue("Password_info_3"), false, null, null);

        }

        /// <summary>
        /// Year difference, minus one if this year's birthday is still ahead. Born month 6 day 15,
        /// then on month 6 day 14 of a year 18 later, gives 18 - 1 = 17. Compares local current
        /// time with the birthday's fields.
        /// </summary>
        private static int CalculateAge(DateTime BirthDate)
        {

            int age = DateTime.Now.Year - BirthDate.Year;

            // Birthday not reached yet this year
            if (DateTime.Now.Month < BirthDate.Month || (DateTime.Now.Month == BirthDate.Month && DateTime.Now.Day < BirthDate.Day))
                age--;

            return age;
        }

        /// <summary>
        /// Same lock helper as in AboutFetcher, but places the lock at z = -2. Turning off with no
        /// instance yields false without waiting; turning on waits for the instance.
        /// </summary>
        private IEnumerator ToggleScreenlock(bool isON)
        {

            if (!isON && AssetSingleton<ScreenlockHelper>.Instance == null)
            {
                yield return false;
                yield break;
            }

            Coroutine<ScreenlockHelper> routine = this.StartCoroutine<ScreenlockHelper>(AssetSingleton<ScreenlockHelper>.WaitForInstance());
            yield return routine.coroutine;

            AssetSingleton<ScreenlockHelper>.Instance.Toggle(isON);
            AssetSingleton<ScreenlockHelper>.Instance.gameObject.transform.position = new Vector3(0F, 0F, -2F);
            yield return true;
        }
    }
}
