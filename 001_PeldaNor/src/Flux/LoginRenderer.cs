/*
 * Runs the login screen: it shows one of four panels, sends credentials to ServiceManager, and
 * runs password recovery. Start registers the component as an observer of UserManagerStore.
 * Refresh, the FluxBaseRenderer override, hides everything unless the store's render state is
 * Login. A private view state picks the visible panel, and ForgotPassword, About,
 * ProcessBackButton and a successful recovery change it. The Escape key and ProcessBackButton step
 * back from a sub-panel to the login panel, or dispatch OPEN_CATALOG when already there.
 * Coroutines lock the screen through ScreenlockHelper while password recovery runs.
 */
using UnityEngine;
using UnityEngine.UI;
using PeldaNor;
using System.Collections;

namespace Flux
{
    public class LoginRenderer : FluxBaseRenderer
    {
        /// <summary>
        /// Chooses which panel is visible. RefreshViews turns on exactly one panel for each value
        /// and turns the other three off.
        /// </summary>
        private enum LoginViewState
        {
            LOGIN,
            ABOUT,
            FORGOT_S1,
            FORGOT_S2
        }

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

        private UserManagerStore m_UMStore;
        /// <summary>
        /// Guards OnDestroy so that the store unregistration runs at most once.
        /// </summary>
        private bool m_Uregistered;
        /// <summary>
        /// Set by Login and cleared when StartLogin's service coroutine ends, so repeated taps
        /// cannot start overlapping logins.
        /// </summary>
        private bool m_LoginStarted;
        private LoginViewState m_State;

        /// <summary>
        /// Caches the store singleton and subscribes to it. The view state starts at LOGIN, so the
        /// first visible Refresh shows the login panel.
        /// </summary>
        private void Start()
        {
            m_UMStore = UserManagerStore.Instance;
            m_UMStore.RegisterObserver(this);

            m_LoginStarted = false;
            m_State = LoginViewState.LOGIN;
        }

        private void Update()
        {
            // Escape is handled only while the store is in the Login render state, so a hidden
            // login screen does not react to it.
            if (Input.GetKeyDown(KeyCode.Escape) && m_UMStore.RenderState == UserManagerRenderState.Login)
            {
                ProcessBackButton();
            }
        }

        public override void Refresh(IFluxEvent refreshEvent)
        {
            // Outside the Login state all four panels and the placeholder are hidden. m_State is
            // left as it is, so coming back restores the same sub-panel.
            if (m_UMStore.RenderState != UserManagerRenderState.Login)
            {
                LoginPanel.SetActive(false);

                ForgotW1Panel.SetActive(false);
                ForgotW2Panel.SetActive(false);
                AboutPanel.SetActive(false);

                Placeholder.SetActive(false);

                return;
            }

            // For a signed-in non-guest user whose first child is valid, this runs the back
            // action. In the LOGIN state that dispatches OPEN_CATALOG; in any other state it
            // returns to the login panel. The rest of Refresh still runs afterwards.
            if (UserManagerStore.Instance.CurrentUser != null && !UserManagerStore.Instance.CurrentUser.IsGuest && !UserManagerStore.Instance.IsFirstChildInvalid())
            {
                ProcessBackButton();
            }

            Placeholder.SetActive(true);
            RefreshViews();

            // The identifier field's placeholder shows the phone label when the store's first
            // country has its SMS flag set, and the email label otherwise.
            if (m_UMStore.FirstCountry != null && m_UMStore.FirstCountry.SMS)
            {
                TextHelper.SetText(EmailPlaceholder, Singleton<MKLanguageManager>.Instance.GetTextValue("PHONE_LABEL"), true);
            }
            else
            {
                TextHelper.SetText(EmailPlaceholder, Singleton<MKLanguageManager>.Instance.GetTextValue("LOGIN_EMAIL"), true);
            }

            InputScreenSlider.Enable(Root, Placeholder.GetComponent<Canvas>());
        }
        
