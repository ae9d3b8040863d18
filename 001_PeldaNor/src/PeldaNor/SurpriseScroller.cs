/*
 * Feeds an EnhancedScroller with surprises packed two per cell. UpdateData sorts the list with
 * unlocked items first and then by title. It pairs items into SurpriseCellData entries with
 * staggered reveal delays, reloads the scroller and jumps to the cell holding a focus item. If
 * asked, it opens that item 1.5 s later by simulating a click on its cell. Horizontal scrolling
 * stays off until the last stagger delay has passed. Visible cells receive their data through
 * CellViewVisibilityChanged and are cleared when they leave view.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;

using StoryPlayer.EnhancedUI.EnhancedScroller;
using Sirenix.OdinInspector;

namespace PeldaNor
{

    [RequireComponent(typeof(EnhancedScroller))]
    public class SurpriseScroller : MonoBehaviour, IEnhancedScrollerDelegate
    {

        public RectTransform CanvasRect;
        public SurpriseCell CellPrefab;

        private EnhancedScroller m_Scroller;
        private List<SurpriseCellData> m_CellDataList;
        private int m_CurItemLoad;
        private bool m_Loading;
        private ScrollRect m_ScrollRect;
        private bool m_Started;
        private DateTime m_StartTime;
        private int m_Delay;

        private void OnEnable()
        {
            Initialize();
        }

        /// <summary>
        /// Runs from both OnEnable and UpdateData; the null check wires the scroller delegate and
        /// visibility callback only once, so UpdateData also works before the first enable.
        /// </summary>
        private void Initialize()
        {
            if (m_Scroller == null)
            {
                m_Scroller = GetComponent<EnhancedScroller>();
                m_Scroller.Delegate = this;
                m_Scroller.cellViewVisibilityChanged = CellViewVisibilityChanged;

            }
        }

        /// <summary>
        /// bool.CompareTo ranks true above false, so comparing y to x puts unlocked items first;
        /// ties fall back to title via string.CompareTo.
        /// </summary>
        private struct SurpriseItemUnlockedComparer : IComparer<SurpriseItem>
        {
            public int Compare(SurpriseItem x, SurpriseItem y)
            {
                if(y.unlocked != x.unlocked)
                    return y.unlocked.CompareTo(x.unlocked);

                return x.title.CompareTo(y.title);
            }
        }

        public void UpdateData(List<SurpriseItem> itemList, SurpriseItem focus = null, bool autoOpenFocus = true)
        {
            Initialize();

            if (itemList == null)
            {
                this.Log("pItem is nuull");
                return;
            }

            // Changes the caller's list in place: nulls are removed and the remaining items are
            // reordered.
            itemList.RemoveAll(o => o == null);
            itemList.Sort(new SurpriseItemUnlockedComparer());

            if (m_ScrollRect == null)
                m_ScrollRect = GetComponent<ScrollRect>();

            m_ScrollRect.horizontal = false;
            m_Started = false;
            m_StartTime = DateTime.Now;
            m_CellDataList = new List<SurpriseCellData>();

            // Delays are in milliseconds. Only cells built at i = 0, 2, 4 and 6 (the first four)
            // get staggered delays of 200, 400, 600 and 800 ms, after which m_Delay ends at 1000,
            // which Update uses to re-enable scrolling. With a focus item every cell gets 0 and
            // m_Delay stays 200.
            var baseDelay = 200;
            m_Delay = baseDelay;

            var dataIndex = 0;

            for (var i = 0; i < itemList.Count; i = i + 2)
            {
                var ptr = new SurpriseCellData();

                if (i <= 6 && focus == null)
                {
                    ptr.Delay = m_Delay;
                    m_Delay += baseDelay;
                }
                else
                {
                    ptr.Delay = 0;
                }

                // Top is always set; Bottom stays null for the last cell when the item count is
                // odd.
                ptr.Top = itemList[i];
                if ((i + 1) < itemList.Count)
                {
                    ptr.Bottom = itemList[i + 1];
                }

                m_CellDataList.Add(ptr);

                // Records the cell holding the focus item; if no cell matches, the jump goes to
                // cell 0.
                if (focus != null)
                {
                    if (ptr.Top.id == focus.id)
                        dataIndex = m_CellDataList.Count - 1;
                    else if (ptr.Bottom != null && ptr.Bottom.id == focus.id)
                        dataIndex = m_CellDataList.Count - 1;
                }
            }

            // The new cell data is loaded first, then the scroller is reset and moved to the focus
            // cell.
            m_Scroller.ReloadData();
            m_Scroller.Reset();
            m_Scroller.JumpToDataIndex(dataIndex);

            if (focus != null && autoOpenFocus)
            {
                StartCoroutine(OpenSurpriseDelayed(focus));
            }
        }

        /// <summary>
        /// Waits 1.5 s after the jump before looking for the focus item among the active cells.
        /// </summary>
        private IEnumerator OpenSurpriseDelayed(SurpriseItem item)
        {
            yield return new WaitForSeconds(1.5f);
            OpenSurprise(item);
        }

        /// <summary>
        /// Clicks the first active cell that holds the item; if that item's cell is not active,
        /// nothing opens.
        /// </summary>
        private void OpenSurprise(SurpriseItem item)
        {
            var cells = m_Scroller.GetActiveCells();

            foreach (var cell in cells.data)
            {
                var surpriseCell = cell as SurpriseCell;

                if (surpriseCell != null)
                {
                    var cellItem = surpriseCell.GetCellItemForSurprise(item);

                    if (cellItem != null)
                    {
                        cellItem.SimulateClick();
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Once m_Delay ms have passed since UpdateData, horizontal scrolling turns back on, once
        /// per UpdateData call.
        /// </summary>
        private void Update()
        {
            if (m_Started == false && m_ScrollRect != null)
            {
                if ((DateTime.Now - m_StartTime) > TimeSpan.FromMilliseconds(m_Delay))
                {
                    m_ScrollRect.horizontal = true;
                    m_Started = true;
                }
            }
        }

        public int GetNumberOfCells(EnhancedScroller scroller)
        {
            if (m_CellDataList == null)
                return 0;

            return m_CellDataList.Count;
        }

        /// <summary>
        /// Each cell is a quarter of the canvas width, so about four pairs fit across the canvas.
        /// </summary>
        public float GetCellViewSize(EnhancedScroller scroller, int dataIndex)
        {
            return CanvasRect.rect.width / 4;
        }

        public EnhancedScrollerCellView GetCellView(EnhancedScroller scroller, int dataIndex, int cellIndex)
        {
            // The scroller hands back a recycled or new instance of CellPrefab; the name only
            // labels it by data index.
            SurpriseCell cellView = scroller.GetCellView(CellPrefab) as SurpriseCell;
            cellView.name = "Cell " + dataIndex;
            return cellView;
        }

        /// <summary>
        /// Cell views are reused, so each one is refilled from m_CellDataList when it becomes
        /// visible and cleared when it becomes hidden.
        /// </summary>
        private void CellViewVisibilityChanged(EnhancedScrollerCellView cellView)
        {
            SurpriseCell cell = cellView as SurpriseCell;

            if (cellView.active)
            {
                cell.SetData(m_CellDataList[cellView.dataIndex]);

            }
            else
            {
                cell.Clear();
            }
        }
    }
}
