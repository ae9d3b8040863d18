/*
 * Drives the tab bar shown for the user-manager screens: observes the store and, on each refresh,
 * shows or hides the bar and marks the tab that matches the render state. Tab handlers dispatch
 * view actions unless a message box is open or that view is already showing. Logout asks for
 * confirmation, then locks the screen, calls the logout service, dispatches a logout action on
 * success or shows an error otherwise, and always unlocks afterwards.
 */
using System.Collections;
using FluxUnity;
using UserManagerRenderState = Flux.UserManagerRenderState;
using UnityEngine;

namespace PeldaNor
{
    public class MenubarRenderer : FluxBaseRenderer
    {
        public GameObject Placeholder;
        public GameObject SettingsLogo;
        public GameObject LogoutButton;
        public Animator TabAvatarAnimator;
        public Animator TabSettingsAnimator;
        public Animator TabAboutAnimator;
        public Animator TabChildSettingsAnimator;

        private UserManagerStore m_UMStore;
        /// <summary>
        /// Guards OnDestroy so the observer is removed at most once.
        /// </summary>
        private bool m_Uregistered;

        #region Life cycle
        private void Start()
        {
            m_UMStore = FluxBaseMonoBehaviourStore<UserManagerStore>.Instance;
            m_UMStore.RegisterObserver(this);
        }
        #endregion

        public void ShowAvatarList()
        {
            // Ignored while a message box is open or the avatar list is already the render state,
            // so repeated taps send no duplicate dispatch.
            if (UnitySingleton<MessageBox>.Instance.Active ||
                m_UMStore.RenderState == UserManagerRenderState.AvatarList)
            {
                return;
            }

            MKDispatcher.Instance.Dispatch(new MK_USR_VIEW_AVATARS());
        }

        public void ShowSettings()
        {
            if (UnitySingleton<MessageBox>.Instance.Active || m_UMStore.RenderState == UserManagerRenderState.Settings)
            {
                return;
            }
            MKDispatcher.Instance.Dispatch(new MK_USR_VIEW_SETTINGS());
        }

        public void ShowAbout()
        {
            if (UnitySingleton<MessageBox>.Instance.Active || m_UMStore.RenderState == UserManagerRenderState.About)
            {
                return;
            }
            MKDispatcher.Instance.Dispatch(new MK_USR_VIEW_ABOUT());
        }

        public void ShowChildSettings()
        {
            // This guard compares against ChildAvatarEdit, while Refresh highlights this tab for
            // ChildSettings.
            if (UnitySingleton<MessageBox>.Instance.Active || m_UMStore.RenderState == UserManagerRenderState.ChildAvatarEdit)
            {
                return;
            }
            MKDispatcher.Instance.Dispatch(new MK_USR_VIEW_CHILDSETTINGS());
        }

        public void Logout()
        {
            // Confirmation dialog; the logout coroutine starts only from its callback.
            UnitySingleton<MessageBox>.Instance.ShowMessageAsync(
                "",
                UnitySingleton<MKLanguageManager>.Instance.GetTextValue("logout_question"),
                true,
                a => { StartCoroutine(StartLogout()); },
                null);
        }

        private IEnumerator StartLogout()
        {
            var screenlockStart = this.StartCoroutine<bool>(ToggleScreenlock(true));
            yield return screenlockStart.coroutine;

            // Needs a non-null CurrentUser; its locale string is passed to the logout service.
            var aCurrentUser = FluxBaseMonoBehaviourStore<UserManagerStore>.Instance.CurrentUser.Locale.ToString();
            var service = new SvLogout(aCurrentUser);
            var request = this.StartCoroutine<IServiceRequest>(UnitySingleton<ServiceManager>.Instance.GetService(service));
            yield return request.coroutine;

            if (request.Value.ResponseCode == 200)
            {
                MKDispatcher.Instance.Dispatch(new MKUserDoLogout());
            }
            else
            {
                UnitySingleton<MessageBox>.Instance.ShowMessageAsync(
                    "",
                    UnitySingleton<MKLanguageManager>.Instance.GetTextValue(
                        "ERROR_MESSAGE_SERVICE_UNAVAILABLE"),
                    false,
                    null,
                    null);
            }

            // Runs after both the success and the error branch, so the lock taken at the start is
            // always released.
            StartCoroutine(ToggleScreenlock(false));
        }

        public override void Refresh(IFluxEvent refreshEvent)
        {
            // Relies on the enum order: AvatarList and every state declared after it count as
            // menubar states.
            if (m_UMStore.RenderState >= UserManagerRenderState.AvatarList)
            {
                // All four tabs are first set not hidden, then the matching case sets "Selected"
                // true on one tab and false on the other three. A state past AvatarList that is
                // not listed leaves every tab unselected.
                StartCoroutine(this.SetAnimators("Hidden", false, false, false, false));

                switch (m_UMStore.RenderState)
                {
                case UserManagerRenderState.AvatarList:
                    StartCoroutine(this.SetAnimators("Selected", true, false, false, false));
                    break;
                case UserManagerRenderState.Settings:
                    StartCoroutine(this.SetAnimators("Selected", false, true, false, false));
                    break;
                case UserManagerRenderState.About:
                    StartCoroutine(this.SetAnimators("Selected", false, false, true, false));
                    break;
                case UserManagerRenderState.ChildSettings:
                    StartCoroutine(this.SetAnimators("Selected", false, false, false, true));
                    break;
                }
                SettingsLogo.SetActive(true);
                Placeholder.SetActive(true);
            }
            else
            {
                Placeholder.SetActive(false);
                SettingsLogo.SetActive(false);
                // Outside menubar states all four tabs get "Hidden" set to true.
                StartCoroutine(this.SetAnimators("Hidden", true, true, true, true));
            }
        }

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

        /// <summary>
        /// Writes one animator bool, named by str, on the four tab animators in a fixed order:
        /// avatar, settings, about, child settings.
        /// </summary>
        private IEnumerator SetAnimators(string str, bool tab1, bool tab2, bool tab3, bool tab4)
        {
            yield return new WaitForEndOfFrame(); //ensures animator has been loaded
            TabAvatarAnimator.SetBool(str, tab1);
            TabSettingsAnimator.SetBool(str, tab2);
            TabAboutAnimator.SetBool(str, tab3);
            TabChildSettingsAnimator.SetBool(str, tab4);
        }
        
        /// <summary>
        /// Same lock logic as in LoginRenderer: an unlock with no instance returns false at once,
        /// otherwise it waits for the helper, toggles it and positions it.
        /// </summary>
        private IEnumerator ToggleScreenlock(bool isON)
        {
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
    }
}
