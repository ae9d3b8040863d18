/*
 * Drives a horizontal scroller of video cells for one channel and tracks which video is selected.
 * Flux events reach Refresh, and a channel selection installs the list through SetData. SetData
 * hooks the scroller callbacks and flags a reload and an initial jump, which Update carries out on
 * the next frame. Cells get their item when they become visible. Selection comes from snapping,
 * cell clicks through SelectCell, and RefreshViews; each centers the target cell before
 * SetSelected highlights it. SelectedVideo and m_SelectedCell keep the current choice across these
 * paths.
 */
using StoryPlayer.EnhancedUI.EnhancedScroller;
using FluxUnity;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace PeldaNor.Services.Video
{
    public class VideoItemsRenderer : FluxBaseRenderer, IEnhancedScrollerDelegate, ICellSelect
    {
        // Scroller
        public EnhancedScroller Scroller;
        public VideoItemCellRenderer CellPrefab;

        /// <summary>
        /// The list the scroller indexes into. While it is null the scroller reports zero cells.
        /// </summary>
        private List<CatalogVideo> m_Data;
        private CatalogContainer m_Channel;

        /// <summary>
        /// The cell currently highlighted, if it was visible when selected. SetSelected deselects
        /// it before choosing another.
        /// </summary>
        private VideoItemCellRenderer m_SelectedCell;
        public CatalogVideo SelectedVideo { get; private set; }

        private RectTransform m_Rect;

        /// <summary>
        /// Set by SetData and consumed on the next Update, which reloads the scroller with the new
        /// data.
        /// </summary>
        private bool m_Reload;
        private int m_SelectedIndex;
        /// <summary>
        /// Makes the next Update center and select the first video exactly once per SetData.
        /// </summary>
        private bool m_NeedsInitialJump;

        private bool m_CanSelect = true;

        public override void Refresh(IFluxEvent transition)
        {
            if (transition is VideoChannelSelectedEvent)
            {
                var e = (VideoChannelSelectedEvent) transition;
                SetData(e.Videos, e.Channel);
            }
            else if (transition is VideoPlaylistReceivedEvent)
            {
                // A playlist starting to play turns selection off. RefreshViews turns it back on.
                m_CanSelect = false;
            }
        }

        void Start()
        {
            // Registers so Refresh receives VideoStore events. OnDestroy undoes this.
            FluxBaseMonoBehaviourStore<VideoStore>.Instance.RegisterObserver(this);
        }

        /// <summary>
        /// Prevents a second unregister. The InstanceExists check avoids reaching for a store that
        /// is already gone during teardown.
        /// </summary>
        bool _Unregistered;
        void OnDestroy()
        {
            if (!_Unregistered && FluxBaseMonoBehaviourStore<VideoStore>.InstanceExists)
            {
                FluxBaseMonoBehaviourStore<VideoStore>.Instance.UnregisterObserver(this);
            }
            _Unregistered = true;
        }

        void Update()
        {
            // Reload
            if (m_Reload)
            {
                m_Reload = false;
                // This reload runs after m_Data holds the new list. The ReloadData inside SetData
                // ran before the list was assigned.
                Scroller.ReloadData();
                if(m_Rect == null)
                {
                    m_Rect = Scroller.ScrollRect.content.GetComponent<RectTransform>();
                }
                // Moves the content back to its start so a new channel doesn't open at the old
                // scroll offset.
                m_Rect.anchoredPosition = Vector2.zero;
            }

            // Initial Jump
            if (m_NeedsInitialJump)
            {
                m_SelectedIndex = 0;
                // The jump is immediate, with the cell centered at 0.5, and the first video is
                // selected once it lands.
                Scroller.JumpToDataIndex(m_SelectedIndex, 0.5f, 0.5f, true, EnhancedScroller.TweenType.immediate, 0f, () =>
                {
                    SetSelected(m_SelectedIndex);
                });
                m_NeedsInitialJump = false;
            }
        }

        /// <summary>
        /// Callbacks are reassigned on each call, which keeps them pointed at this renderer. The
        /// real reload and first selection happen later, in Update.
        /// </summary>
        public void SetData(List<CatalogVideo> data, CatalogContainer channel)
        {
            // Setup the scroll delegates
            Scroller.cellViewVisibilityChanged = CellViewVisibilityChanged;
            Scroller.scrollerSnapped = ScrollerSnapped;
            Scroller.Delegate = this;

            // Make sure to reload
            Scroller.ReloadData();

            Scroller.scrollerScrollingChanged = ScrollerScrollingChanged;
            
            m_Data = data;
            m_Channel = channel;

            m_Reload = true;
            m_NeedsInitialJump = true;

            // The new list has no selected cell yet. SelectedVideo keeps its old value until
            // SetSelected runs.
            m_SelectedCell = null;

            // Expects the scroller's first child to carry a HorizontalLayoutGroup, and centers
            // cells without stretching them. If the group is missing, GetComponent returns null
            // and the next line throws.
            var hlAlignment = Scroller.gameObject.transform.GetChild(0).GetComponent<HorizontalLayoutGroup>();
            hlAlignment.childAlignment = TextAnchor.MiddleCenter;
            hlAlignment.childForceExpandHeight = false;
            hlAlignment.childForceExpandWidth = false;
        }

        /// <summary>
        /// Toggles the move animation on each active cell while the scroller moves. It stops at the
        /// first cell that is not a video cell.
        /// </summary>
        void ScrollerScrollingChanged(EnhancedScroller scroller, bool scrolling)
        {
            var cells = Scroller.GetActiveCells();
            for(int i = 0; i< cells.Count; i++)
            {
                if(!(cells[i] is VideoItemCellRenderer))
                    break;

                ((VideoItemCellRenderer)cells[i]).UpdateMoveAnimation(scrolling);
            }
        }

        public void RefreshViews()
        {
            // Centers the index the store last recorded with a 0.1 s linear tween. Selection is
            // re-enabled only when the tween completes.
            var selectedIndex = FluxBaseMonoBehaviourStore<VideoStore>.Instance.VideoDataIndex;
            Scroller.JumpToDataIndex(selectedIndex, 0.5f, 0.5f, true, EnhancedScroller.TweenType.linear, 0.1f, () =>
            {
                m_CanSelect = true;
                SetSelected(selectedIndex);
            });
        }

        /// <summary>
        /// Selects a cell on the scroller
        /// </summary>
        /// <param name="dataIndex">Data index to select</param>
        public void SelectCell(int dataIndex)
        {
            // Stored so the completion callback selects the index that was clicked, after a 0.35 s
            // linear tween to the center.
            m_SelectedIndex = dataIndex;

            // Scroll the cell to the center of the scroller and set it as selected
            Scroller.JumpToDataIndex(m_SelectedIndex, 0.5f, 0.5f, true, EnhancedScroller.TweenType.linear, 0.35f, () =>
            {
                SetSelected(m_SelectedIndex);
            });
        }

        public int GetNumberOfCells(EnhancedScroller scroller)
        {
            return m_Data != null ? m_Data.Count : 0;
        }

        public float GetCellViewSize(EnhancedScroller scroller, int dataIndex)
        {
            // Every cell has the same fixed size, which lets the scroller compute positions
            // without measuring.
            return VideoItemCellRenderer.SIZE;
        }

        public EnhancedScrollerCellView GetCellView(EnhancedScroller scroller, int dataIndex, int cellIndex)
        {
            // Takes a recycled or new cell from the scroller's pool. Its item is filled in later,
            // when CellViewVisibilityChanged reports it active.
            EnhancedScrollerCellView cellView = scroller.GetCellView(CellPrefab);
            cellView.name = string.Format("Video {0} ({1})", dataIndex, m_Data[dataIndex].Title);

            return cellView;
        }

        /// <summary>
        /// Allows for setup and teardown of each cell view
        /// </summary>
        /// <param name="cellView">The currently active cell view</param>
        void CellViewVisibilityChanged(EnhancedScrollerCellView cellView)
        {
            
            // Cells of other types are ignored.
            VideoItemCellRenderer item = cellView as VideoItemCellRenderer;
            if (item != null)
            {
                if (cellView.active)
                {
                    // Setup the cells
                    item.SetData(m_Data[cellView.dataIndex], m_Channel, this);
                }
                else
                {
                    // Clear the cell value for recycling
                    item.Clear();
                }
                
            }
        }

        void ScrollerSnapped(EnhancedScroller scroller, int cellIndex, int dataIndex)
        {
            // Whichever cell the scroller snaps to becomes the selection.
            SetSelected(dataIndex);            
        }

        /// <summary>
        /// Returns early on missing data, on an index past the end, or on the video already
        /// selected. The last check compares by reference, so the deselect and Viewed dispatch
        /// don't repeat. Otherwise it deselects the previous cell, records SelectedVideo, and
        /// highlights the matching cell only if that cell is currently active.
        /// </summary>
        private void SetSelected(int dataIndex)
        {
            if (m_Data == null)
                return;

            if (dataIndex >= m_Data.Count)
                return;

            if (SelectedVideo == m_Data[dataIndex])
                return;

            if (m_SelectedCell != null)
            {
                m_SelectedCell.SetSelected(false);
            }

            SelectedVideo = m_Data[dataIndex];

            // Highlight the cell if it's visible
            var cells = Scroller.GetActiveCells();
            for (int i = 0; i < cells.Count; i++)
            {
                if (cells[i].dataIndex == dataIndex)
                {
                    m_SelectedCell = cells[i] as VideoItemCellRenderer;

                    // An active cell that is not a video cell leaves m_SelectedCell null.
                    if (m_SelectedCell == null)
                        return;

                    m_SelectedCell.SetSelected(true);

                    return;
                }
            }
        }
    }
}
