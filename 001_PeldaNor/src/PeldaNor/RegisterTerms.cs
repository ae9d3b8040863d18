/*
 * Terms screen of registration. SetParameters stores the terms and input, resets the progress, and
 * has TermsScroler build one row per term with TermCallback as the change handler. Each toggle
 * updates the matching term's accepted flag, the progress fill, and whether Register is enabled.
 * Register checks the mandatory terms again and builds the user payload as JSON. StartRegister
 * then sends it behind a screen lock: a 200 response raises OnRegister, and anything else shows a
 * network error.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using FluxUnity;
using UnityEngine;
using UnityEngine.UI;

namespace PeldaNor
{
	public class RegisterTerms : MonoBehaviour
	{
		#region Fields
		/// <summary>
		/// Raised after a successful registration; listeners receive null event args.
		/// </summary>
		public event EventHandler OnRegister;
		public event EventHandler OnBack;


		public Button RegisterButton;
		public TermsScroler TermsScroler;


		public Animator ProgressBarAnimator;
		public Image Step2Image;

		RegistrationInputFields _Input;

		Terms _Terms;

		ScrollRect _ScrollRecT;
		#endregion Fields

		#region MonoBehaviors
		void Start()
		{
			_ScrollRecT = TermsScroler.GetComponent<ScrollRect>();
		}

		// Called when the screen is showing
		void OnEnable()
		{
			ProgressBarAnimator.SetBool("Step_01", false);

		}
		#endregion MonoBehaviors

		#region Private methods
		/// <summary>
		/// Recomputes the totals from every term on each call, not only the changed one. Ids are
		/// matched after parsing each term's string id.
		/// </summary>
		void TermCallback(int id, bool value)
		{
			bool allTrue = true;
			float total = 0;
			float localTotal = 0;

			for (int i = 0; i < _Terms.terms_conds.Count; i++)
			{
				TermsCond tc = _Terms.terms_conds[i];
				if (int.Parse(tc.id) == id)
				{
					tc.accepted = value;

					//Scroll down when first is accepted
					if (i == 0 && tc.accepted) StartCoroutine(ScrollDown());
				}



				if (tc.mandatory)
				{
					if (!tc.accepted)
					{
						allTrue = false;
					}
					else
					{
						localTotal++;
					}
					total++;
				}
			}

			// The fraction of mandatory terms accepted; 2 of 3 gives a fill of about 0.67.
			Step2Image.fillAmount = localTotal / total;

			ProgressBarAnimator.SetBool("Button", allTrue);
			RegisterButton.interactable = allTrue;
			RegisterButton.GetComponent<Animator>().SetBool("Valid", allTrue);


		}
		#endregion Private methods

		#region Coroutines
		/// <summary>
		/// Moves the view down by 0.1 of its range every 0.025 seconds until it reaches the bottom.
		/// Starting from the top (1.0), that takes about ten steps, or a quarter of a second.
		/// </summary>
		IEnumerator ScrollDown()
		{
			Vector2 newPos = new Vector2();
			newPos.y = _ScrollRecT.normalizedPosition.y;

			while (newPos.y > 0)
			{
				newPos.y -= 0.1f;
				_ScrollRecT.normalizedPosition = newPos;
				yield return new WaitForSeconds(0.025f);
			}

		}
		#endregion Coroutines

		#region Public methods
		public void SetParameters(Terms terms, RegistrationInputFields input)
		{
			Step2Image.fillAmount = 0;
			_Input = input;
			_Terms = terms;
			this.Log("Showing terms");
			RegisterButton.interactable = false;

			TermsScroler.SetTerms(terms, TermCallback);
		}

		public void Register()
		{
			UserRegister user;

			// Does nothing before SetParameters has run or while a message box is shown.
			if (_Terms == null || UnitySingleton<MessageBox>.Instance.Active) return;

			bool buttonOn = true;

			// Repeats the mandatory check, so a call made while the button is disabled still sends
			// nothing.
			for (int i = 0; i < _Terms.terms_conds.Count; i++)
			{
				TermsCond tc = _Terms.terms_conds[i];
				if (!tc.accepted && tc.mandatory)
					buttonOn = false;
			}

			if (buttonOn)
			{
				user = new UserRegister();
				user.pincode = "1234";
				user.country = _Input.Country.CountryID.ToString();
				user.date_of_birth = _Input.Birthday;
				user.email = _Input.Login;
				user.password = ServiceManager.ToMD5Hash(_Input.Password);
				user.gender = "M";
				user.terms_conds = new List<UserTermsCond>();


				// Every term is sent, optional ones included, with its accepted state.
				for (int i = 0; i < _Terms.terms_conds.Count; i++)
				{
					TermsCond tc = _Terms.terms_conds[i];
					user.terms_conds.Add(new UserTermsCond { id = tc.id, accepted = tc.accepted });
				}

				user.AvatarName = UnitySingleton<MKLanguageManager>.Instance.GetTextValue("REGISTRATION_DEFAULT_PARENT_AVATAR_NAME");
				user.ChildAvatarName = UnitySingleton<MKLanguageManager>.Instance.GetTextValue("REGISTRATION_DEFAULT_CHILD_AVATAR_NAME");

				var json = user.ToJson();

				StartCoroutine(StartRegister(json));
			}
		}
		#endregion Public methods

		#region Coroutines
		IEnumerator StartRegister(string json)
		{
			var screenlockRequest = this.StartCoroutine<bool>(ToggleScreenlock(true));
			yield return screenlockRequest.coroutine;

			SvRegister request = new SvRegister(FluxBaseMonoBehaviourStore<UserManagerStore>.Instance.CurrentUser.Locale.ToString(), json);
			var result = this.StartCoroutine<IServiceRequest>(UnitySingleton<ServiceManager>.Instance.GetService(request));
			yield return result.coroutine;

			// Unlocks directly, without waiting for an instance as the lock-on path does.
			AssetSingleton<ScreenlockHelper>.Instance.Toggle(false);

			if (result.Value.ResponseCode == 200)
			{
				// Takes the first run of digits in the response body as the user id. A body
				// containing 42 gives "42", and a body with no digits gives an empty string.
				var regex = new Regex(@"(\d+)");

				var userId = regex.Match(result.Value.Body).Value;

				FluxDispatcher<MKDispatcher>.Instance.Dispatch(new MK_USR_DO_REGISTER() { UserID = userId });

				if (OnRegister != null)
					OnRegister(this, null);
			}
			else
			{
				UnitySingleton<MessageBox>.Instance.ShowMessageAsync("",
					UnitySingleton<MKLanguageManager>.Instance.GetTextValue("ERROR_GENERIC_NETWORK"), false);
			}


		}

		IEnumerator ToggleScreenlock(bool isON)
		{
			if (!isON && AssetSingleton<ScreenlockHelper>.Instance == null)
			{
				Debug.LogError("ToggleScreenlock was null");
				yield return false;
				yield break;
			}

			var assetCallback = this.StartCoroutine<ScreenlockHelper>(AssetSingleton<ScreenlockHelper>.WaitForInstance());
			yield return assetCallback.coroutine;

			AssetSingleton<ScreenlockHelper>.Instance.Toggle(isON);
			var cTransform = AssetSingleton<ScreenlockHelper>.Instance.gameObject.transform;
			// Places the lock at z -2 in world space.
			cTransform.position = new Vector3(0, 0, -2);
			yield return true;

		}
		#endregion Coroutines

		public void Back()
		{
			if (OnBack != null)
				OnBack(this, null);
		}
	}
}
