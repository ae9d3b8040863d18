/*
 * Drives a four-tab menu bar from the shared user-manager store. Pressing a tab dispatches a view
 * action through the Flux dispatcher, unless a message box is open or that view is already shown.
 * The store then calls Refresh, which sets each tab animator's "Hidden" and "Selected" flags and
 * shows or hides the logo and placeholder. Logout asks for confirmation, locks the screen and
 * sends a logout request with the current user's locale. It dispatches the logout action only on a
 * 200 response, then unlocks the screen.
 */
using UnityEngine;
using PeldaNor;
using System.Collections;

namespace Flux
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
        /// Set once the observer is unregistered in OnDestroy, so the unregister call runs at most
        /// once.
        /// </summary>
        private bool m_Uregistered;

        private void Start()
        {
            // The store reference is set before registering, so Refresh can read m_UMStore when
            // the store calls it.
            m_UMStore = UserManagerStore.Instance;
            m_UMStore.RegisterObserver(this);
        }
        
        public void ShowAvatarList()
        {
            // Ignores the press while a message box is up or when the avatar list is already the
            // render state, so no duplicate action is dispatched.
            if (Singleton<MessageBox>.Instance.Active || m_UMStore.RenderState == UserManagerRenderState.AvatarList)
            {
                return;
            }

            FluxDispatcher.Instance.Dispatch(new FluxAction(FluxActionType.USR_VIEW_AVATARS));
        }

        public void ShowSettings()
        {
            if (Singleton<MessageBox>.Instance.Active || m_UMStore.RenderState == UserManagerRenderState.Settings)
            {
                return;
            }

            FluxDispatcher.Instance.Dispatch(new FluxAction(FluxActionType.USR_VIEW_SETTINGS));
        }

        public void ShowAbout()
        {
            if (Singleton<MessageBox>.Instance.Active || m_UMStore.RenderState == UserManagerRenderState.About)
            {
                return;
            }

            FluxDispatcher.Instance.Dispatch(new FluxAction(FluxActionType.USR_VIEW_ABOUT));
        }

        public void ShowChildSettings()
        {
            if (Singleton<MessageBox>.Instance.Active || m_UMStore.RenderState == UserManagerRenderState.ChildAvatarEdit)
            {
                return;
            }

            FluxDispatcher.Instance.Dispatch(new FluxAction(FluxActionType.USR_VIEW_CHILDSETTINGS));
        }
        
        public void Logout()
        {
            // The logout coroutine starts only from the confirm callback, so declining the
            // question leaves the session as it is.
            Singleton<MessageBox>.Instance.ShowMessageAsync(
                string.Empty,
                Singleton<MKLanguageManager>.Instance.GetTextValue("logout_question"),
                true,
                (MessageBoxCallback)delegate { StartCoroutine(StartLogout()); });
        }

        private IEnumerator StartLogout()
        {
            // Waits until the screen lock is shown, so the lock is in place for the whole service
            // call.
            var result = MonoBehaviorExt.StartCoroutine<bool>(this, ToggleScreenlock(true));
            yield return result.coroutine;

            SvLogout tRequest = new PeldaNor.SvLogout(UserManagerStore.Instance.CurrentUser.Locale.ToString());
            var r = MonoBehaviorExt.StartCoroutine<IServiceRequest>(this, Singleton<ServiceManager>.Instance.GetService(tRequest));
            yield return r.coroutine;
            // Any response code other than 200 shows the service-unavailable message instead of
            // logging out.
            if (r.Value.ResponseCode == 200)
            {
                FluxDispatcher.Instance.Dispatch(new FluxAction(FluxActionType.USR_DO_LOGOUT));
            }
            else
            {
                Singleton<MessageBox>.Instance.ShowMessageAsync(
                    string.Empty,
                    Singleton<MKLanguageManager>.Instance.GetTextValue("ERROR_MESSAGE_SERVICE_UNAVAILABLE"));
            }

            // Runs after both branches, so the lock is removed whether logout succeeded or not.
            StartCoroutine(ToggleScreenlock(false));
        }
        
        public override void Refresh(IFluxEvent refreshEvent)
        {
            // Relies on enum ordering: AvatarList and every state ordered after it show the menu
            // bar, and lower states hide it.
            if (m_UMStore.RenderState >= UserManagerRenderState.AvatarList)
            {
                // First clears Hidden on every tab, then sets Selected only on the tab that
                // matches the state. A render state not listed in the switch leaves every Selected
                // flag as it was.
                StartCoroutine(SetAnimators("Hidden", false, false, false, false));

                switch (m_UMStore.RenderState)
                {
                    case UserManagerRenderState.AvatarList:
                        StartCoroutine(SetAnimators("Selected", true, false, false, false));
                        break;

                    case UserManagerRenderState.Settings:
                        StartCoroutine(SetAnimators("Selected", false, true, false, false));
                        break;

                    case UserManagerRenderState.About:
                        StartCoroutine(SetAnimators("Selected", false, false, true, false));
                        break;

                    case UserManagerRenderState.ChildSettings:
                        StartCoroutine(SetAnimators("Selected", false, false, false, true));
                        break;
                }

                SettingsLogo.SetActive(true);
                Placeholder.SetActive(true);
            }
            else
            {
                Placeholder.SetActive(false);
                SettingsLogo.SetActive(false);

                // Hides all four tabs but does not touch their Selected flags.
                StartCoroutine(SetAnimators("Hidden", true, true, true, true));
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

        private IEnumerator SetAnimators(string str, bool tab1, bool tab2, bool tab3, bool tab4)
        {
            // The flags are applied at the end of the frame, not at the moment Refresh runs.
            yield return new WaitForEndOfFrame();

            TabAvatarAnimator.SetBool(str, tab1);
            TabSettingsAnimator.SetBool(str, tab2);
            TabAboutAnimator.SetBool(str, tab3);
            TabChildSettingsAnimator.SetBool(str, tab4);
        }

        IEnumerator ToggleScreenlock(bool isON)
        {
            // When unlocking and no screen lock instance exists, there is nothing to turn off, so
            // it yields false and stops instead of waiting for an instance.
            if (!isON && AssetSingleton<ScreenlockHelper>.Instance == null)
            {
                yield return false;
                yield break;
            }

            // When locking, it waits for the screen lock instance to become available before
            // toggling it.
            var result = MonoBehaviorExt.StartCoroutine<ScreenlockHelper>(this, AssetSingleton<ScreenlockHelper>.WaitForInstance());
            yield return result.coroutine;

            //position screenlock in front of all screens
            AssetSingleton<ScreenlockHelper>.Instance.Toggle(isON);
            AssetSingleton<ScreenlockHelper>.Instance.gameObject.transform.position = new Vector3(0, 0, -2f);
            // This final yielded value is what a caller reads through the typed coroutine wrapper,
            // as StartLogout does.
            yield return true;
        }
    }
}
