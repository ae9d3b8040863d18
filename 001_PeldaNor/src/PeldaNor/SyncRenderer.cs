/*
 * Shows the data-sync screen state. While the store's render state is Sync, the screen is locked.
 * A failed sync offers a retry, which dispatches MK_USR_SYNC_DATA, or a cancel, which runs the
 * back-button path. _IStarted records that this renderer turned the lock on, so leaving the Sync
 * state turns it off only in that case. Escape and the cancel button both unlock and close the
 * external content.
 */
using UnityEngine;
using FluxUnity;
using UserManagerRenderState = Flux.UserManagerRenderState;
using SyncResult = Flux.SyncResult;
using System.Collections;
using PeldaNor.Cache;
using PeldaNor;

namespace PeldaNor
{
    public class SyncRenderer : FluxBaseRenderer
    {

        private UserManagerStore m_UMStore;
        private bool m_Uregistered = false;
        private bool _IStarted = false;
        void Start()
        {
            m_UMStore = FluxBaseMonoBehaviourStore<UserManagerStore>.Instance;
            m_UMStore.RegisterObserver(this);
        }

        void Update()
        {
            if (Input.GetKeyDown(KeyCode.Escape))
            {
                if (m_UMStore.RenderState == UserManagerRenderState.Sync)
                {
                    ProcessBackButton();
                }
            }
        }
        /// <summary>
        /// Runs on every store notification. Each refresh while in Sync starts another lock
        /// coroutine, and a failed result shows the retry prompt again.
        /// </summary>
        public override void Refresh(IFluxEvent refreshEvent)
        {
            if (m_UMStore.RenderState != UserManagerRenderState.Sync)
            {
                if (_IStarted)
                {
                    StartCoroutine(ToggleScreenlock(false));
                    _IStarted = false;
                }
            }
            else
            {
                StartCoroutine(ToggleScreenlock(true));
                _IStarted = true;
                if (m_UMStore.SyncResult == SyncResult.Failed)
                {
                    MessageBox.Instance.ShowMessageAsync("", MKLanguageManager.Instance.GetTextValue("ERROR_MESSAGE_SERVICE_UNAVAILABLE") + ", " + MKLanguageManager.Instance.GetTextValue("ALERT_VIEW_BUTTON_RETRY"), true, Retry, ProcessBackButton);
                }
            }
        }


        /// <summary>
        /// Retry asks for another sync. The following Refresh either shows success or prompts
        /// again.
        /// </summary>
        private void Retry(object obj)
        {
            FluxDispatcher<MKDispatcher>.Instance.Dispatch(new MK_USR_SYNC_DATA());
        }

        void OnDestroy()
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
        /// Ignored while a message box is open. It starts the unlock without waiting for it and
        /// then closes the external content.
        /// </summary>
        public void ProcessBackButton()
        {
            if (MessageBox.Instance.Active)
                return;
            StartCoroutine(ToggleScreenlock(false));
            ContentManager.CloseExternalContent();
        }

        private IEnumerator ToggleScreenlock(bool isON)
        {
            // Waiting is skipped only when unlocking with no helper instance and no lock recorded
            // as started by this renderer. In every other case it waits for the instance, even to
            // turn the lock off.
            if (!isON && AssetSingleton<ScreenlockHelper>.Instance == null && !_IStarted)
            {
                yield return false;  //do not waitfor instance if something fails
                yield break;
            }
            var t = this.StartCoroutine<ScreenlockHelper>(AssetSingleton<ScreenlockHelper>.WaitForInstance());
            yield return t.coroutine;
            AssetSingleton<ScreenlockHelper>.Instance.Toggle(isON);
            yield return true;
        }
    }
}
