/*
 * Edits CurrentUser.MaxChildTime with a 0–120 minute slider while UserManagerStore is in the
 * ChildSettings render state. The pending value lives in m_TimeTemp, where -1 means none, and it
 * is seeded from the stored time. Moving the slider away from the stored value dispatches
 * MK_USR_SECTION_CHANGED. Leaving with pending changes asks whether to save, and SaveSettings
 * sends the value, updates the user and dispatches the unchanged and sleep-time events on success.
 */
using System.Collections;
using FluxUnity;
using UserManagerRenderState = Flux.UserManagerRenderState;
using SectionStatus = Flux.SectionStatus;
using UnityEngine;
using UnityEngine.UI;

namespace PeldaNor
{
	public class ChildSettingsRenderer : FluxBaseRenderer
	{
		public GameObject Placeholder;
		public Text TimeField;
		public Slider Slider;

		UserManagerStore m_UMStore;

		bool m_Uregistered;
		/// <summary>
		/// Pending minutes; -1 means the next Refresh reloads CurrentUser.MaxChildTime.
		/// </summary>
		int m_TimeTemp;

		private void Start()
		{
			m_UMStore = FluxBaseMonoBehaviourStore<UserManagerStore>.Instance;
			m_UMStore.RegisterObserver (this);

			// Whole minutes from 0 to 120, i.e. up to 2h 0m.
			Slider.minValue = 0;
			Slider.maxValue = 120;
			Slider.wholeNumbers = true;
			Slider.onValueChanged.AddListener (this.OnValueChanged);
			m_TimeTemp = -1;
		}

		private void Update()
		{
			if (Input.GetKeyDown (KeyCode.Escape))
			{
				if (m_UMStore.RenderState == UserManagerRenderState.ChildSettings)
					ProcessBackButton ();
			}
		}

		public override void Refresh (IFluxEvent refreshEvent)
		{
			if (m_UMStore.RenderState != UserManagerRenderState.ChildSettings)
			{
				Placeholder.SetActive (false);
				return;
			}

			if (FluxBaseMonoBehaviourStore<UserManagerStore>.Instance.CurrentUser != null && FluxBaseMonoBehaviourStore<UserManagerStore>.Instance.CurrentUser.IsGuest) {
				FluxDispatcher<MKDispatcher>.Instance.Dispatch (new MKOpenHub ());
				return;
			}
			// An unsaved value survives refreshes; only a reset to -1 re-reads the stored time.
			if (m_TimeTemp < 0)
				m_TimeTemp = m_UMStore.CurrentUser.MaxChildTime;

			// Assigning value fires OnValueChanged when it differs from the slider's current
			// value.
			Slider.value = m_TimeTemp;
			// Splits minutes into hours and remainder, e.g. 95 gives 1 and 35, shown as "1h 35m";
			// for language code id the hour suffix is "j ".
			int hours = (int) (m_TimeTemp / 60f);
			int minutes = m_TimeTemp - (hours * 60);
			var hText = "h ";
			if (DeviceUtils.GetLanguageCode ().Equals ("id", System.StringComparison.InvariantCultureIgnoreCase))
				hText = "j ";
			
			TimeField.text = hours + hText + minutes + "m";
			// Refresh also asks to save when the store is awaiting confirmation.
			OnModifiedExit ();
			Placeholder.SetActive (true);
		}

		private void OnValueChanged(float value)
		{
			m_TimeTemp = (int)value;
			int hours = (int) (value / 60f);
			int minutes = (int) (value - (hours * 60f));
			TimeField.text = hours + "h " + minutes + "m";
			// Only a value different from the stored time marks the section changed; the "h "
			// suffix here is used for every language.
			if (m_TimeTemp != m_UMStore.CurrentUser.MaxChildTime)
				FluxDispatcher< MKDispatcher >.Instance.Dispatch (new MK_USR_SECTION_CHANGED ());
		}

		void OnDestroy()
		{
			if (!m_Uregistered)
			{
				m_Uregistered = true;
				if (FluxBaseMonoBehaviourStore<UserManagerStore>.InstanceExists)
					FluxBaseMonoBehaviourStore<UserManagerStore>.Instance.UnregisterObserver (this);
			}
		}

