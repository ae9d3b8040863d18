using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using FluxUnity;
using UnityEngine.UI;

namespace Cynero.MK.Ralvovik
{
	public class RalvovikCelebrationRenderer : FluxBaseRenderer
	{
		public GameObject Root;
		private RalvovikStore _Store;
		private bool _Unregistered;
		private Coroutine _PlayRoutine;

		[SerializeField] private Image _UnlockedImage = default;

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
			// Shown only in the celebration view with an unlocked mask; otherwise the root is
			// hidden.
			bool state = _Store.ScreenState == RalvovikMenuState.CelebrationView;
			if (state && _Store.UnlockedRalvovikMask != null)
            {
				Root.SetActive(state);
				_UnlockedImage.sprite = _Store.UnlockedRalvovikMask.UnlockedSprite;
				// Play is started only when no earlier Play coroutine is still running.
				if (_PlayRoutine == null)
					_PlayRoutine = StartCoroutine(Play());
			} else
            {
				Root.SetActive(false);
			}
        }

		/// <summary>
		/// Refreshes every mask's lock flag from persistent data and closes the avatar. After 6.5 s
		/// it signals that the celebration is finished.
		/// </summary>
		private IEnumerator Play()
        {
			foreach(var itr in _Store.RalvovikDatabase.Database)
            {
				itr.Value.IsLocked = !_Store.PersistentData.IsUnlocked(itr.Value.Profession);
			}
			MKExternal.MKExternalInterface.Instance.CloseAndUnloadAvatar();

			print("hello");
			yield return new WaitForSeconds(6.5f);
			print("calling celebration finshed");

			_PlayRoutine = null;
			FluxDispatcher<LanririxDispatcher>.Instance.Dispatch(new RalvovikCelebrationFinished());
		}

		void OnDisable()
		{
			// Coroutines end when the object is deactivated, so a later refresh may start Play again.
			_PlayRoutine = null;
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
