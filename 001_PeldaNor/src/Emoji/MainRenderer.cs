/*
 * Drives the main emoji scroller screen. It shows the screen while the store is in the main view,
 * keeps the scroller's selection in step with the store, and scrolls to an emoji only on startup
 * or when NavigateToEmoji arrives. UI buttons call its public methods, which dispatch QR, photo or
 * close requests. One-shot flags block repeated presses until the store's next refresh re-arms
 * them.
 */
using FluxUnity;
using PeldaNor;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Emoji
{
    public class MainRenderer : FluxBaseRenderer
    {
        public GameObject Root;
        [SerializeField] private EmojiScroller _EmojiScroller;
        [SerializeField] private EmojiPhotoHelper _PhotoHelper;

        private EmojiStore _Store;
        private bool _Uregistered = false;

        /// <summary>
        /// Cleared when a button fires and set again in Refresh.
        /// </summary>
        private bool _CanOpenQR;
        private bool _CanTakePhoto;

        private void Start()
        {
            _Store = EmojiStore.Instance;
            _Store.RegisterObserver(this);
            Initialize();
        }

        public override void Refresh(IFluxEvent refreshEvent)
        {
            bool isViewActive = _Store.State == EmojiMenuState.MainView;

            Root.SetActive(isViewActive);
            // The highlight follows the store on every refresh, even while the root is hidden.
            _EmojiScroller.SetSelected(_Store.SelectedEmoji);

            // Only NavigateToEmoji, sent after a celebration, moves the list, so other refreshes
            // keep the user's scroll position.
            if (refreshEvent is NavigateToEmoji)
            {
                _EmojiScroller.GoTo(_Store.SelectedEmoji);
            }

            // Re-armed on every refresh, so each button dispatches at most once per store change.
            _CanOpenQR = true;
            _CanTakePhoto = true;
        }

        public void CloseContent()
        {
            // The store is disposed before the host is asked to close the app.
            _Store.Dispose();
            MKExternal.MKExternalInterface.Instance.CloseExternalApp.Invoke();
        }

        public void OpenQR()
        {
            if (_CanOpenQR)
            {
                _CanOpenQR = false;
                EMDispatcher.Instance.Dispatch(new OpenQR());
            }
        }

        public void TakePhoto()
        {
            if (_CanTakePhoto)
            {
               // PhotoStart is dispatched only from the permission helper's callback. The flag is
               // cleared right after the call, whatever the helper does.
               PeldaNor.PeldaNorPermissions.RunIfPermitted(() => {
                    EMDispatcher.Instance.Dispatch(new PhotoStart());
                }, PeldaNor.DevicePermission.ExternalStorage, null);

               _CanTakePhoto = false;
            }
        }

        private IEnumerator Go()
        {
            yield return new WaitForSeconds(2.0f);
            Debug.LogError("Going");
            _EmojiScroller.GoTo(_Store.EmojiDatabase.database[10]);
        }

        public void SnapToRobot()
        {
            _EmojiScroller.GoTo("Robot");
        }

        public void SnapToStart()
        {
            _EmojiScroller.GoTo("Happy");
        }

        /// <summary>
        /// Called once from Start, after registering. It sets the initial visibility and scroll
        /// position without waiting for a store emission.
        /// </summary>
        private void Initialize()
        {
            _CanOpenQR = true;

            _EmojiScroller.Initialize();
            bool isViewActive = _Store.State == EmojiMenuState.MainView;
            Root.SetActive(isViewActive);
            _EmojiScroller.GoTo(_Store.SelectedEmoji);
        }

        void OnDestroy()
        {
            if (!_Uregistered)
            {
                _Uregistered = true;

                // _Store stays null if Start never ran.
                if (_Store != null)
                {
                    _Store.UnregisterObserver(this);
                }
            }
        }
    }
}
