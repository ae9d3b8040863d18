/*
 * Shows the login screen and its sub-panels (login form, about, and two password-recovery steps)
 * while the user-manager store is in its Login render state, and hides all of them otherwise. The
 * store calls Refresh on every change, and Refresh picks the placeholder label and shows the panel
 * for the current local view state. Button handlers change that view state and redraw through
 * RefreshViews, which also dispatches one analytics screen event per distinct state. Login and
 * password recovery run as coroutines against ServiceManager, and recovery locks the screen until
 * the request is answered.
 */
using System.Collections;
using FluxUnity;
using UserManagerRenderState = Flux.UserManagerRenderState;
using UnityEngine;
using UnityEngine.UI;

namespace PeldaNor
{
    public class LoginRenderer : FluxBaseRenderer
    {
        /// <summary>
        /// Enabled on every Login refresh with Root and the Canvas component of Placeholder, so
        /// Placeholder must carry a Canvas.
        /// </summary>
        public InputScreenSlider InputScreenSlider;

        public GameObject Placeholder;
        public RectTransform Root;
        public GameObject LoginPanel;
        public GameObject ForgotW1Panel;
        public GameObject ForgotW2Panel;
        public GameObject AboutPanel;
        public InputField EmailInput;
        public Text EmailPlaceholder;
        public InputField PasswordInput;

        private UserManagerStore _Store;
        /// <summary>
        /// Set on the first OnDestroy so the observer is unregistered at most once.
        /// </summary>
        private bool _Uregistered = false;
        /// <summary>
        /// Blocks a second Login call while one is still running; it is cleared only after the
        /// ServiceManager login coroutine finishes.
        /// </summary>
        private bool _LoginStarted;
        private LoginViewState _State;
        private bool _Exiting;
        /// <summary>
        /// Last state sent to analytics; null until the first RefreshViews call.
        /// </summary>
        private LoginViewState? _LastLoged;

        #region Life cycle
        private void Start()
        {
            _Store = FluxBaseMonoBehaviourStore<UserManagerStore>.Instance;
            _Store.RegisterObserver(this);
            _LoginStarted = false;
            _State = LoginViewState.Login;
        }

        private void Update()
        {
            // Escape is acted on only while the store is in the Login render state, because
            // RegisterRenderer reacts to the same key in its own state.
            if (Input.GetKeyDown(KeyCode.Escape))
            {
                if (_Store.RenderState == UserManagerRenderState.Login)
                {
                    ProcessBackButton();
                }
            }
        }

        public override void Refresh(IFluxEvent refreshEvent)
        {
            if (_Store.RenderState != UserManagerRenderState.Login)
            {
                LoginPanel.SetActive(false);
                ForgotW1Panel.SetActive(false);
                ForgotW2Panel.SetActive(false);
                AboutPanel.SetActive(false);
                Placeholder.SetActive(false);
            }
            else
            {
                // If a non-guest user is present and IsFirstChildInvalid() is false, the back
                // handling runs first, and in the Login view that asks ContentManager to close the
                // external content.
                if (FluxBaseMonoBehaviourStore<UserManagerStore>.Instance.CurrentUser != null &&
                    !FluxBaseMonoBehaviourStore<UserManagerStore>.Instance.CurrentUser.IsGuest &&
                    !FluxBaseMonoBehaviourStore<UserManagerStore>.Instance.IsFirstChildInvalid())
                {
                    ProcessBackButton();
                }

                Placeholder.SetActive(true);
                RefreshViews();

                // The phone label is used when the first country has its SMS flag set or the
                // current user's upper-cased country code contains "ZH", and the email label
                // otherwise.
                if ((_Store.FirstCountry != null && _Store.FirstCountry.SMS)
                    || (_Store.CurrentUser != null && _Store.CurrentUser.CurrentCountryCode.ToUpper().Contains("ZH")))
                {
                    TextHelper.SetText(EmailPlaceholder, UnitySingleton<MKLanguageManager>.Instance.GetTextValue("PHONE_LABEL"), true);
                }
                else
                {
                    TextHelper.SetText(EmailPlaceholder, UnitySingleton<MKLanguageManager>.Instance.GetTextValue("LOGIN_EMAIL"), true);
                }

                InputScreenSlider.Enable(Root, Placeholder.GetComponent<Canvas>());
            }
        }
        #endregion

        private void RefreshViews()
        {
            // Each case turns off the other three panels and turns on one, so exactly one panel is
            // visible for any defined state.
            switch (_State)
            {
            case LoginViewState.Login:
                ForgotW1Panel.SetActive(false);
                ForgotW2Panel.SetActive(false);
                AboutPanel.SetActive(false);
                LoginPanel.SetActive(true);
                break;
            case LoginViewState.About:
                ForgotW1Panel.SetActive(false);
                ForgotW2Panel.SetActive(false);
                LoginPanel.SetActive(false);
                AboutPanel.SetActive(true);
                break;
            case LoginViewState.ForgotPasswordStep1:
                LoginPanel.SetActive(false);
                ForgotW2Panel.SetActive(false);
                AboutPanel.SetActive(false);
                ForgotW1Panel.SetActive(true);
                break;
            case LoginViewState.ForgotPasswordStep2:
                ForgotW1Panel.SetActive(false);
                LoginPanel.SetActive(false);
                AboutPanel.SetActive(false);
                ForgotW2Panel.SetActive(true);
                break;
            }
            LogScreen();
        }

        private void OnDestroy()
        {
            if (!_Uregistered)
            {
                _Uregistered = true;
                // Unregisters only if the store still exists at destroy time.
                if (FluxBaseMonoBehaviourStore<UserManagerStore>.InstanceExists)
                {
                    FluxBaseMonoBehaviourStore<UserManagerStore>.Instance.UnregisterObserver(this);
                }
            }
        }