		void OnModifiedExit()
		{
			// Yes saves; No drops the pending value and marks the section unchanged.
			if (m_UMStore.SectionStatus == SectionStatus.Confirmation)
			{
				UnitySingleton<MessageBox>.Instance.ShowMessageAsync ("", UnitySingleton<MKLanguageManager>.Instance.GetTextValue ("SETTINGS_SAVE_CHANGE"), true,
					(a) => {
                        StartCoroutine (this.SaveSettings());
                    }, 
					() => {
						m_TimeTemp = -1;
						FluxDispatcher<MKDispatcher>.Instance.Dispatch (new MK_USR_SECTION_UNCHANGE ());
                    });
			}
		}

		/// <summary>
		/// Locks the screen and sends m_TimeTemp; on 200 it stores the value on the user,
		/// dispatches the unchanged and sleep-time events and runs action. On failure it shows an
		/// error and skips action. The screen is unlocked on both paths.
		/// </summary>
		IEnumerator SaveSettings(UnityEngine.Events.UnityAction action = null)
		{
			var l = this.StartCoroutine<bool> (this.ToggleScreenlock (true));
			yield return l.coroutine;
			var routine = this.StartCoroutine<IServiceRequest> (UnitySingleton<ServiceManager>.Instance.GetService (new SvSetChildSettings (FluxBaseMonoBehaviourStore<UserManagerStore>.Instance.CurrentUser.Locale.ToString (), m_UMStore.CurrentUser, m_TimeTemp)));
			yield return routine.coroutine;
			if (routine.Value.ResponseCode == 200)
			{
				m_UMStore.CurrentUser.UpdateMaxChildTime ( m_TimeTemp );
				FluxDispatcher< MKDispatcher >.Instance.Dispatch (new MK_USR_SECTION_UNCHANGE ());
                FluxDispatcher<MKDispatcher>.Instance.Dispatch(new MK_USR_CHANGE_SLEEP_TIME() { SleepTime = m_TimeTemp });
				if (action != null)
					action();
            }
			else
			{
                UnitySingleton<MessageBox>.Instance.ShowMessageAsync ("", UnitySingleton<MKLanguageManager>.Instance.GetTextValue ("ERROR_MESSAGE_SERVICE_UNAVAILABLE"));
			}
			StartCoroutine (this.ToggleScreenlock (false));
		}

		public void ProcessBackButton()
		{
			if (UnitySingleton<MessageBox>.Instance.Active)
				return;

			// With pending changes, Yes closes only after a successful save, while No discards the
			// value and closes.
			if (m_UMStore.SectionStatus != SectionStatus.None)
			{
                UnitySingleton<MessageBox>.Instance.ShowMessageAsync ("", UnitySingleton<MKLanguageManager>.Instance.GetTextValue ("SETTINGS_SAVE_CHANGE"), true,
					(a) => {
						this.StartCoroutine (this.SaveSettings (() => {
							ContentManager.CloseExternalContent ();
						})); 
					},
					() => {
						m_TimeTemp = -1;
						FluxDispatcher<MKDispatcher>.Instance.Dispatch (new MK_USR_SECTION_UNCHANGE ());
						ContentManager.CloseExternalContent ();
					});
			} 
			else 
			{
				ContentManager.CloseExternalContent ();
			}
		}

		/// <summary>
		/// Unlocking with no ScreenlockHelper yields false and stops; otherwise it waits for the
		/// instance, toggles it, moves it to z -2 and yields true.
		/// </summary>
		private IEnumerator ToggleScreenlock(bool isON)
        {
            if (!isON && AssetSingleton<ScreenlockHelper>.Instance == null)
            {
                yield return false;
                yield break;
            }

            var sl = this.StartCoroutine<ScreenlockHelper> (AssetSingleton<ScreenlockHelper>.WaitForInstance ());
            yield return sl.coroutine;

            AssetSingleton<ScreenlockHelper>.Instance.Toggle (isON);
            AssetSingleton<ScreenlockHelper>.Instance.gameObject.transform.position = new Vector3 (0, 0, -2);

            yield return true;
        }
	}
}
