/*
 * Shows one catalog card in a new-content row and opens that content when pressed. Render only
 * stores the item and blanks the picture. The image request and the click listener are set up in
 * BecameVisible and removed in BecameInvisible, so both follow what the scroller reports as on
 * screen. A static flag shared by every card lets only the first card that becomes visible in a
 * frame start its request at once. The other cards mark themselves as waiting and start their
 * request from Update once LateUpdate has cleared the flag.
 */
using FluxUnity;
using PeldaNor.Services.Video;
using UnityEngine;
using UnityEngine.UI;

namespace PeldaNor.NewContent
{
    public class HubUINewContentItemRenderer : MonoBehaviour
    {
        [SerializeField] private RawImage _ItemImageRenderer;
        [SerializeField] private Button _Button;

        private ItemData _Item;

        // So while scrolling, only one card on a screen requests for the item image url 
        static bool _LoadImageRequestedThisFrame;
        private bool _WaitingToLoadImage;

        public void Render(ItemData item)
        {
            _Item = item;

            // Clearing the texture keeps a recycled card from showing the previous item's picture
            // until its own image arrives.
            _ItemImageRenderer.texture = null;
        }

        public void BecameVisible()
        {
            if (_Item == null)
            {
                return;
            }

            _WaitingToLoadImage = false;
            // Matched by the RemoveListener in BecameInvisible, so a card reacts to clicks only
            // while it is reported visible.
            _Button.onClick.AddListener(OnButtonClicked);

            if (_Item.CatalogItem.ImageURL != null)
            {
                if (!_LoadImageRequestedThisFrame)
                {
                    _WaitingToLoadImage = false;
                    _LoadImageRequestedThisFrame = true;
                    LoadImage();
                }
                else
                {
                    _WaitingToLoadImage = true;
                }
            }
            else
            {
                this.LogWarning($"Image url is null for item {_Item.CatalogItem}");
                _ItemImageRenderer.texture = null;
            }
        }

        public void BecameInvisible()
        {
            if (_Item == null)
            {
                return;
            }

            _Button.onClick.RemoveListener(OnButtonClicked);
            _ItemImageRenderer.texture = null;
        }

        private void OnDisable()
        {
            if (_Item != null && !string.IsNullOrEmpty(_Item.CatalogItem.ImageURL))
            {
                // Cancels, by URL, any request still pending when the card is switched off, for
                // example when its row deactivates it.
                ImageHelper.CancelLoadImage(_Item.CatalogItem.ImageURL);
            }
        }

        private void Update()
        {
            if (_Item != null && !_LoadImageRequestedThisFrame && _WaitingToLoadImage)
            {
                _WaitingToLoadImage = false;
                LoadImage();
            }
        }

        private void LateUpdate()
        {
            // Runs after every Update in the frame, reopening the per-frame request slot for the
            // next frame.
            _LoadImageRequestedThisFrame = false;
        }

        /// <summary>
        /// Uses the image url sent back from the server to make the request 
        /// </summary>
        private void LoadImage()
        {
            if (_Item != null)
            {
                ImageHelper.LoadImage(gameObject, _Item.CatalogItem.ImageURL, null, SetTexture, () => { }, true);
            }
        }

        private void SetTexture(Texture2D texture)
        {
            _ItemImageRenderer.texture = texture;

            // Center crop depending on the texture dimensions
            int dif = texture.width - texture.height;
            Rect uvrect = _ItemImageRenderer.uvRect;
            // Example: a 400 by 300 texture gives dif 100, x = 100/400/2 = 0.125 and width 0.75,
            // so the middle 300 pixels of its width are shown.
            uvrect.x = (dif / ((float)texture.width)) / 2.0f;
            uvrect.width = 1 - (uvrect.x * 2);
            _ItemImageRenderer.uvRect = uvrect;
        }

        private void OnButtonClicked()
        {
            // Order: the analytics event goes out first, then the hub panel is closed by switching
            // to state None, then the selected catalog item is opened.
            FluxDispatcher<MKDispatcher>.Instance.Dispatch(new TrackAnalyticsEventAction()
            {
                Event = new AnalyticsTrackEvent()
                {
                    Category = "New Content",
                    Action = "Content Item Selected",
                    Label = _Item.CatalogItem.EnglishTitle
                }
            });
            FluxDispatcher<MKDispatcher>.Instance.Dispatch(new MKHubOpenPanel { NewState = HubScreenState.None });
            FluxDispatcher<MKDispatcher>.Instance.Dispatch(new MKHubOpenContent { Item = _Item.CatalogItem });
        }
    }
}
