using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using PeldaNor;
using System.Collections;

/// <summary>
/// This class should always be on so to know state and be ready for state changes.
/// Ie, if we get a user change, this render wont react until it knows it has been activated.
/// Only activate at Action complete events.
/// </summary>
namespace Flux
{
    /// <summary>
    /// Screen for the child's daily time limit in minutes, 0 to 120. Changes stay local until
    /// saved.
    /// </summary>
    public class ChildSettingsRenderer : FluxBaseRenderer 
    {
        public GameObject Placeholder;
        
        public Text TimeField;
        public Slider Slider;
        
        private UserManagerStore m_UMStore;
        private bool m_Uregistered = false;

        /// <summary>
        /// Unsaved limit in minutes; -1 means reload it from the user on the next refresh.
        /// </summary>
        private int m_TimeTemp;
        
        // Use this for initialization
        void Start() 
        {
            m_UMStore = UserManagerStore.Instance;
            m_UMStore.RegisterObserver(this);
            
            Slider.minValue = 0;
            Slider.maxValue = 120;
            Slider.wholeNumbers = true;
            
            Slider.onValueChanged.AddListener(OnValueChanged);

            m_TimeTemp = -1;
        }
        
        void Update()
        {
            if(Input.GetKeyDown (KeyCode.Escape) && m_UMStore.RenderState == UserManagerRenderState.ChildSettings)
            {
                ProcessBackButton();
            }
        }
        
        #region FluxRenderer
        /// <summary>
        /// Set up list from store and render based upon that list's render state 
        /// </summary>
        /// <param name="evt">Evt.</param>
        public override void Refresh( IFluxEvent refreshEvent ) 
        {
            if(m_UMStore.RenderState != UserManagerRenderState.ChildSettings)
            {
                this.Placeholder.SetActive(false);
                return;
            }
            
            //if this menu was derived from guest area, Force user to login!!!!!!!
            if(UserManagerStore.Instance.CurrentUser != null
               && UserManagerStore.Instance.CurrentUser.IsGuest)
            {
                FluxDispatcher.Instance.Dispatch(new FluxAction(FluxActionType.OPEN_CATALOG));
                return;
            }
            
            if(m_TimeTemp < 0)
            {
                // Only reloads when nothing is pending, so an unsaved slider value survives
                // refreshes.
                m_TimeTemp = m_UMStore.CurrentUser.MaxChildTime;
            }
            
            Slider.value = m_TimeTemp;
            // Example: 95 minutes gives "1h 35m".
            int hor = (int)(m_TimeTemp / 60);
            int min = m_TimeTemp - (hor * 60);
            TimeField.text = hor + "h " + min + "m";
            
            //if we have unsaved changes prompt.
            OnModifiedExit();
            
            this.Placeholder.SetActive(true);
        }
        #endregion

        #region Controls handlers
        /// <summary>
        /// Value changing
        /// </summary>
        private void OnValueChanged(float value)
        {
            m_TimeTemp = (int)value;
            int hor = (int)(value / 60); 
            int min = (int)(value - (hor * 60));
            TimeField.text = hor + "h " + min + "m";

            // Marks the section as changed only when the value differs from the saved limit.
            if(m_TimeTemp != m_UMStore.CurrentUser.MaxChildTime)
            {
                //in context to check on leaving page.
                FluxDispatcher.Instance.Dispatch(new FluxAction(FluxActionType.USR_SECTION_CHANGED));
            }
        }
        #endregion

        // Clean up
        void OnDestroy() 
        {
            if(!m_Uregistered)
            {
                m_Uregistered = true;
                UserManagerStore.Instance.UnregisterObserver(this);
            }
        }
        #region UserAction
        private void OnModifiedExit()
        {
            //if there are modifications, ask to save.
            if(m_UMStore.SectionStatus == SectionStatus.Confirmation)
            {
                //go to a lockdown prompt, and ask to save.
                Singleton<MessageBox>.Instance.ShowMessageAsync(string.Empty, 
                                                                Singleton<MKLanguageManager>.Instance.GetTextValue("SETTINGS_SAVE_CHANGE"), 
                                                                true, a => this.StartCoroutine(SaveSettings()), () => 
                {
                    //user cancel the confirmation to exit without save.  Send reset event to reset time
                    m_TimeTemp = -1;
                    // Discards the pending value; the next refresh reloads the saved limit.
                    FluxDispatcher.Instance.Dispatch(new FluxAction(FluxActionType.USR_SECTION_UNCHANGE));
                });
            }
        }
        
