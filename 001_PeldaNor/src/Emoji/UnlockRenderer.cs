/*
 * Shows the unlock screen while the store is in its unlock view and turns its buttons into
 * dispatched actions: pay with stars, open the QR scanner, or go back. Each button is latched
 * until the store's next refresh, so one press sends one action.
 */
using FluxUnity;
using UnityEngine;

namespace Emoji
{
    public class UnlockRenderer : FluxBaseRenderer
    {
        public GameObject Root;

        private EmojiStore _Store;
        private bool _Unregistered = false;

        private bool _UnlockPressed = false;
        private bool _QRPressed = false;

        private void Start()
        {
            _Store = EmojiStore.Instance;
            _Store.RegisterObserver(this);
        }

        public override void Refresh(IFluxEvent refreshEvent)
        {
            bool isViewActive = _Store.State == EmojiMenuState.UnlockView;
            Root.SetActive(isViewActive);
            // Both latches reopen on every refresh, including the UnlockFailedEvent sent when
            // stars are short.
            _UnlockPressed = _QRPressed = false;

            if(refreshEvent is UnlockFailedEvent)
            {
                Debug.LogError("Not enough stars");
            }
        }

        public void UnlockWithStars()
        {
            if (!_UnlockPressed)
            {
                _UnlockPressed = true;
                // After a successful request, the store emits nothing until the star payment
                // callback runs, so the latch stays set until then.
                EMDispatcher.Instance.Dispatch(new UnlockWithStars());
            }
        }

        public void OpenQR()
        {
            if (!_QRPressed)
            {
                _QRPressed = true;
                EMDispatcher.Instance.Dispatch(new OpenQR());
            }
        }

        void Update()
        {
            if (Input.GetKeyDown(KeyCode.Escape))
            {
                ProcessBackButton();
            }
        }

        public void ProcessBackButton()
        {
            // Back acts only in the unlock view. The store then also closes the avatar.
            if (_Store.State == EmojiMenuState.UnlockView)
            {
                EMDispatcher.Instance.Dispatch(new ShowMainView());
            }
        }

        void OnDestroy()
        {
            if (!_Unregistered)
            {
                _Unregistered = true;

                if (_Store != null)
                {
                    // _Store stays null if Start never ran.
                    _Store.UnregisterObserver(this);
                }
            }
        }
    }
}
