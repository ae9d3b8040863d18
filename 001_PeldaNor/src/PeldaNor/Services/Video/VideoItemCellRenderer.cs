/*
 * Renders one video thumbnail cell in a recycled horizontal scroller. The list calls SetData each
 * time the cell becomes visible for a data item, and SetData wires the click handler, shows saved
 * progress and starts or defers the thumbnail load. A static flag shared by every instance lets
 * only one SetData start a load per frame. Cells that find the flag already set mark themselves
 * waiting and load from Update on a later frame, and LateUpdate clears the flag. A click asks the
 * scroller to select the cell, plays feedback, dispatches opened and analytics events, and half a
 * second later dispatches the open action.
 */
using StoryPlayer.EnhancedUI.EnhancedScroller;
using FluxUnity;
using PeldaNor.Cache;
using PeldaNor.Utils;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace PeldaNor.Services.Video
{
    public class VideoItemCellRenderer : EnhancedScrollerCellView
    {
        [SerializeField] private RawImage m_Icon = null;
        [SerializeField] private Button m_Button = null;
        [SerializeField] private Animator m_Animator = null;
        [SerializeField] private Image m_ProgressSlider = null;
        [SerializeField] private AudioSource m_AudioSource = null;
        [SerializeField] private AudioClip m_AudioClip = null;
        private float m_WaitBeforeAcknowledgeClick = 0.25f;

        /// <summary>
        /// Shared by all cells, so at most one SetData per frame starts a load directly. It is
        /// cleared in LateUpdate, after every Update of that frame has run.
        /// </summary>
        private static bool s_LoadImageRequestedThisFrame = false;
        /// <summary>
        /// True when this cell's load was deferred because another cell already took this frame's
        /// slot. Update consumes it.
        /// </summary>
        private bool m_WaitingToLoadImage = false;

        private bool m_IsSelected = false;
        private CatalogContainer m_Channel;

        public CatalogVideo Item { get; private set; }

        public const float SIZE = 200f;

        public void SetData(CatalogVideo item, CatalogContainer channel, ICellSelect scroller)
        {
            // Cells are recycled, so a deferral left over from the previous item is dropped here.
            // Otherwise it would still fire when the new item has no image URL.
            m_WaitingToLoadImage = false;

            Item = item;
            m_Channel = channel;

            // Load Image
            if (item.ImageURL != null)
            {
                // The first cell to get here in a frame loads now and claims the slot for the rest
                // of the frame.
                if (!s_LoadImageRequestedThisFrame)
                {
                    m_WaitingToLoadImage = false;
                    s_LoadImageRequestedThisFrame = true;
                    LoadImage();
                }
                else
                {
                    // The load is deferred. Update retries once the static flag has been cleared
                    // in LateUpdate.
                    m_WaitingToLoadImage = true;
                }
            }
            else
            {
                this.LogWarning("Image url is null for item " + item);
                // Clears the texture so a recycled cell doesn't keep showing the previous item's
                // thumbnail.
                m_Icon.texture = null;
            }

            // Setup events
            m_Button.onClick.RemoveAllListeners();
            // Listeners are removed first because the same cell gets SetData again on every
            // recycle, and handlers would otherwise stack up. The handler reads dataIndex and Item
            // at click time, so it uses whatever the cell holds then.
            m_Button.onClick.AddListener(() =>
            {
                scroller.SelectCell(dataIndex);

                m_Animator.SetBool("click", true);
                m_AudioSource.PlayOneShot(m_AudioClip, 1f);
                FluxDispatcher<MKDispatcher>.Instance.Dispatch(new ChildReachedCatalogItemProgress(Item.ID.ToString(), CatalogItemProgress.State.Opened));
                FluxBaseMonoBehaviourStore<AnalyticsStore>.Instance.TrackVideoOpen(Item.EnglishTitle, m_Channel.EnglishTitle);
                StartCoroutine(PlayVideo(0.5f));
            });

            var progress = FluxBaseMonoBehaviourStore<VideoStore>.Instance.Database.GetProgress(Item.ID.ToString());
            float playPosition = progress.SeekTime;

            // fillAmount is limited to 0..1, so the stored seek time is read as a fraction. For
            // example, 0.4 fills 40% of the bar.
            m_ProgressSlider.fillAmount = playPosition;

            // Resets the animator for reuse: shown and not in the scrolling pose.
            m_Animator.SetBool("visible", true);
            m_Animator.SetBool("move", false);
        }

        IEnumerator PlayVideo(float delay)
        {
            yield return new WaitForSeconds(delay);
            FluxDispatcher<MKDispatcher>.Instance.Dispatch(new OpenSelectedVideoAction(){ Item = Item, DataIndex = dataIndex});
        }

        /// <summary>
        /// Called when the cell scrolls out of view, before it is recycled, so the next item
        /// doesn't start in the visible or clicked state.
        /// </summary>
        public void Clear()
        {
            m_Animator.SetBool("visible", false);
            m_Animator.SetBool("click", false);
        }

        public void UpdateMoveAnimation(bool move)
        {
            m_Animator.SetBool("move", move);
        }

        /// <summary>
        /// Resets the cell to the fixed SIZE square and dispatches a Viewed progress event for the
        /// current Item. The list calls it with both true and false.
        /// </summary>
        public void SetSelected(bool isSelected)
        {
            // Adjust size
            GetComponent<RectTransform>().sizeDelta = new Vector2(SIZE, SIZE);

            FluxDispatcher<MKDispatcher>.Instance.Dispatch(new ChildReachedCatalogItemProgress(Item.ID.ToString(), CatalogItemProgress.State.Viewed));
        }

        void LoadImage()
        {
            // The failure callback is empty, so a failed load leaves the icon as it was.
            // SetTexture receives the loaded texture.
            ImageHelper.LoadImage(gameObject, Item.ImageURL, null, SetTexture, delegate
            {

            }, force: true);
        }

        /// <summary>
        /// Cancels any pending download for this cell's URL when it is disabled, for example when
        /// it scrolls away or its scroller closes.
        /// </summary>
        private void OnDisable()
        {
            if(Item != null && !string.IsNullOrEmpty(Item.ImageURL))
                ImageHelper.CancelLoadImage(Item.ImageURL);
        }

        private void Update()
        {
            // Load Image from cache
            if (!s_LoadImageRequestedThisFrame && m_WaitingToLoadImage)
            {
                // The flag is cleared before loading so each deferral produces exactly one load.
                m_WaitingToLoadImage = false;
                LoadImage();
            }
        }

        void LateUpdate()
        {
            s_LoadImageRequestedThisFrame = false;
        }

        /// <summary>
        /// Crops a landscape texture to its centered square through uvRect. For a 400x300 texture,
        /// diff is 100, x = 100/400/2 = 0.125 and width = 0.75, which shows the middle 300 pixels.
        /// A taller image gives a negative diff, so x drops below 0 and width rises above 1.
        /// </summary>
        void SetTexture(Texture2D texture)
        {
            m_Icon.texture = texture;
            float diff = texture.width - texture.height;
            var uvRect = m_Icon.uvRect;
            uvRect.x = (diff / texture.width) / 2;
            uvRect.width = 1 - uvRect.x * 2;
            m_Icon.uvRect = uvRect;
        }
    }
}
