/*
 * Runs the registration flow while the user-manager store is in its Register render state: an
 * input step, a terms step, and a success view, shown one at a time on a canvas that is hidden
 * otherwise. Panel events (continue, register, back) move the local view state and redraw, and the
 * input and terms gathered in the first step are handed to the later panels. Escape or the back
 * path steps from terms to input, or dispatches the login view from the other steps. Each distinct
 * step sends one analytics screen event.
 */
using System;
using FluxUnity;
using UserManagerRenderState = Flux.UserManagerRenderState;
using UnityEngine;
using UnityEngine.UI;

namespace PeldaNor
{
    public class RegisterRenderer : FluxBaseRenderer
    {
        public InputScreenSlider InputScreenSlider;
        public Canvas Canvas;
        public RectTransform Root;
        public Button CloseRegisterButton;
        public RegisterInput InputPanel;
        public RegisterTerms TermsPanel;
        public RegisterSuccess RegistrationSuccessPanel;

        private UserManagerStore _UMStore;
        private bool m_Uregistered;
        private RegisterViewState _State;
        private Terms _Terms;
        private bool _CodeRequested;
        private string m_ValidationCode;
        private RegistrationInputFields _Input;
        private RegisterViewState? _LastLoged;

        #region Life cycle
        private void Start()
        {
            // The canvas stays hidden until a refresh arrives in the Register state.
            Canvas.gameObject.SetActive(false);
            _UMStore = FluxBaseMonoBehaviourStore<UserManagerStore>.Instance;
            _UMStore.RegisterObserver(this);
            InputPanel.OnContinue += InputPanel_OnContinue;
            TermsPanel.OnRegister += TermsPanel_OnRegister;
            TermsPanel.OnBack += TermsPanel_OnBack;
        }

        private void Update()
        {
            if (Input.GetKeyDown(KeyCode.Escape))
            {
                if (_UMStore.RenderState == UserManagerRenderState.Register)
                {
                    ProcessBackButton();
                }
            }
        }

        public override void Refresh(IFluxEvent refreshEvent)
        {
            if (_UMStore.RenderState != UserManagerRenderState.Register)
            {
                Canvas.gameObject.SetActive(false);
            }
            else
            {
                // A non-guest user sends the back handling first, which goes to the login view
                // unless the previous step was terms. The canvas is still shown and reset below.
                if (FluxBaseMonoBehaviourStore<UserManagerStore>.Instance.CurrentUser != null &&
                    !FluxBaseMonoBehaviourStore<UserManagerStore>.Instance.CurrentUser.IsGuest)
                {
                    ProcessBackButton();
                }

                Canvas.gameObject.SetActive(true);
                // Every refresh in the Register state restarts at the input step, so re-entering
                // registration never resumes at terms or success.
                _State = RegisterViewState.INPUT;
                RefreshViews();

                InputScreenSlider.Enable(Root, Canvas);
            }
        }
        #endregion

        private void OnDestroy()
        {
            if (!m_Uregistered)
            {
                m_Uregistered = true;
                if (FluxBaseMonoBehaviourStore<UserManagerStore>.InstanceExists)
                {
                    FluxBaseMonoBehaviourStore<UserManagerStore>.Instance.UnregisterObserver(this);
                }
            }
        }

        public void OpenPrivacyPolicyURL()
        {
            // Needs a non-null CurrentUser; the URL is chosen by its language code.
            Application.OpenURL(AppConfig.GetPrivacyPolicyURL(FluxBaseMonoBehaviourStore<UserManagerStore>.Instance.CurrentUser.GetLanguageCode));
        }

        public void ProcessBackButton()
        {
            if (_State == RegisterViewState.TERMS)
            {
                _State = RegisterViewState.INPUT;
                RefreshViews();
            }
            else
            {
                MKDispatcher.Instance.Dispatch(new MK_USR_VIEW_LOGIN());

                // Any exception from cancelling the message box is swallowed, so the login view
                // dispatch above is not undone by it.
                try
                {
                    UnitySingleton<MessageBox>.Instance.Cancel();
                }
                catch (Exception)
                {
                }
            }
        }

        private void RefreshViews()
        {
            switch (_State)
            {
            case RegisterViewState.INPUT:
                // Logging happens before the panels switch, and the name is tracked per state, so
                // "Step 1" is sent once however many times the input step is redrawn.
                LogScreen("Step 1");
                TermsPanel.gameObject.SetActive(false);
                RegistrationSuccessPanel.gameObject.SetActive(false);
                InputPanel.gameObject.SetActive(true);
                CloseRegisterButton.gameObject.SetActive(true);
                break;
            case RegisterViewState.TERMS:
                LogScreen("Step 2");
                InputPanel.gameObject.SetActive(false);
                RegistrationSuccessPanel.gameObject.SetActive(false);
                // The panel gets the terms and input stored by InputPanel_OnContinue before it is
                // activated.
                TermsPanel.SetParameters(_Terms, _Input);
                TermsPanel.gameObject.SetActive(true);
                CloseRegisterButton.gameObject.SetActive(true);
                break;
            case RegisterViewState.SUCCESS:
                LogScreen("Success - waiting for confirm");
                TermsPanel.gameObject.SetActive(false);
                InputPanel.gameObject.SetActive(false);
                RegistrationSuccessPanel.SetParameters(_Input, _Terms);
                RegistrationSuccessPanel.gameObject.SetActive(true);
                // The close button is hidden only on the success view.
                CloseRegisterButton.gameObject.SetActive(false);
                break;
            }
        }

        private void InputPanel_OnContinue(RegistrationInputFields input, Terms terms)
        {
            // Keeps the values from step 1 so the terms and success panels can read them later.
            _Terms = terms;
            _Input = input;
            _State = RegisterViewState.TERMS;
            RefreshViews();
        }

        public void Close()
        {
            MKDispatcher.Instance.Dispatch(new MK_USR_VIEW_LOGIN());
        }

        private void TermsPanel_OnRegister(object sender, EventArgs e)
        {
            _State = RegisterViewState.SUCCESS;
            RefreshViews();
        }

        private void TermsPanel_OnBack(object sender, EventArgs e)
        {
            _State = RegisterViewState.INPUT;
            RefreshViews();
        }

        private void LogScreen(string screenName)
        {
            // Repeats are compared by state, not by the screen name given.
            if (_LastLoged == null || (_LastLoged ?? RegisterViewState.TERMS) != _State)
            {
                _LastLoged = _State;
                MKDispatcher.Instance.Dispatch(new TrackAnalyticsScreenAction { ScreenName = screenName });
            }
        }

        private enum RegisterViewState
        {
            INPUT,
            TERMS,
            SUCCESS
        }
    }
}