        /// <summary>
        /// Save the child time settings
        /// </summary>
        private IEnumerator SaveSettings(UnityEngine.Events.UnityAction action = null) 
        {   
            // Send request
            Coroutine<bool> result = this.StartCoroutine<bool>(ToggleScreenlock(true));
            yield return result.coroutine;
            
            SvSetChildSettings request = new SvSetChildSettings(UserManagerStore.Instance.CurrentUser.Locale.ToString(), 
                                                                 m_UMStore.CurrentUser, m_TimeTemp );
            Coroutine<IServiceRequest> routine = this.StartCoroutine<IServiceRequest>(ServiceManager.Instance.GetService(request));
            yield return routine.coroutine;
            
            if (routine.Value.ResponseCode == 200)
            {
                // Local copy is updated only after the server accepts the value.
                m_UMStore.CurrentUser.UpdateMaxChildTime(m_TimeTemp);
                //for base settings screen to refresh
                FluxDispatcher.Instance.Dispatch(new FluxAction(FluxActionType.USR_SECTION_UNCHANGE));
                FluxDispatcher.Instance.Dispatch(new FluxAction(FluxActionType.USR_CHANGE_SLEEP_TIME, m_TimeTemp));
                // Optional follow-up, such as leaving the screen, runs only on success.
                if(action != null) action();
            } 
            else 
            {
                Singleton<MessageBox>.Instance.ShowMessageAsync(string.Empty, 
                                                                Singleton<MKLanguageManager>.Instance.GetTextValue("ERROR_MESSAGE_SERVICE_UNAVAILABLE"), 
                                                                false, null, null);
            }
            this.StartCoroutine(ToggleScreenlock(false));
        }
        #endregion
        
        public void ProcessBackButton()
        {
            if(Singleton<MessageBox>.Instance.Active)
                return;
            
            // Any status other than NoChange asks to save before leaving. Leaving happens after a
            // successful save or after discarding; a failed save keeps the user here.
            if(m_UMStore.SectionStatus != SectionStatus.NoChange)
            {
                //prompt them to save or leave
                Singleton<MessageBox>.Instance.ShowMessageAsync(string.Empty, 
                                                                Singleton<MKLanguageManager>.Instance.GetTextValue("SETTINGS_SAVE_CHANGE"), 
                                                                true, new MessageBoxCallback(x => {this.StartCoroutine(SaveSettings(() => FluxDispatcher.Instance.Dispatch( new FluxAction( FluxActionType.OPEN_CATALOG ) )));}), new MessageBoxCancelCallback(() => {
                    //user cancel the confirmation to exit without save.  Send reset event to reset time
                    m_TimeTemp = -1;
                    FluxDispatcher.Instance.Dispatch(new FluxAction(FluxActionType.USR_SECTION_UNCHANGE));
                    FluxDispatcher.Instance.Dispatch( new FluxAction( FluxActionType.OPEN_CATALOG ) );
                }));
            }
            else
            {
                FluxDispatcher.Instance.Dispatch( new FluxAction( FluxActionType.OPEN_CATALOG ) );
            }
        }
        
        /// <summary>
        /// Same lock handling as the avatar editor: unlock is skipped when no instance exists, and
        /// the lock is placed at z = -2.
        /// </summary>
        private IEnumerator ToggleScreenlock(bool isON)
        {
            if(!isON && AssetSingleton<ScreenlockHelper>.Instance == null)
            {
                yield return false;
                yield break;
            }
            
            Coroutine<ScreenlockHelper> result = this.StartCoroutine<ScreenlockHelper>(AssetSingleton<ScreenlockHelper>.WaitForInstance());
            yield return result.coroutine;
            
            AssetSingleton<ScreenlockHelper>.Instance.Toggle(isON);
            AssetSingleton<ScreenlockHelper>.Instance.gameObject.transform.position = new Vector3(0.0f, 0.0f, -2.0f);
            yield return true;
        }
    }
}
