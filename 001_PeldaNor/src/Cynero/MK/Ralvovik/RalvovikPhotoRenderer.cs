/*
 * Runs the photo view. A RalvovikOpeningPhotoEvent hides the success panel and starts a flash that
 * hides chosen UI, asks the photo helper for a picture, and then restores the UI. Saving stores
 * the screenshot and shows the success panel. Back hides the photo and dispatches a return to the
 * main view with the current profession.
 */
using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using FluxUnity;
using MKExternal;
using UnityEngine.UI;
using PeldaNor;

namespace Cynero.MK.Ralvovik
{
	public class RalvovikPhotoRenderer : FluxBaseRenderer
	{
		public GameObject Root;

		[SerializeField] RalvovikPhotoHelper _PhotoHelper = default;

		[SerializeField]
		Image _PhotoImage = default;

		[SerializeField]
		GameObject _SuccessPanel = default;

		[SerializeField]
		Image _FlashImage = default;

		[SerializeField]
		GameObject _FlashCamera = default;

		// Panels that should disapear when taking the picture
		[SerializeField]
		GameObject[] _ObjectsUiToHide = default;
        // Panels that should appear when taking the picture
        [SerializeField]
        GameObject[] _ObjectsUiToShow = default;

		/// <summary>
		/// Limits the back button to one dispatch per Refresh.
		/// </summary>
		bool _BackUsed;

		private RalvovikStore _Store;
		private bool _Unregistered;

        void Start()
        {
            // Get the store from the store controller
            _Store = FluxBaseMonoBehaviourStore<RalvovikStore>.Instance;

			// Register it
			_Store.RegisterObserver(this);
		}

		// Called every time the store signals a change
		public override void Refresh(IFluxEvent refreshEvent)
		{
			bool state = _Store.ScreenState == RalvovikMenuState.PhotoView;
			Root.SetActive(state);
			// The flash runs only for the photo-opening event, not for other refreshes while in
			// the photo view.
			if(refreshEvent is RalvovikOpeningPhotoEvent)
            {
				print("wtf " + _Store.SelectedMask.Profession);
                _SuccessPanel.SetActive(false);
				StartCoroutine(DoFlash());
            }
			_BackUsed = false;
		}
		IEnumerator DoFlash()
		{
			_FlashImage.color = Color.white;

			// These objects are hidden before TakePhoto is called and set active again 0.1 s
			// later.
			foreach (var itr in _ObjectsUiToHide)
			{
				itr.SetActive(false);
			}
			// The callback puts the returned sprite into _PhotoImage whenever the helper delivers
			// it, which may be after the 0.1 s wait.
			_PhotoHelper.TakePhoto(sprite => {
				_PhotoImage.gameObject.SetActive(true);
				_PhotoImage.sprite = sprite;
			});
			yield return new WaitForSeconds(0.1f);

			foreach (var itr in _ObjectsUiToShow)
			{
				itr.SetActive(true);
			}
			// After the 0.1 s wait, both lists end up active, so the hidden objects return along
			// with the shown ones.
			foreach (var itr in _ObjectsUiToHide)
			{
				itr.SetActive(true);
			}
		}

		public void SavePhoto()
		{
			_PhotoHelper.SaveScreenshotToAlbum();
			_SuccessPanel.SetActive(true);
			MKExternalInterface.Instance.TrackAnalyticsEvent("Ralvovik", "Saved picture", _Store.SelectedMask.Name);
		}

		public void ProcessBackButton()
        {
			if(!_BackUsed)
            {
				_BackUsed = true;
				// Hides the photo and the picture-time UI first. The profession passed with the
				// state change lets the main view open with the same mask.
				_PhotoImage.gameObject.SetActive(false);
				foreach (var itr in _ObjectsUiToShow)
				{
					itr.SetActive(false);
				}
				FluxDispatcher<LanririxDispatcher>.Instance.Dispatch(new RalvovikChangeMenuStateAct()
				{
					NewState = RalvovikMenuState.MainView,
					Ralvovik = _Store.SelectedMask.Profession,
				});
			}
        }
        void OnDestroy()
		{
			if (!_Unregistered)
			{
				_Unregistered = true;
				
				if(_Store != null)
					_Store.UnregisterObserver(this);
			}
		}
	}
}
