/*
 * Renders one video channel tile in a scrolling list. SetData shows the tile's new badge and
 * requests its image. A static flag shared by all tiles lets only the first tile set in a frame
 * start loading at once; later tiles wait for Update after LateUpdate clears the flag. SetSelected
 * switches the tile between normal and selected size and reports the chosen channel and data
 * index. It also refreshes the new badge from the catalog store and marks the channel as viewed.
 */
using StoryPlayer.EnhancedUI.EnhancedScroller;
using FluxUnity;
using PeldaNor.NewContent;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace PeldaNor.Services.Video
{
    public class NewVideoChannelCellRenderer : EnhancedScrollerCellView, IPointerClickHandler
    {
        public Transform Content;
        /// <summary>
        /// Minimum layout width and height of a normal tile; SIZE_SELECTED applies while the tile
        /// is selected.
        /// </summary>
        public const float SIZE = 220f;
        public const float SIZE_SELECTED = 320f;
        [SerializeField] private RawImage _Icon;
        [SerializeField] private GameObject _NewStamp;
        [SerializeField] private LayoutElement m_Element;

        public CatalogContainer Item { get; private set; }

        // so while scrolling, only one video on a screen requests for the video image url 
        static bool s_LoadImageRequestedThisFrame;
        private bool m_WaitingToLoadImage;

        /// <summary>
        /// Uses the image url sent back from the server to make the request 
        /// </summary>
        private void LoadImage()
        {
            ImageHelper.LoadImage(gameObject, Item.ImageURL, null, SetTexture, () => { }, true);
        }

        public void SetData(CatalogContainer item)
        {
            // Reset first so that a recycled tile does not load its previous item's image from
            // Update.
            m_WaitingToLoadImage = false;
            Item = item;

            _NewStamp.SetActive(item.IsNew);

            if (item.ImageURL != null)
            {
                if (!s_LoadImageRequestedThisFrame)
                {
                    m_WaitingToLoadImage = false;
                    s_LoadImageRequestedThisFrame = true;
                    LoadImage();
                }
                else
                {
                    m_WaitingToLoadImage = true;
                }
            }
            else
            {
                this.LogWarning($"Image url is null for item {item}");
                _Icon.texture = null;
            }
        }

        public void Clear()
        {
            // Returns the tile to normal size without dispatching anything, unlike
            // SetSelected(false).
            m_Element.minWidth = m_Element.minHeight = SIZE;
        }

        public void SetSelected(bool isSelected)
        {
            m_Element.minWidth = m_Element.minHeight = isSelected ? SIZE_SELECTED : SIZE;
            // Dispatched on both selection and deselection, with this tile's scroller data index.
            FluxDispatcher<MKDispatcher>.Instance.Dispatch(new OpenSelectedVideoChannelAction() { SelectedItem = Item, DataIndex = dataIndex });

            if (isSelected)
            {
                _NewStamp.SetActive(FluxBaseMonoBehaviourStore<CatalogStore>.Instance.IsItemNewContent(Item.ID));
            }

            // Sent on every call, deselection included, and marks the item as viewed by its id.
            FluxDispatcher<MKDispatcher>.Instance.Dispatch(new ChildReachedCatalogItemProgress(Item.ID.ToString(), CatalogItemProgress.State.Viewed));
        }

        private void OnDisable()
        {
            if (Item != null && !string.IsNullOrEmpty(Item.ImageURL))
            {
                // Cancels a pending image request for this URL when the tile is disabled.
                ImageHelper.CancelLoadImage(Item.ImageURL);
            }
        }

        private void Update()
        {
            if (!s_LoadImageRequestedThisFrame && m_WaitingToLoadImage)
            {
                m_WaitingToLoadImage = false;
                LoadImage();
            }
        }

        private void LateUpdate()
        {
            s_LoadImageRequestedThisFrame = false;
        }

        private void SetTexture(Texture2D texture)
        {
            Debug.LogError("Setting texture " + texture.name);
            _Icon.texture = texture;

            // Center crop depending on the texture dimensions
            float dif = texture.width - texture.height;
            Rect uvrect = _Icon.uvRect;
            // Example: a 640 by 480 texture gives dif 160, x 0.125 and width 0.75, which trims an
            // equal strip from each side and leaves a square.
            uvrect.x = (dif / texture.width) / 2.0f;
            uvrect.width = 1 - (uvrect.x * 2);
            _Icon.uvRect = uvrect;
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            
        }
    }
}
