/*
 * Shows the unlock screen when the store enters UnlockView and sets the animator's "UnlockScreen"
 * flag; on a change to any other menu state it closes the external avatar. Buttons dispatch
 * unlock-with-stars, open-QR and a return to the selection view, and the first two dispatch at
 * most once per store refresh.
 */
using UnityEngine;
using FluxUnity;
using MKExternal;
using UnityEngine.Events;

namespace Cynero.MK.Ralvovik
{
	public class RalvovikUnlockRenderer : FluxBaseRenderer
	{
		public GameObject Root;
		private RalvovikStore _Store;
		private bool _Unregistered;

		[SerializeField] Animator _Animator = default;

        /// <summary>
        /// Each flag is set on a press and cleared on every Refresh, whatever the event.
        /// </summary>
        private bool _UnlockPressed;
        private bool _QRPressed;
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
			if (refreshEvent is RalvovikMenuStateChangedEvt)
			{
				bool state = _Store.ScreenState == RalvovikMenuState.UnlockView;
				print(_Store.ScreenState);
				if(Root != null) { 
					Root.SetActive(state);
				}
				// Because this flag is true, every menu-state change to a state other than
				// UnlockView closes the avatar.
				bool isNativeMotion = true;
				if (_Store.ScreenState == RalvovikMenuState.UnlockView)
				{
					if(Root != null)
                    {
						Root.SetActive(state);
						_Animator.SetBool("UnlockScreen", state);
					}
				}
				else if (isNativeMotion)
				{
					if (_Store.ScreenState != RalvovikMenuState.UnlockView)
					{
						MKExternalInterface.Instance.CloseAvatar();
					}
				}
			}
            _UnlockPressed = _QRPressed = false;

			// A failed unlock only logs; the press flags were already cleared above, so both
			// buttons can be pressed again.
			if (refreshEvent is RalvovikUnlockFailedEvent)
            {
				Debug.Log("Not enough stars");
            }
		}

		public void UnlockWithStars()
        {
			if(!_UnlockPressed)
            {
				_UnlockPressed = true;
				FluxDispatcher<LanririxDispatcher>.Instance.Dispatch(new RalvovikUnlockWithStars());
			}
        }
		
		public void OpenQR()
        {
			if (!_QRPressed)
			{
				_QRPressed = true;
				FluxDispatcher<LanririxDispatcher>.Instance.Dispatch(new RalvovikOpenQR());
			}
		}

		/// <summary>
		/// Back has no guard and dispatches on every press.
		/// </summary>
		public void ProcessBackButton()
        {
            FluxDispatcher<LanririxDispatcher>.Instance.Dispatch(new RalvovikChangeMenuStateAct()
            {
                NewState = RalvovikMenuState.SelectionView
            });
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
