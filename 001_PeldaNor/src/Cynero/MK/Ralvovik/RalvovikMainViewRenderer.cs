/*
 * Drives the main view where the selected mask is worn. Each store refresh shows or hides the
 * root. A locked mask gets a timed trial with a draining fill bar, and an open-mouth prompt is
 * shown briefly. Buttons are handled for fun facts, QR, photo and going back. A trial ends either
 * by timeout in StartTrial or early via EndTrial; both mark the mask in ToUnlock and dispatch
 * RalvovikTrialChanged.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using FluxUnity;
using UnityEngine.UI;
using System;
using PeldaNor;
using MKExternal;

namespace Cynero.MK.Ralvovik
{
    /// <summary>
    /// Maps each profession to the fun-fact prefab that ShowFunfact instantiates under FactRoot.
    /// </summary>
    [Serializable]
    public class FactDictionary : SDictionary<RalvovikProfession, GameObject> { }

    public class RalvovikMainViewRenderer : FluxBaseRenderer
	{
		public GameObject Root;
		private RalvovikStore _Store;
		public GameObject TimerGameObject;
		[SerializeField] private Image _TimerFill = default;
		private bool _Unregistered;

		/// <summary>
		/// Both flags are set true on every Refresh and false after one use, so repeated taps
		/// between refreshes dispatch only once.
		/// </summary>
		private bool _CanOpenQR;
		private bool _CanTakePhoto;

		private GameObject _FactObj;
		public FactDictionary FactList;
		public GameObject FactRoot;

		bool _ShowMouthTitle;
		public GameObject OpenMouthTitle;

		/// <summary>
		/// While _TrialCR is non-null, Update drains the timer bar; while _MouthCR is non-null,
		/// Update watches for an open mouth.
		/// </summary>
		Coroutine _TrialCR;
		Coroutine _MouthCR;
		
		void Start()
		{
			// Get the store from the store controller
			_Store = FluxBaseMonoBehaviourStore<RalvovikStore>.Instance;

			// Register it
			_Store.RegisterObserver(this);

			// Both panels start hidden until a refresh shows the main view.
			Root.SetActive(false);
			FactRoot.SetActive(false);
		}

		void OnDestroy()
		{
			if (!_Unregistered &&  FluxBaseMonoBehaviourStore<RalvovikStore>.InstanceExists) 
			{
				FluxBaseMonoBehaviourStore<RalvovikStore>.Instance.UnregisterObserver(this);
				_Unregistered = false;
			}
		}

		// Called every time the store signals a change
		public override void Refresh(IFluxEvent refreshEvent)
		{
			Root.gameObject.SetActive(_Store.ScreenState == RalvovikMenuState.MainView);
			if(_Store.ScreenState == RalvovikMenuState.MainView)
            {
				TimerGameObject.SetActive(_Store.SelectedMask.IsLocked);

				if (_Store.SelectedMask != null && _Store.SelectedMask.IsLocked)
				{
					// Any running trial is stopped and a new one started, so each main-view
					// refresh with a locked mask restarts the timer from full.
					if (_TrialCR != null)
					{
						StopCoroutine(_TrialCR);
						_TrialCR = null;
					}
					if(_TrialCR == null && _Store.SelectedMask)
						_TrialCR = StartCoroutine(StartTrial());
				}
				// A new open-mouth prompt coroutine starts on every main-view refresh, whether or
				// not the mask is locked.
				_MouthCR = StartCoroutine(ShowOpenMouth());
			} else if(_Store.ScreenState == RalvovikMenuState.PhotoView || _Store.ScreenState == RalvovikMenuState.CelebrationView)
            {
				// Moving to the photo or celebration view stops the trial timer; other states
				// leave it running.
				if(_TrialCR != null)
                {
					StopCoroutine(_TrialCR);
					_TrialCR = null;
				}
			}
			_CanTakePhoto = true;
			_CanOpenQR = true;
		}

		private void Update()
		{
			if(_TrialCR != null)
			{
				// Drains the bar linearly. With TrialTime at 10, each second removes 0.1, so a bar
				// reset to 1 reaches 0 as the 10 s wait in StartTrial ends.
				_TimerFill.fillAmount -= (1f / _Store.TrialTime) * Time.deltaTime;
			}

			// Once the mask reports an open mouth, the prompt is hidden and its coroutine stopped
			// before its timer runs out.
			if(_MouthCR != null && _Store.SelectedMask.MouthIsOpen) {
				OpenMouthTitle.SetActive(false);
				StopCoroutine(_MouthCR);
			}
		}

		IEnumerator ShowOpenMouth()
        {
			_ShowMouthTitle = true;
			OpenMouthTitle.SetActive(true);
			yield return new WaitForSeconds(_Store.MouthOpenTimer);
			OpenMouthTitle.SetActive(false);
		}

		IEnumerator StartTrial()
        {
			// Starts the bar full; Update drains it for as long as _TrialCR is non-null.
			_TimerFill.fillAmount = 1f;
			yield return new WaitForSeconds(_Store.TrialTime);
			// After the wait, the mask is flagged as trial-over and set as ToUnlock, the fun fact
			// is closed, and the dispatch reports the trial finished for that profession.
			_Store.SelectedMask.TrialOver = true;
            _Store.ToUnlock = _Store.SelectedMask;
			Debug.LogError("Ended trial for " + _Store.SelectedMask.Name);
			MKExternalInterface.Instance.TrackAnalyticsEvent("Ralvovik", "Ended trial for ralvovik profession ", _Store.SelectedMask.Name);
			HideFunfact();
			FactRoot.SetActive(false);
			FluxDispatcher<LanririxDispatcher>.Instance.Dispatch(new RalvovikTrialChanged() 
			{ 
				Finished = true, Profession = _Store.SelectedMask.Profession
			});
			// Cleared last so Update stops draining the bar.
			_TrialCR = null;
		}

		/// <summary>
		/// Ends the trial early with the same ToUnlock, fun-fact and dispatch steps as the timed
		/// path, but without setting TrialOver, and then stops the timer coroutine.
		/// </summary>
		public void EndTrial()
        {
			_Store.ToUnlock = _Store.SelectedMask;
			HideFunfact();
			FactRoot.SetActive(false);
			FluxDispatcher<LanririxDispatcher>.Instance.Dispatch(new RalvovikTrialChanged()
			{
				Finished = true,
				Profession = _Store.SelectedMask.Profession
			});
			StopCoroutine(_TrialCR);
			_TrialCR = null;
		}
		/// <summary>
		/// Destroys any fact already shown. A new one is created from FactList only when the
		/// selected profession has an entry, and it is centred on FactRoot; otherwise FactRoot is
		/// shown empty.
		/// </summary>
		public void ShowFunfact()
        {
			if(_FactObj != null)
			{
				Destroy(_FactObj);
			}

			FactRoot.SetActive(true);
			if (_Store.SelectedMask != null && FactList.ContainsKey(_Store.SelectedMask.Profession))
			{
				_FactObj = Instantiate(FactList[_Store.SelectedMask.Profession], FactRoot.transform);
				_FactObj.GetComponent<RectTransform>().localPosition = Vector3.zero;

				MKExternalInterface.Instance.TrackAnalyticsEvent("Ralvovik", "Carrer info button", _Store.SelectedMask.Name);
			}
        }
		public void HideFunfact()
        {
			FactRoot.SetActive(false);
			if (_FactObj != null)
			{
				Destroy(_FactObj);
			}
        }

		/// <summary>
		/// Dispatches at most once until the next Refresh sets the flag again.
		/// </summary>
		public void OpenQR()
		{
			if(_CanOpenQR)
			{
				_CanOpenQR = false;
				FluxDispatcher<LanririxDispatcher>.Instance.Dispatch(new RalvovikOpenQR());
			}
		}

		public void TakePhoto()
        {
			print(_CanTakePhoto);
			if(_CanTakePhoto)
            {
				// The dispatch is wrapped in a storage-permission check, and _CanTakePhoto is
				// cleared whatever that check decides, so a further tap waits for the next
				// Refresh.
				PeldaNorPermissions.RunIfPermitted(() =>
				{
					FluxDispatcher<LanririxDispatcher>.Instance.Dispatch(new RalvovikPhotoStart());
				}, DevicePermission.ExternalStorage);
				_CanTakePhoto = false;
			}
		}

		public void BackToMenuSelection()
        {
			// Stopping every coroutine on this object ends both the trial and the prompt before
			// the switch to the selection view.
			StopAllCoroutines();
			FluxDispatcher<LanririxDispatcher>.Instance.Dispatch(new RalvovikChangeMenuStateAct() { NewState = RalvovikMenuState.SelectionView });
		}
	}
}
