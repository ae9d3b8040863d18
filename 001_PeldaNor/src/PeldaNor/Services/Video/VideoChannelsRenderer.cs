/*
 * Drives a horizontal EnhancedScroller of channel cells and tracks which channel is selected.
 * SetData stores the list and wires the scroller callbacks. Update later reloads the data, resets
 * the scroll position, and jumps to the initial channel. Snapping, cell clicks (SelectCell) and
 * RefreshViews all lead to SetSelected, which deselects the previous cell, selects the active cell
 * with the chosen data index and sends a screen analytics action. A VideoPlaylistReceivedEvent
 * blocks selection until RefreshViews re-enables it.
 */
using StoryPlayer.EnhancedUI.EnhancedScroller;
using FluxUnity;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace PeldaNor.Services.Video
{
    public class VideoChannelsRenderer : FluxBaseRenderer, IEnhancedScrollerDelegate, ICellSelect
    {
        public CatalogContainer SelectedChannel { get; private set; }

        public EnhancedScroller Scroller;
        public VideoChannelCellRenderer CellPrefab;

        public Animator ItemScrollerAnimator;

        private List<CatalogContainer> _Data;
        private VideoChannelCellRenderer _SelectedCell;
        private RectTransform _Rect;
        private bool m_Reload;
        private bool _Unregistered;

        /// <summary>
        /// A value of −1 means no pending initial jump; SetData stores an index here, and Update
        /// consumes it once.
        /// </summary>
        int _InitialSelected = -1;

        /// <summary>
        /// Cleared by Refresh on a playlist event and set again only by SetSelectedDelay, so snaps
        /// and clicks in between do not change the selection.
        /// </summary>
        bool _CanSelect = true;

        private void Start()
        {
            VideoStore.Instance.RegisterObserver(this);
        }

        private void OnDestroy()
        {
            if (!_Unregistered && VideoStore.InstanceExists)
            {
                _Unregistered = true;
                VideoStore.Instance.UnregisterObserver(this);
            }
        }

        
        /// <summary>
        /// Delegate and callbacks are assigned before ReloadData, so the reload can ask this object
        /// for cell counts and views.
        /// </summary>
        private void Initialize()
        {
            Scroller.cellViewVisibilityChanged = CellViewVisibilityChanged;
            Scroller.scrollerSnapped = ScrollerSnapped;
            Scroller.Delegate = this;
            Scroller.ReloadData();
            Scroller.scrollerScrollingChanged = ScrollerScrollingChanged;
        }

        private void ScrollerSnapped(EnhancedScroller scroller, int cellindex, int dataindex)
        {
            SetSelected(dataindex);
        }

        private void ScrollerScrollingChanged(EnhancedScroller scroller, bool scrolling)
        {
            float value = scrolling ? 1f : 0f;
            ItemScrollerAnimator.SetFloat("Arrow", value);
        }

        /// <summary>
        /// Resets the remembered cell, because cells from the old data may be recycled. It also
        /// centres the content layout and reloads straight away, and Update reloads once more on
        /// the next frame.
        /// </summary>
        public void SetData(List<CatalogContainer> data, int selectedData)
        {
            _Data = data;
            m_Reload = true;
            _InitialSelected = selectedData;

            _SelectedCell = null;
            Scroller.gameObject.transform.GetChild(0).GetComponent<HorizontalLayoutGroup>().childAlignment = TextAnchor.MiddleCenter;

            Initialize();
        }

        /// <summary>
        /// The reload resets the content to the start position before the initial jump. The jump is
        /// delayed 0.05 s, so it runs after this reload.
        /// </summary>
        private void Update()
        {
            if (m_Reload)
            {
                m_Reload = false;
                Scroller.ReloadData();

                if (_Rect == null)
                {
                    _Rect = Scroller.ScrollRect.content.GetComponent<RectTransform>();
                }

                _Rect.anchoredPosition = Vector2.zero;
            }

            if (_InitialSelected >= 0)
            {
                StartCoroutine(JumpToInitialItem(_InitialSelected, 0.05f));
                _InitialSelected = -1;
            }
        }
        /// <summary>
        /// SetSelected runs from the jump's completion callback, so the target cell is already
        /// among the active cells when it is searched for.
        /// </summary>
        IEnumerator JumpToInitialItem(int i = 0, float waitTime = 0f)
        {
            yield return new WaitForSeconds(waitTime);

            Scroller.JumpToDataIndex(i, .5f, .5f, true, EnhancedScroller.TweenType.immediate, 0f, () =>
            {
                SetSelected(i);
            });
        }

        /// <summary>
        /// Jumps to the index stored in VideoStore. After 0.1 s, it re-enables selection and
        /// selects that channel.
        /// </summary>
        public void RefreshViews()
        {
            int dataIndex = VideoStore.Instance.ChannelDataIndex;

            Scroller.JumpToDataIndex(dataIndex, .5f, .5f, true, EnhancedScroller.TweenType.linear, .1f, () =>
            {
                StartCoroutine(SetSelectedDelay(dataIndex));
            });
        }

        public void SelectCell(int dataIndex)
        {
            Scroller.JumpToDataIndex(dataIndex, .5f, .5f, true, EnhancedScroller.TweenType.easeInCirc, .25f, () =>
            {
                SetSelected(dataIndex);
            });
        }

        #region IEnhancedScrollerDelegate Implementation

        public int GetNumberOfCells(EnhancedScroller scroller)
        {
            if (_Data == null)
            {
                return 0;
            }
            return _Data.Count;
        }

        /// <summary>
        /// The selected channel is reported as 320 and all others as 220, matching the sizes the
        /// cell sets on its layout element.
        /// </summary>
        public float GetCellViewSize(EnhancedScroller scroller, int dataIndex)
        {
            if (SelectedChannel == _Data[dataIndex])
            {
                return VideoChannelCellRenderer.SIZE_SELECTED; 
            }

            return VideoChannelCellRenderer.SIZE;
        }

        /// <summary>
        /// Only fetches a recycled or new cell from the prefab; binding to data happens in
        /// CellViewVisibilityChanged.
        /// </summary>
        public EnhancedScrollerCellView GetCellView(EnhancedScroller scroller, int dataIndex, int cellIndex)
        {
            var cellView = scroller.GetCellView(CellPrefab);
            cellView.name = string.Format("Video Group {0} ({1})", dataIndex, _Data[dataIndex].Title);
            return cellView;
        }

        private void CellViewVisibilityChanged(EnhancedScrollerCellView cellView)
        {
            VideoChannelCellRenderer cell = cellView as VideoChannelCellRenderer;
            if (cell == null)
                return;

            if(cellView.active)
            {
                cell.SetData(_Data[cellView.dataIndex], this);
            }
            else
            {
                cell.Clear();
            }
        }

        #endregion

        private IEnumerator SetSelectedDelay(int dataIndex)
        {
            yield return new WaitForSeconds(0.1f);

            _CanSelect = true;

            SetSelected(dataIndex);
        }

        /// <summary>
        /// Only cells currently active in the scroller are searched. If the index is not visible,
        /// SelectedChannel still changes, but no cell is highlighted and no screen event is sent.
        /// </summary>
        private void SetSelected(int dataIndex)
        {
            if (!_CanSelect)
                return;

            if (_SelectedCell != null)
            {
                _SelectedCell.SetSelected(false);
            }

            SelectedChannel = _Data[dataIndex];

            SmallList<EnhancedScrollerCellView> activeCells = Scroller.GetActiveCells();

            for (int i = 0; i < activeCells.Count; ++i)
            {
                if (activeCells[i].dataIndex == dataIndex)
                {
                    _SelectedCell = activeCells[i] as VideoChannelCellRenderer;

                    if (_SelectedCell == null)
                        return;

                    _SelectedCell.SetSelected(true);
                    FluxDispatcher<MKDispatcher>.Instance.Dispatch(new TrackAnalyticsScreenAction() { ScreenName = string.Format("video/{0}", SelectedChannel.EnglishTitle) });
                    break;
                }
            }
        }

        public override void Refresh(IFluxEvent transition)
        {
            if (transition is VideoPlaylistReceivedEvent)
            {
                _CanSelect = false;
            }
        }

    }
}
