/*
 * Turns an EnhancedScroller into a picker of consecutive integers. SetRange stores the bounds,
 * selected value and callback, and flags the data as pending. The next Update builds or resizes
 * the integer list and jumps straight to the selected index. The scroller gets cell count, size
 * and views through the delegate methods. Cells that become visible are filled with their number
 * and styled by distance from the centered index, and every scroll movement restyles all active
 * cells. A tap on a cell or a snap of the scroller passes the chosen number to the callback.
 * Initialize runs from OnEnable and must come before Update, because Update uses Scroller.
 */
using StoryPlayer.EnhancedUI.EnhancedScroller;
using System.Collections.Generic;
using System;
using UnityEngine;
using UnityEngine.UI;

namespace PeldaNor
{
    [RequireComponent(typeof(EnhancedScroller))]
    public class NumberScrollPicker : MonoBehaviour, IEnhancedScrollerDelegate, ICellSelect
    {
        public StringPickerCell CellPrefab;
        public Color Tier1Color;
        public Color Tier2Color;
        public Color Tier3Color;

        /// <summary>
        /// Consecutive integers; a value's data index is its offset from the first entry. The list
        /// starts at the min seen on the first build, and later updates only append to or trim its
        /// end.
        /// </summary>
        List<int> m_CellDataList;
        int m_Max;
        int m_Min;
        /// <summary>
        /// Set by SetRange and consumed by the next Update, so range changes apply at most once per
        /// frame.
        /// </summary>
        bool m_DataSet = false;
        /// <summary>
        /// Index into m_CellDataList, not the number itself; -1 until SetRange runs.
        /// </summary>
        int m_SelectedIndex = -1;

        public EnhancedScroller Scroller { get; private set; }
        public int SelectedNumber { get; private set; }

        private event NumberCallback Callback;

        void OnEnable()
        {
            Initialize();
        }

        void Initialize()
        {
            // The null check keeps a repeated OnEnable from hooking the scroller and ScrollRect
            // listeners a second time.
            if (Scroller == null)
            {
                Scroller = GetComponent<EnhancedScroller>();
                Scroller.Delegate = this;
                Scroller.cellViewVisibilityChanged = CellViewVisibilityChanged;
                Scroller.scrollerSnapped = ScrollerSnapped;
                ScrollRect scrollRect = GetComponent<ScrollRect>();
                // Expects a ScrollRect on the same GameObject; every change in scroll position
                // restyles the visible cells.
                scrollRect.onValueChanged.AddListener(ScrollRect_OnValueChanged);
            }
        }

        void ScrollRect_OnValueChanged(Vector2 val)
        {
            UpdateColors();
        }

        void UpdateColors()
        {
            SmallList<EnhancedScrollerCellView> activeCells = Scroller.GetActiveCells();

            for (int i = 0; i < activeCells.Count; i++)
            {
                StringPickerCell cView = activeCells[i] as StringPickerCell;
                UpdateColors(cView);
            }
        }

        void UpdateColors(StringPickerCell cView)
        {
            int selectedIndex = Scroller.GetCurIndex();
            int diff = Math.Abs(cView.dataIndex - selectedIndex);
            // diff2 and diff3 measure distance across the wrap point of a looping list. With 10
            // entries, the cell at index 0 and the centered index 9 give diff3 = |0+10-9| = 1, so
            // the cell counts as a neighbour.
            int diff2 = Math.Abs(cView.dataIndex - m_CellDataList.Count - selectedIndex);
            int diff3 = Math.Abs(cView.dataIndex + m_CellDataList.Count - selectedIndex);
            if (cView.active)
            {
                Color c;
                int fontSize;
                // Centered cell: Tier1 at size 33. One step away: Tier2 at 28. Two steps: Tier3 at
                // 23. Any other cell is white at size 1, which makes it practically invisible.
                if (cView.dataIndex == selectedIndex)
                {
                    c = Tier1Color;
                    fontSize = 33;
                }
                else if (diff == 1 || diff2 == 1 || diff3 == 1)
                {
                    c = Tier2Color;
                    fontSize = 28;
                }
                else if (diff == 2 || diff2 == 2 || diff3 == 2)
                {
                    c = Tier3Color;
                    fontSize = 23;
                }
                else
                {
                    c = Color.white;
                    fontSize = 1;
                }
                cView.UpdateColor(c, fontSize);
            }
        }

        public void SetRange(int min, int max, int selected, NumberCallback callback)
        {
            // Removing before adding keeps repeated calls with the same delegate from registering
            // it twice.
            Callback -= callback;
            Callback += callback;
            m_Min = min;
            m_Max = max;
            // Converts the value to a list index on the assumption that the list starts at min;
            // for example, min 1900 and selected 1990 give index 90.
            m_SelectedIndex = selected - min;
            m_DataSet = true;
        }

