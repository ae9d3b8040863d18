/*
 * Drives an EnhancedScroller list of avatar cells and tracks which avatar is selected. SetData
 * stores the list, picks a start index by matching a digits-plus-png fragment of the current
 * portrait path, and flags a reload. The next Update reloads the scroller, resets the content
 * position, jumps to the start index and selects it once the jump completes. After that, selection
 * follows scroller snaps and SelectCell calls. SetSelected removes the highlight from the previous
 * cell and highlights the active cell showing the new data index. Cells are filled when they
 * become visible and cleared when hidden.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using StoryPlayer.EnhancedUI.EnhancedScroller;
using UnityEngine;

namespace PeldaNor
{
    [RequireComponent(typeof(EnhancedScroller))]
    public class AvatarListScroller : MonoBehaviour, IEnhancedScrollerDelegate, ICellSelect
    {
        /// <summary>
        /// A value of -1 means no jump is pending; Update consumes any value of 0 or more once.
        /// </summary>
        private int m_StartIndex = -1;

        public AvatarListCell CellPrefab;

        /// <summary>
        /// Every cell reports this size to the scroller and receives it in SetData.
        /// </summary>
        [SerializeField] private float _CellSize = 250f;

        private List<AvatarInfo> m_CellDataList;

        /// <summary>
        /// Cell currently highlighted, kept so its highlight can be removed when the selection
        /// moves.
        /// </summary>
        private AvatarListCell m_SAvatarListCell;
        private RectTransform m_Rect;
        private bool m_Reload;
        private int m_SelectedIndex;

        public EnhancedScroller Scroller { get; private set; }

        public AvatarInfo SelectedAvatarInfo { get; private set; }

        private void OnEnable()
        {
            Initialize();
        }

        private void Initialize()
        {
            // Both OnEnable and SetData call this, so the guard wires the delegate and callbacks
            // only once.
            if (Scroller == null)
            {
                Scroller = GetComponent<EnhancedScroller>();
                Scroller.Delegate = this;
                Scroller.cellViewVisibilityChanged = CellViewVisibilityChanged;
                Scroller.scrollerSnapped = ScrollerSnapped;

                // Activating the object lets Update run the pending reload; the OnEnable this can
                // trigger finds Scroller already set and does nothing.
                gameObject.SetActive(true);
            }
        }

        public void SetData(string curPortrait, AvatarEditRenderer owner, List<AvatarInfo> aList)
        {
            Initialize();
            m_CellDataList = aList;
            // The reload is deferred to Update rather than done here.
            m_Reload       = true;
            // Defaults to the first entry and is replaced by the first entry whose portrait
            // contains the key.
            m_StartIndex   = 0;

            // For a path ending in avatar12.png, \d+ backtracks to "1", the dot matches "2", and
            // the key becomes "12.png".
            string key = new Regex(@"\d+(.\.png)").Match(curPortrait).Value;
            for (int i = 0; i < m_CellDataList.Count; i++)
            {
                if (m_CellDataList[i].AvatarPortrait.Contains(key))
                {
                    m_StartIndex = i;
                    break;
                }
            }

            // Cleared so the first SetSelected after the reload registers a change and highlights
            // the cell.
            SelectedAvatarInfo = null;
        }

        private void Update()
        {
            // The reload runs before the jump below in the same frame, so the jump works on the
            // new data.
            if (m_Reload)
            {
                m_Reload = false;
                Scroller.ReloadData();
                if (m_Rect == null)
                {
                    m_Rect = Scroller.ScrollRect.content.GetComponent<RectTransform>();
                }

                // Scrolls the content back to its start position.
                m_Rect.anchoredPosition = Vector2.zero;
            }

            if (m_StartIndex >= 0)
            {
                m_SelectedIndex = m_StartIndex;
                // The offsets 0.5 and 0.5 centre the cell in the scroller. The jump is immediate,
                // and selection happens in the completion callback.
                Scroller.JumpToDataIndex(m_SelectedIndex, 0.5f, 0.5f, true, EnhancedScroller.TweenType.immediate, 0.0f,
                                         () => SetSelected(m_SelectedIndex));
                // Reset so the jump happens only once per SetData.
                m_StartIndex = -1;
            }
        }

        /// <summary>
        /// Called by cells through ICellSelect; scrolls linearly over 0.1 seconds to centre the
        /// cell, then selects it.
        /// </summary>
        public void SelectCell(int dataIndex)
        {
            m_SelectedIndex = dataIndex;
            Scroller.JumpToDataIndex(m_SelectedIndex, 0.5f, 0.5f, true, EnhancedScroller.TweenType.linear, 0.1f,
                                     () => { SetSelected(m_SelectedIndex); });
        }

        public int GetNumberOfCells(EnhancedScroller scroller)
        {
            // Before SetData the list is null and the scroller shows zero cells.
            return m_CellDataList is null ? 0 : m_CellDataList.Count;
        }

        public float GetCellViewSize(EnhancedScroller scroller, int dataIndex)
        {
            return _CellSize;
        }

        public EnhancedScrollerCellView GetCellView(EnhancedScroller scroller, int dataIndex, int cellIndex)
        {
            // Takes a pooled cell; its data is filled later in CellViewVisibilityChanged.
            var cellView = scroller.GetCellView(CellPrefab) as AvatarListCell;
            cellView.name = "Cell " + dataIndex;

            return cellView;
        }

        /// <summary>
        /// The user has scrolled within range of a cell being enabled/disabled
        /// </summary>
        /// <param name="cellView">The cell that is effected</param>
        private void CellViewVisibilityChanged(EnhancedScrollerCellView cellView)
        {
            var currentCell = cellView as AvatarListCell;
            if (cellView.active)
            {
                // Fills the cell from the list entry at its data index.
                currentCell.SetData(m_CellDataList[cellView.dataIndex], this, cellView.dataIndex, _CellSize, false);
            }
            else
            {
                currentCell.Clear();
            }
        }

        private void ScrollerSnapped(EnhancedScroller scroller, int cellIndex, int dataIndex)
        {
            // Whatever cell the scroller snaps to becomes the selection.
            SetSelected(dataIndex);
        }

        private void SetSelected(int dataIndex)
        {
            // Reference comparison; snapping again to the already selected avatar does nothing.
            if (SelectedAvatarInfo != m_CellDataList[dataIndex])
            {
                if (m_SAvatarListCell != null)
                {
                    m_SAvatarListCell.SetSelected(false);
                }

                SelectedAvatarInfo = m_CellDataList[dataIndex];

                // Only active cells are searched, so the highlight applies only if the new
                // selection's cell is currently shown.
                var cellList = Scroller.GetActiveCells();
                for (int i = 0; i < cellList.Count; i++)
                {
                    if (cellList[i].dataIndex == dataIndex)
                    {
                        m_SAvatarListCell = cellList[i] as AvatarListCell;
                        m_SAvatarListCell.SetSelected(true);
                        break;
                    }
                }
            }
        }
    }
}
