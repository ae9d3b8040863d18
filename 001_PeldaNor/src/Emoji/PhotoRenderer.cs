/*
 * Runs the photo view. When the store emits OpeningPhotoEvent, it plays a white flash, captures a
 * photo through EmojiPhotoHelper and shows it. The user can then save the photo to the album.
 * Escape or the back button dispatch ShowMainView once per refresh.
 */
using DG.Tweening;
using FluxUnity;
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Emoji
{
    public class PhotoRenderer : FluxBaseRenderer
    {
        public GameObject Root;

        [SerializeField] private EmojiPhotoHelper _PhotoHelper;
        [SerializeField] private Image _PhotoImage;
        [SerializeField] private GameObject _SuccessPanel;
        [SerializeField] private Image _FlashImage;
        [SerializeField] private GameObject _FlashCamera;

        /// <summary>
        /// Blocks repeated back presses. It is reset on every store refresh, including the one that
        /// ShowMainView causes.
        /// </summary>
        private bool _BackUsed = false;

        private EmojiStore _Store;
        private bool _Unregistered = false;

        private void Start()
        {
            _Store = EmojiStore.Instance;
            _Store.RegisterObserver(this);
        }

        public override void Refresh(IFluxEvent refreshEvent)
        {
            bool isViewActive = _Store.State == EmojiMenuState.PhotoView;
            Root.SetActive(isViewActive);

            // Only the opening event starts a new capture; other refreshes just toggle visibility.
            if (refreshEvent is OpeningPhotoEvent)
            {
                _SuccessPanel.SetActive(false);
                StartCoroutine(DoFlash());
            }

            _BackUsed = false;
        }

        private IEnumerator DoFlash()
        {
            // The flash starts as opaque white.
            _FlashImage.color = Color.white;
            _FlashImage.gameObject.SetActive(true);
            _FlashCamera.SetActive(true);
            // The sprite is set whenever the helper calls back, which is not tied to the flash
            // timing.
            _PhotoHelper.TakePhoto((sprite) => {
                _PhotoImage.sprite = sprite;
            });
            yield return new WaitForSeconds(0.5f);
            _FlashCamera.SetActive(false);

            // Half a second after the capture, the flash camera turns off and the image's alpha
            // fades from 1 to 0 over one second.
            _FlashImage.DOFade(0.0f, 1.0f).OnComplete(() => {
                // Restores opaque white and hides the image so the next flash starts the same way.
                _FlashImage.color = Color.white;
                _FlashImage.gameObject.SetActive(false);
            });
        }

        public void SavePhoto()
        {
            _PhotoHelper.SaveScreenshotToAlbum();
            // The success panel stays visible until the next OpeningPhotoEvent hides it.
            _SuccessPanel.SetActive(true);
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
            if (!_BackUsed)
            {
                _BackUsed = true;
                // The store switches to MainView and emits a refresh, which clears _BackUsed
                // again.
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