        /// <summary>
        /// Applies m_State to the panels by switching off the three unrelated panels before
        /// activating the chosen one.
        /// </summary>
        private void RefreshViews()
        {
            switch (m_State)
            {
                case LoginViewState.LOGIN:
                    ForgotW1Panel.SetActive(false);
                    ForgotW2Panel.SetActive(false);

                    AboutPanel.SetActive(false);

                    LoginPanel.SetActive(true);
                    break;

                case LoginViewState.ABOUT:
                    ForgotW1Panel.SetActive(false);
                    ForgotW2Panel.SetActive(false);

                    LoginPanel.SetActive(false);

                    AboutPanel.SetActive(true);
                    break;
                
                case LoginViewState.FORGOT_S1:
                    LoginPanel.SetActive(false);
                    ForgotW2Panel.SetActive(false);

                    AboutPanel.SetActive(false);

                    ForgotW1Panel.SetActive(true);
                    break;

                case LoginViewState.FORGOT_S2:
                    ForgotW1Panel.SetActive(false);
                    LoginPanel.SetActive(false);

                    AboutPanel.SetActive(false);

                    ForgotW2Panel.SetActive(true);
                    break;
            }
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
        /// Ignored while a login is already running or a message box is open.
        /// </summary>
        public void Login()
        {
            if (m_LoginStarted || Singleton<MessageBox>.Instance.Active)
            {
                return;
            }

            m_LoginStarted = true;
            StartCoroutine(StartLogin());
        }

        private IEnumerator StartLogin()
        {
            string passwordHash = ServiceManager.ToMD5Hash(PasswordInput.text);
            string emailText = EmailInput.text;
            if (!emailText.Contains("@") && !emailText.StartsWith("+"))
            {
                emailText = "+86" + emailText;
            }

            // Waits for ServiceManager.Login to finish. Its bool result is not read here, and
            // clearing the flag afterwards lets another Login start.
            var r = MonoBehaviorExt.StartCoroutine<bool>(this, Singleton<ServiceManager>.Instance.Login(emailText, passwordHash));
            yield return r.coroutine;

            m_LoginStarted = false;
        }

        public void RecoverPassword(string email)
        {
            StartCoroutine(StartPasswordRecovery(email));
        }

        /// <summary>
        /// Locks the screen and waits for the lock before sending anything. The request uses the
        /// current user's locale, so CurrentUser must be non-null here.
        /// </summary>
        private IEnumerator StartPasswordRecovery(string email)
        {
            var result = MonoBehaviorExt.StartCoroutine<bool>(this, ToggleScreenlock(true));
            yield return result.coroutine;

            SvPasswordRecovery request = new SvPasswordRecovery(UserManagerStore.Instance.CurrentUser.Locale.ToString(), email);
            var r = MonoBehaviorExt.StartCoroutine<IServiceRequest>(this, Singleton<ServiceManager>.Instance.GetService(request));
            yield return r.coroutine;

            // On 200 the screen is unlocked and the confirmation panel is shown. For 476, 465 and
            // any other code a message box appears, and the screen stays locked until that box's
            // callback unlocks it.
            if (r.Value.ResponseCode == 200)
            {
                StartCoroutine(ToggleScreenlock(false));

                m_State = LoginViewState.FORGOT_S2;

                RefreshViews();
            }
            else if (r.Value.ResponseCode == 476)
            {
                Singleton<MessageBox>.Instance.ShowMessageAsync(
                    string.Empty,
                    Singleton<MKLanguageManager>.Instance.GetTextValue("ERROR_MESSAGE_EMAIL_NOT_VERIFIED"),
                    false,
                    (MessageBoxCallback)delegate { StartCoroutine(ToggleScreenlock(false)); });
            }
            else if (r.Value.ResponseCode == 465)
            {
                Singleton<MessageBox>.Instance.ShowMessageAsync(
					string.Empty,
					Singleton<MKLanguageManager>.Instance.GetTextValue("SETTINGS_INVITE_FAMILY_DIARY_MESSAGE_EMAIL_IS_NOT_VALID"),
                    false,
					(MessageBoxCallback)delegate { StartCoroutine(ToggleScreenlock(false)); });
            }
            else
            {
                Singleton<MessageBox>.Instance.ShowMessageAsync(
                    string.Empty,
                    Singleton<MKLanguageManager>.Instance.GetTextValue("ERROR_MESSAGE_SERVICE_UNAVAILABLE"),
                    false,
                    (MessageBoxCallback)delegate { StartCoroutine(ToggleScreenlock(false)); });
            }
        }

        public void ForgotPassword()
        {
            m_State = LoginViewState.FORGOT_S1;
            RefreshViews();
        }

        /// <summary>
        /// Only dispatches USR_VIEW_REGISTER; the local view state is unchanged.
        /// </summary>
        public void Register()
        {
            FluxDispatcher.Instance.Dispatch(new FluxAction(FluxActionType.USR_VIEW_REGISTER));
        }

        public void About()
        {
            m_State = LoginViewState.ABOUT;
            RefreshViews();
        }

        /// <summary>
        /// Outside LOGIN, sets the panels directly to the same layout RefreshViews gives for LOGIN
        /// and resets the state. On the login panel itself, it leaves to the catalog.
        /// </summary>
        public void ProcessBackButton()
        {
            if (m_State != LoginViewState.LOGIN)
            {
                ForgotW1Panel.SetActive(false);
                ForgotW2Panel.SetActive(false);

                AboutPanel.SetActive(false);

                LoginPanel.SetActive(true);

                m_State = LoginViewState.LOGIN;
            }
            else
            {
                FluxDispatcher.Instance.Dispatch(new FluxAction(FluxActionType.OPEN_CATALOG));
            }
        }

        /// <summary>
        /// When unlocking with no ScreenlockHelper instance, it yields false and stops, since there
        /// is nothing to switch off. Otherwise it waits for the instance, toggles it and yields
        /// true.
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
    }
}