        public void Login()
        {
            // Taps are ignored while a message box is open or a login is already running.
            if (_LoginStarted || UnitySingleton<MessageBox>.Instance.Active)
                return;

            _LoginStarted = true;
            StartCoroutine(StartLogin());
        }

        private IEnumerator StartLogin()
        {
            var passwordMd5 = ServiceManager.ToMD5Hash(PasswordInput.text);
            var email = EmailInput.text;
            if (!email.Contains("@") && !email.StartsWith("+"))
            {
                email = "+86" + email;
                EmailInput.text = email;
            }
            var login = this.StartCoroutine<bool>(UnitySingleton<ServiceManager>.Instance.Login(email, passwordMd5));

            yield return login.coroutine;

            _LoginStarted = false;
        }

        public void RecoverPassword(string email)
        {
            StartCoroutine(StartPasswordRecovery(email));
        }

        private IEnumerator StartPasswordRecovery(string email)
        {
            // The screen is locked and the lock coroutine is awaited before the request is sent.
            // Every branch below unlocks, either at once or from the message box callback.
            var screenlockStart = this.StartCoroutine<bool>(ToggleScreenlock(true));
            yield return screenlockStart.coroutine;
            // Needs a non-null CurrentUser, because its locale string is sent along with the
            // email.
            var aPasswordRecovery = FluxBaseMonoBehaviourStore<UserManagerStore>.Instance.CurrentUser.Locale.ToString();
            var service = new SvPasswordRecovery(aPasswordRecovery, email);
            var request = this.StartCoroutine<IServiceRequest>(UnitySingleton<ServiceManager>.Instance.GetService(service));
            yield return request.coroutine;

            // Only the 200 branch moves on to step 2. Codes 476 and 465 each get their own
            // message, and any other code shows the service-unavailable text.
            if (request.Value.ResponseCode == 200)
            {
                StartCoroutine(ToggleScreenlock(false));
                _State = LoginViewState.ForgotPasswordStep2;
                RefreshViews();
            }
            else if (request.Value.ResponseCode == 476)
            {
                UnitySingleton<MessageBox>.Instance.ShowMessageAsync(
                    "",
                    UnitySingleton<MKLanguageManager>.Instance.GetTextValue("ERROR_MESSAGE_EMAIL_NOT_VERIFIED"),
                    false,
                    a => { StartCoroutine(ToggleScreenlock(false)); },
                    null);
            }
            else if (request.Value.ResponseCode == 465)
            {
                UnitySingleton<MessageBox>.Instance.ShowMessageAsync(
                    "",
                    UnitySingleton<MKLanguageManager>.Instance.GetTextValue(
                        "SETTINGS_INVITE_FAMILY_DIARY_MESSAGE_EMAIL_IS_NOT_VALID"),
                    false,
                    a => { StartCoroutine(ToggleScreenlock(false)); },
                    null);
            }
            else
            {
                UnitySingleton<MessageBox>.Instance.ShowMessageAsync(
                    "",
                    UnitySingleton<MKLanguageManager>.Instance.GetTextValue(
                        "ERROR_MESSAGE_SERVICE_UNAVAILABLE"),
                    false,
                    a => { StartCoroutine(ToggleScreenlock(false)); },
                    null);
            }
        }

        public void ForgotPassword()
        {
            _State = LoginViewState.ForgotPasswordStep1;
            RefreshViews();
        }

        public void Register()
        {
            MKDispatcher.Instance.Dispatch(new MK_USR_VIEW_REGISTER());
        }

        public void About()
        {
            _State = LoginViewState.About;
            RefreshViews();
        }

        public void ProcessBackButton()
        {
            if (_State == LoginViewState.Login)
            {
                if (!_Exiting)
                {
                    _Exiting = true;
                    ContentManager.CloseExternalContent();
                }
            }
            else
            {
                // The panels are switched here directly rather than through RefreshViews, so going
                // back to the login view dispatches no analytics event.
                ForgotW1Panel.SetActive(false);
                ForgotW2Panel.SetActive(false);
                AboutPanel.SetActive(false);
                LoginPanel.SetActive(true);
                _State = LoginViewState.Login;
            }
        }

        private IEnumerator ToggleScreenlock(bool isON)
        {
            // When unlocking and no screenlock instance exists there is nothing to hide, so the
            // coroutine yields false and ends without waiting for one.
            if (!isON && AssetSingleton<ScreenlockHelper>.Instance == null)
            {
                yield return false;
                yield break;
            }

            var screenlockStart = this.StartCoroutine<ScreenlockHelper>(AssetSingleton<ScreenlockHelper>.WaitForInstance());
            yield return screenlockStart.coroutine;
            AssetSingleton<ScreenlockHelper>.Instance.Toggle(isON);
            AssetSingleton<ScreenlockHelper>.Instance.gameObject.transform.position = new Vector3(0f, 0f, -2);

            yield return true;
        }

        private void LogScreen()
        {
            // An event is sent only when the state differs from the last logged one, so redrawing
            // the same view, for example on repeated refreshes, logs it once.
            if (_LastLoged == null || (_LastLoged ?? LoginViewState.About) != _State)
            {
                _LastLoged = _State;
                MKDispatcher.Instance.Dispatch(new TrackAnalyticsScreenAction { ScreenName = _State.ToString() });
            }
        }

        /// <summary>
        /// The member names are sent to analytics through ToString, so renaming one changes the
        /// reported screen name.
        /// </summary>
        private enum LoginViewState
        {
            Login,
            About,
            ForgotPasswordStep1,
            ForgotPasswordStep2
        }
    }
}
