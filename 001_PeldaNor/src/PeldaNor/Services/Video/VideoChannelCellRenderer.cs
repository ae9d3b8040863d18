/*
 * A scroller cell for one video channel. The owning scroller binds it with SetData when it becomes
 * visible and resets it with Clear when hidden. Clicking the cell asks the owning ICellSelect to
 * centre and select it, and that selection then calls SetSelected, which resizes the cell, sets
 * animator states and dispatches channel actions. Thumbnail loads are limited to one per frame
 * across all cells of this class through the same static-flag scheme as the video cell.
 */
using StoryPlayer.EnhancedUI.EnhancedScroller;
using FluxUnity;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Cynero.MK.Planet;

namespace PeldaNor.Services.Video
{
    public class VideoChannelCellRenderer : EnhancedScrollerCellView, IPointerClickHandler
    {
        [SerializeField]
        private RawImage m_Icon;
        [SerializeField]
        private AnimatorBoolToggle m_AnimatorBoolToggle;
        [SerializeField]
        private Animator m_Animator;
        [SerializeField]
        private GameObject m_NewStamp;

        [SerializeField]
        private AudioSource m_AudioSource;
        [SerializeField]
        private AudioClip m_AudioClip;
        [SerializeField]
        private LayoutElement m_Element;

        /// <summary>
        /// This static flag is shared only by VideoChannelCellRenderer instances; other cell
        /// classes have their own. LateUpdate clears it each frame.
        /// </summary>
        private static bool s_LoadImageRequestedThisFrame = false;
        private bool m_WaitingToLoadImage = false;

        public const float SIZE = 220f;
        public const float SIZE_SELECTED = 320f;

        private bool m_IsSelected = false;
        private bool m_IsInitialized;
        private ICellSelect m_Scroller;

        public CatalogContainer Item
        {
            get;
            private set;
        }

        /// <summary>
        /// The scroller reference is stored last, and m_IsInitialized set with it, so clicks are
        /// accepted only after the cell is fully bound.
        /// </summary>
        public void SetData(CatalogContainer item, ICellSelect scroller)
        {
            m_WaitingToLoadImage = false;
            Item = item;

            m_NewStamp.SetActive(CatalogStore.Instance.IsItemNewContent(item.ID));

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
                this.LogWarning("Image url is null for item " + item);
                m_Icon.texture = null;
            }

            m_Scroller = scroller;
            m_IsInitialized = true;
        }

        /// <summary>
        /// Drops the scroller reference and marks the cell uninitialised, so clicks on a recycled
        /// cell are ignored until the next SetData. It also restores the unselected 220 size.
        /// </summary>
        public void Clear()
        {
             m_Animator.SetTrigger("Normal");
            m_Animator.SetBool("Selected", false);
            m_Scroller = null;
            m_IsInitialized = false;
            m_Element.minWidth = m_Element.minHeight = SIZE;
        }

        /// <summary>
        /// The layout size switches between 220 and 320 to match what the owning scroller reports
        /// for the selected channel. The open-channel and Viewed progress actions are dispatched on
        /// both select and deselect.
        /// </summary>
        public void SetSelected(bool isSelected)
        {
            m_Element.minWidth = m_Element.minHeight = isSelected ? SIZE_SELECTED : SIZE;
            m_IsSelected = isSelected;
            m_Animator.SetTrigger("Normal");
            m_Animator.SetBool("Selected", m_IsSelected);
            FluxDispatcher<MKDispatcher>.Instance.Dispatch(new OpenSelectedVideoChannelAction() { SelectedItem = Item, DataIndex = base.dataIndex});

            if(isSelected)
            {
                m_NewStamp.SetActive(CatalogStore.Instance.IsItemNewContent(Item.ID));
            }

            FluxDispatcher<MKDispatcher>.Instance.Dispatch(new ChildReachedCatalogItemProgress(Item.ID.ToString(), CatalogItemProgress.State.Viewed));
        }

        private void LoadImage()
        {
            ImageHelper.LoadImage(
                gameObject,
                Item.ImageURL,
                null,
                SetTexture,
                () => { },
                true
             );
        }

        /// <summary>
        /// Cancels the pending thumbnail request for this channel's URL when the cell is disabled.
        /// </summary>
        private void OnDisable()
        {
            if (Item != null && !string.IsNullOrEmpty(Item.ImageURL))
            {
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

        /// <summary>
        /// Shows the centre square of a landscape thumbnail. For a 300×150 texture, x = 150/300/2 =
        /// 0.25 and width = 0.5.
        /// </summary>
        private void SetTexture(Texture2D texture)
        {
            m_Icon.texture = texture;
            float d = (texture.width - texture.height);
            var uvRect = m_Icon.uvRect;
            uvRect.x = (d / texture.width) / 2f;
            uvRect.width = 1f - uvRect.x * 2f;
            m_Icon.uvRect = uvRect;
        }

        /// <summary>
        /// The cell does not select itself; the scroller jumps to this data index and then calls
        /// back SetSelected on the matching active cell.
        /// </summary>
        public void OnPointerClick(PointerEventData eventData)
        {
            if (!m_IsInitialized)
                return;

            m_AnimatorBoolToggle.Toggle();
            m_Scroller.SelectCell(base.dataIndex);
            m_AudioSource.PlayOneShot(m_AudioClip, 1f);
        }
    }
}
