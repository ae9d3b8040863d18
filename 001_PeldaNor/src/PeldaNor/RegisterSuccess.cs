/*
 * Final screen of registration. SetParameters must run before the screen is enabled: it stores the
 * input, shows the message only for countries without SMS, and sets a flag. OnEnable checks that
 * flag and OnDisable clears it. Once enabled, the screen switches the camera to perspective, plays
 * the avatar frame with stars, and unlocks the continue button ten seconds later. Login locks the
 * screen, signs in with the hashed password and unlocks; it then either records the success or
 * shows a not-verified message.
 */
using System.Collections;
using System.Collections.Generic;
using FluxUnity;
using UnityEngine;
using UnityEngine.UI;

namespace PeldaNor
{
	public class RegisterSuccess : MonoBehaviour
	{
		#region Fields
		RegistrationInputFields _Input;

		public GameObject Stars1;
		public GameObject Stars2;

		public Button ContinueButton;

		public Text RegistrationMessage;

		bool _Initialized;
		#endregion Fields

		#region MonoBehaviors
		void Start()
		{
		}

		// Called when the screen is showing
		void OnEnable()
		{

			// The button is disabled on every showing, and only AddStars turns it back on.
			ContinueButton.interactable = false;
			if (!_Initialized) return;
			Camera.main.orthographic = false;
			Stars1.SetActive(false);
			Stars2.SetActive(false);
			StartCoroutine(AddStars(30));

		}

		void OnDisable()
		{
			if (Camera.main != null)
				Camera.main.orthographic = true;
			// Forces SetParameters to be called again before the next showing can play the
			// animation.
			_Initialized = false;
		}
		#endregion

		#region Coroutines
		IEnumerator AddStars(int value)
		{
			// Waits until the avatar frame renderer exists before using its Instance.
			var r = this.StartCoroutine<AvatarFrameRenderer>(AssetSingleton<AvatarFrameRenderer>.WaitForInstance());
			yield return r.coroutine;

			AssetSingleton<AvatarFrameRenderer>.Instance.Show(CornerSlideType.UpperLeftHorizontal, Vector2.zero, () =>
			{
				Stars1.SetActive(true);
				Stars2.SetActive(true);
			}, true, 1.5f);

			yield return new WaitForSeconds(10.0f);
			ContinueButton.interactable = true;
		}
		#endregion Coroutines

		#region Public methods
		public void SetParameters(RegistrationInputFields input, Terms terms)
		{

			_Input = input;

			if (_Input.Country.SMS)
			{
				RegistrationMessage.gameObject.SetActive(false);
			}
			else
			{
				RegistrationMessage.gameObject.SetActive(true);
			}
			_Initialized = true;
		}

		public void Login()
		{
			// Ignores taps while a message box is open, such as the error from an earlier attempt.
			if (UnitySingleton<MessageBox>.Instance.Active) return;

			StartCoroutine(StartLogin());
		}

		public void SetParaMeters(RegistrationInputFields input)
		{
			_Input = input;
		}
		#endregion Public methods

		#region Coroutines
		IEnumerator StartLogin()
		{
			Camera.main.orthographic = true;
			var screenlockRequest = this.StartCoroutine<bool>(ToggleScreenlock(true));
			yield return screenlockRequest.coroutine;

			var md5password = ServiceManager.ToMD5Hash(_Input.Password);
			var loginRequest = this.StartCoroutine<bool>(UnitySingleton<ServiceManager>.Instance.Login(_Input.Login, md5password));
			yield return loginRequest.coroutine;

			// The unlock happens before the result is checked, so the lock is lifted on both
			// success and failure.
			var screenunlockRequest = this.StartCoroutine<bool>(ToggleScreenlock(false));
			yield return screenunlockRequest.coroutine;

			if (loginRequest.Value)
			{
				FluxDispatcher<MKDispatcher>.Instance.Dispatch(new TrackAnalyticsScreenAction()
				{
					ScreenName = "Success - Logged in"
				});
				// External content is closed only when the store reports the first child as valid.
				if (!FluxBaseMonoBehaviourStore<UserManagerStore>.Instance.IsFirstChildInvalid())
				{
					ContentManager.CloseExternalContent();
				}
			}
			else
			{
				UnitySingleton<MessageBox>.Instance.ShowMessageAsync("",
					UnitySingleton<MKLanguageManager>.Instance.GetTextValue("ERROR_MESSAGE_EMAIL_NOT_VERIFIED"), false);
			}
		}

		IEnumerator ToggleScreenlock(bool isON)
		{
			// Turning the lock off when no lock exists yields false and stops, without waiting for
			// one to be created.
			if (!isON && AssetSingleton<ScreenlockHelper>.Instance == null)
			{
				yield return false;
				yield break;
			}

			var assetCallback = this.StartCoroutine<ScreenlockHelper>(AssetSingleton<ScreenlockHelper>.WaitForInstance());
			yield return assetCallback.coroutine;

			AssetSingleton<ScreenlockHelper>.Instance.Toggle(isON);
			yield return true;

		}
		#endregion Coroutines
	}
}
