/*
 * Drives the AR scene's UI from the ARStore state and limits Vuforia tracking to the chosen
 * animal's image targets. Start caches the store and, after a one-second wait, disables every
 * target, re-enables those matching the store's AnimalType, then applies the current state once.
 * Later ARStateChange events reapply the state through Refresh. Each state sets animator flags,
 * button visibility and whether the camera runs. Jump, Talk, Run and Laugh forward to the current
 * model when there is one.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Flux;
using Vuforia;

namespace PeldaNor
{
	public class ARStateObserver : FluxBaseMonoBehaviourRenderer
	{
		public override StoreType StoreType => StoreType.AR_STORE;

		public Animator ModelViewPlacementAnimator;
		public Animator TargetAnimator;
		public Animator ModelButtonsAnimator;
		public Animator DownButtonAnimator;
		public GameObject BackButton;
		public GameObject TutorialButton;
		public GameObject PrinterButton;

		public ImageTargetBehaviour TigerTarget;
		public ImageTargetBehaviour ElephantTarget;
		public ImageTargetBehaviour DeerTarget;
		public ImageTargetBehaviour TigerIsraelTarget;

		private Animator _ModelAnimator;

		private ARStore _Store;

		void Start()
		{
			_Store = FluxBaseMonoBehaviourStore<ARStore>.Instance;
			StartCoroutine(DisableTargets());
		}

		IEnumerator DisableTargets()
		{
			yield return new WaitForSeconds(1);
			TigerTarget.enabled = false;
			ElephantTarget.enabled = false;
			DeerTarget.enabled = false;
			TigerIsraelTarget.enabled = false;

			// An AnimalType outside these three cases leaves all four targets disabled.
			switch (_Store.AnimalType)
			{
				case Creator.AnimalType.Tiger:
					TigerTarget.enabled = true;
					// The extra Tiger target is enabled when the device country code is "il", or
					// when a non-guest user has CountryID "526100"; otherwise it stays disabled.
					bool shouldRemainActive = DeviceUtils.GetCountryCode().ToLower() == "il";
					if (!UserManagerStore.Instance.CurrentUser.IsGuest
						&& UserManagerStore.Instance.CurrentUser.CountryID == "526100")
					{
						shouldRemainActive = true;
					}
					TigerIsraelTarget.enabled = shouldRemainActive;
					break;
				case Creator.AnimalType.Elephant:
					ElephantTarget.enabled = true;
					break;
				case Creator.AnimalType.Deer:
					DeerTarget.enabled = true;
					break;
			}

			UpdateAnimators();
		}

		public override void Refresh(IFluxEvent transition)
		{
			if (transition is ARStateChange)
			{
				UpdateAnimators();
			}
		}

		/// <summary>
		/// TargetDetection shows back, tutorial and printer buttons and starts the camera.
		/// ModelFocus hides tutorial and printer buttons but leaves BackButton and the camera as
		/// they were. Any other state shows the 3D view and model buttons, hides BackButton and
		/// stops the camera.
		/// </summary>
		private void UpdateAnimators()
		{
			if (_Store.State == ARState.TargetDetection)
			{
				ModelViewPlacementAnimator.SetBool("3D_view", false);
				TargetAnimator.SetBool("Camera_ON", true);
				ModelButtonsAnimator.SetBool("Hidden", true);
				DownButtonAnimator.SetBool("Hidden", true);
				BackButton.SetActive(true);
				TutorialButton.SetActive(true);
				PrinterButton.SetActive(true);
				CameraDevice.Instance.Start();
			}
			else if (_Store.State == ARState.ModelFocus)
			{
				ModelViewPlacementAnimator.SetBool("3D_view", false);
				TargetAnimator.SetBool("Camera_ON", false);
				ModelButtonsAnimator.SetBool("Hidden", true);
				DownButtonAnimator.SetBool("Hidden", true);
				TutorialButton.SetActive(false);
				PrinterButton.SetActive(false);
			}
			else
			{
				ModelViewPlacementAnimator.SetBool("3D_view", true);
				TargetAnimator.SetBool("Camera_ON", false);
				ModelButtonsAnimator.SetBool("Hidden", false);
				DownButtonAnimator.SetBool("Hidden", false);
				BackButton.SetActive(false);
				CameraDevice.Instance.Stop();
			}
		}

		public void Jump()
		{
			// Each action is silently ignored when no model is current.
			if (_Store.CurModelInfo != null)
			{
				_Store.CurModelInfo.Jump();
			}
		}

		public void Talk()
		{
			if (_Store.CurModelInfo != null)
			{
				_Store.CurModelInfo.Talk();
			}
		}

		public void Run()
		{
			if (_Store.CurModelInfo != null)
			{
				_Store.CurModelInfo.Run();
			}
		}

		public void Laugh()
		{
			if (_Store.CurModelInfo != null)
			{
				_Store.CurModelInfo.Laugh();
			}
		}
	}
}
