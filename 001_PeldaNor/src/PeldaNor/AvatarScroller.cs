/*
 * Lists the current user's children in an EnhancedScroller and switches visible cells in and out
 * of delete mode. UpdateData copies the children from the UserManagerStore into the list and flags
 * an update. The next Update reloads the scroller and reapplies the renderer's delete mode to the
 * active cells. Cells are filled with their child and the current mode when they become visible,
 * and cleared when hidden. Re-enabling reloads and scrolls to the start if a list already exists.
 */
using System;
using System.Collections.Generic;
using StoryPlayer.EnhancedUI.EnhancedScroller;
using FluxUnity;
using UnityEngine;

namespace PeldaNor
{
    [RequireComponent(typeof(EnhancedScroller))]
    public class AvatarScroller : MonoBehaviour, IEnhancedScrollerDelegate
    {
        public AvatarCell CellPrefab;

        private EnhancedScroller m_Scroller;

        private List<Child> m_CellDataList;
        private RectTransform m_Rect;
        private AvatarListRenderer m_Renderer;
        /// <summary>
        /// Set by UpdateData and consumed once by the next Update.
        /// </summary>
        private bool m_Update;

        private void OnEnable()
        {
            Initialize();
        }

        private void Initialize()
        {
            if (m_Scroller == null)
            {
                m_Scroller                   = GetComponent<EnhancedScroller>();
                m_Scroller.Delegate          = this;
                m_Scroller.cellViewVisibilityChanged = CellViewVisibilityChanged;
                // The content rect is fetched once and then reused to reset the scroll position.
                m_Rect = m_Scroller.ScrollRect.content.GetComponent<RectTransform>();
            }

            // Before the first UpdateData the list is null, so enabling reloads nothing.
            if (m_CellDataList != null)
            {
                m_Scroller.ReloadData();
                m_Rect.anchoredPosition = Vector2.zero;
            }
        }

        private void Update()
        {
            if (m_Update)
            {
                m_Update = false;
                m_Scroller.ReloadData();
                // Applies the renderer's current delete mode to every active cell after the
                // reload.
                SetMode(m_Renderer.IsDelMode);
            }
        }

        public void UpdateData(AvatarListRenderer renderer)
        {
            // The renderer must be set before any cells become visible, because
            // CellViewVisibilityChanged reads its IsDelMode.
            m_Renderer = renderer;

            this.Log("UpdateData " + FluxBaseMonoBehaviourStore<UserManagerStore>.Instance.CurrentUser.Children.Count);
            // The list is reused: it is cleared rather than replaced.
            if (m_CellDataList == null)
            {
                m_CellDataList = new List<Child>();
            }
            else
            {
                m_CellDataList.Clear();
            }

            // Children is enumerated as key/value pairs; only the values are kept, in enumeration
            // order.
            foreach (var kv in FluxBaseMonoBehaviourStore<UserManagerStore>.Instance.CurrentUser.Children)
            {
                m_CellDataList.Add(kv.Value);
            }

            m_Update = true;
        }

        public void SetMode(bool isDelMode)
        {
            var cellList = m_Scroller.GetActiveCells();
            for (int i = 0; i < cellList.Count; i++)
            {
                (cellList[i] as AvatarCell).SetDeleteMode(isDelMode);
            }
        }

        public int GetNumberOfCells(EnhancedScroller scroller)
        {
            return m_CellDataList is null ? 0 : m_CellDataList.Count;
        }

        public float GetCellViewSize(EnhancedScroller scroller, int dataIndex)
        {
            // Every cell has the fixed size of 300.
            return 300f;
        }

        public EnhancedScrollerCellView GetCellView(EnhancedScroller scroller, int dataIndex, int cellIndex)
        {
            var cellView = scroller.GetCellView(CellPrefab) as AvatarCell;
            cellView.name = "Cell " + dataIndex;

            return cellView;
        }

        /// <summary>
        /// The user has scrolled within range of a cell being enabled/disabled
        /// </summary>
        /// <param name="cellView">The cell that is effected</param>
        private void CellViewVisibilityChanged(EnhancedScrollerCellView cellView)
        {
            var currentCell = cellView as AvatarCell;
            if (cellView.active)
            {
                // New cells start in whatever delete mode the renderer currently has.
                currentCell.SetData(m_CellDataList[cellView.dataIndex], m_Renderer.IsDelMode);
            }
            else
            {
                currentCell.Clear();
            }
        }
    }
}