        void Update()
        {
            if (m_DataSet)
            {
                m_DataSet = false;
                UpdateScroller();
                // The 0.5 offsets center the cell in the viewport, and the immediate tween with
                // zero time places it without animation.
                Scroller.JumpToDataIndex(m_SelectedIndex, 0.5f, 0.5f, true, EnhancedScroller.TweenType.immediate, 0f, null);
            }
        }

        void UpdateScroller()
        {
            if (m_CellDataList == null)
            {
                m_CellDataList = new List<int>();
                // Inclusive bounds, so min 1 and max 31 give 31 entries.
                for (int i = m_Min; i <= m_Max; i++)
                {
                    m_CellDataList.Add(i);
                }
                Scroller.ReloadData();
            }
            else
            {
                // Only the tail is adjusted against the last stored value. If the list ends at 31
                // and max becomes 28, indexDiff is 3 and the last three entries are removed,
                // leaving 28 last.
                int lastVal = m_CellDataList[m_CellDataList.Count - 1];
                if (m_Max > lastVal)  // If max has increased
                {
                    for (int i = lastVal + 1; i <= m_Max; i++)
                    {
                        m_CellDataList.Add(i);
                    }
                    Scroller.ReloadData();
                }
                else if (m_Max < m_CellDataList[m_CellDataList.Count - 1])  // If max has decreased
                {
                    int indexDiff = m_CellDataList[m_CellDataList.Count - 1] - m_Max;
                    m_CellDataList.RemoveRange(m_CellDataList.Count - indexDiff, indexDiff);
                    Scroller.ReloadData();
                }
            }
        }

        void PrintList()
        {
            // Logs only when m_Min is at least 1000, and does so at error level.
            if (m_Min >= 1000)
            {
                string s = "";
                for (int i = 0; i < m_CellDataList.Count; i++)
                {
                    s += (m_CellDataList[i] + "; ");
                }
                Debug.LogError("List: " + s);
            }
        }

        public void SelectCell(int dataIndex)
        {
            if (Scroller.Loop == false)
            {
                // On a non-looping list, taps on the first two cells and the last three are
                // ignored; with 31 entries, indices 0, 1, 28, 29 and 30 do nothing.
                if (dataIndex < 2 || dataIndex > m_CellDataList.Count - 4)
                {
                    return;
                }
            }
            m_SelectedIndex = dataIndex;
            // Scrolls linearly over 0.1 seconds. The callback gets the number only after the tween
            // completes, and only if one is registered.
            Scroller.JumpToDataIndex(m_SelectedIndex, 0.5f, 0.5f, true, EnhancedScroller.TweenType.linear, 0.1f, delegate
            {
                if (Callback != null)
                {
                    Callback(m_CellDataList[dataIndex]);
                    m_SelectedIndex = dataIndex;
                }
            });
        }

        public int GetNumberOfCells(EnhancedScroller scroller)
        {
            // Reports zero cells until the first Update has built the list.
            if (m_CellDataList == null)
            {
                return 0;
            }
            return m_CellDataList.Count;
        }

        public float GetCellViewSize(EnhancedScroller scroller, int dataIndex)
        {
            // Every cell has a fixed size of 40 units.
            return 40f;
        }

        public EnhancedScrollerCellView GetCellView(EnhancedScroller scroller, int dataIndex, int cellIndex)
        {
            // Only the view and its name are set here; text and colour are filled in later by
            // CellViewVisibilityChanged.
            StringPickerCell cellView = scroller.GetCellView(CellPrefab) as StringPickerCell;
            cellView.name = "Cell " + dataIndex;
            return cellView;
        }

        void CellViewVisibilityChanged(EnhancedScrollerCellView cellView)
        {
            StringPickerCell cell = cellView as StringPickerCell;

            if (cellView.active)
            {
                // Binds the cell's text and its tap to SelectCell with this data index, then
                // styles it at once so it doesn't show stale colours.
                cell.SetData(m_CellDataList[cellView.dataIndex].ToString(), this, cellView.dataIndex);
                UpdateColors(cell);
            }
            else
            {
                cell.Clear();
            }
        }

        void ScrollerSnapped(EnhancedScroller scroller, int cellIndex, int dataIndex)
        {
            // A snap updates m_SelectedIndex only when a callback is registered.
            if (Callback != null)
            {
                Callback(m_CellDataList[dataIndex]);
                m_SelectedIndex = dataIndex;
            }
        }

        public int GetMidValue()
        {
            // Reads the scroller's current centered index rather than m_SelectedIndex, so it
            // reflects where the list actually rests.
            int index = Scroller.GetCurIndex();
            return m_CellDataList[index];
        }
    }
}
