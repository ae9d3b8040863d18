/*
 * Feeds the quiz scroller and moves the player through the pages of
 * PlanetStore.Instance.DetailInfo. UpdateData exposes only the leading run of type 0, 1 and 3
 * pages, so the first question or later page is not yet reachable. NextQuestion adds one page at a
 * time, jumps to it, and dispatches PLANET_COMPLETE_QUIZ when the added page is type 4. The
 * scroller's visibility callback passes each page to QuizCellView.SetData or resets it with
 * ClearData, and the pip bar follows snaps and jumps.
 */
using StoryPlayer.EnhancedUI.EnhancedScroller;
using Flux;
using System.Collections.Generic;
using UnityEngine;

namespace PeldaNor
{
    [RequireComponent(typeof(EnhancedScroller))]
    public class QuizScrollerHandler : MonoBehaviour, IEnhancedScrollerDelegate
    {
        public RectTransform CanvasRect;

        public EnhancedScrollerCellView cellViewPrefab;

        public PipBarHandler PipBarHandler;

        private EnhancedScroller m_Scroller;

        private int m_CurrentQuestion;
        /// <summary>
        /// The pages the scroller currently exposes. GetNumberOfCells returns its count, and
        /// NextQuestion grows it by one.
        /// </summary>
        private List<LinkInfo> m_LinkList;

        public Texture2D DefaultBackground;

        void OnEnable()
        {
            // The delegate and callbacks are wired once, on the first enable. Every enable
            // re-enables horizontal scrolling and reloads the current detail.
            if (m_Scroller == null)
            {
                m_Scroller = this.GetComponent<EnhancedScroller>();
                m_Scroller.Delegate = this;
                m_Scroller.cellViewVisibilityChanged = CellViewVisibilityChanged;
                m_Scroller.scrollerSnapped = OnSnap;

            }

            if (m_Scroller.ScrollRect != null)
            {
                m_Scroller.ScrollRect.horizontal = true;
            }

            if (Flux.PlanetStore.Instance.DetailInfo != null)
            {
                UpdateData(Flux.PlanetStore.Instance.DetailInfo);
            }
        }

        private void UpdateData(DetailInfo dInfo)
        {
            if (dInfo == null || dInfo.linkList == null)
            {
                return;
            }

            if (m_LinkList == null)
            {
                m_LinkList = new List<LinkInfo>();
            }
            else
            {
                m_LinkList.Clear();
            }

            m_CurrentQuestion = 0;

            // Copying stops at the first page of any other type. With types [3, 1, 2, 2, 4], the
            // list gets the first two pages and m_CurrentQuestion becomes 2.
            foreach (var item in dInfo.linkList)
            {
                if (item.type == 1 || item.type == 3 || item.type == 0)
                {
                    m_CurrentQuestion++;
                    m_LinkList.Add(item);
                }
                else
                {
                    break;
                }
            }

            // The pip count uses the full link list, so that example shows 5 pips while only 2
            // pages are scrollable.
            PipBarHandler.SetPips((uint)dInfo.linkList.Count, 0);

            m_Scroller.snapping = true;
            m_Scroller.ReloadData();

            // The content is expected to be the first child. Moving it back to zero makes a
            // reloaded quiz start on the first page.
            var content = this.gameObject.transform.GetChild(0).GetComponent<RectTransform>();
            content.anchoredPosition = Vector2.zero;
            m_Scroller.Reset();
        }

        public int GetNumberOfCells(EnhancedScroller scroller)
        {
            if (m_LinkList == null)
            {
                return 0;
            }
            return m_LinkList.Count;
        }

        public float GetCellViewSize(EnhancedScroller scroller, int dataIndex)
        {
            // Each page is as wide as the canvas, so one page fills the view.
            return CanvasRect.rect.width;
        }

        public EnhancedScrollerCellView GetCellView(EnhancedScroller scroller, int dataIndex, int cellIndex)
        {
            QuizCellView cellView = scroller.GetCellView(cellViewPrefab) as QuizCellView;
            cellView.name = "Cell " + dataIndex;
            return cellView;
        }

        void CellViewVisibilityChanged(EnhancedScrollerCellView cellView)
        {
            QuizCellView item = (cellView as QuizCellView);
            if (cellView.active)
            {
                item.SetData(m_LinkList[cellView.dataIndex], this, cellView.dataIndex);
            }
            else
            {
                item.ClearData(DefaultBackground);
            }
        }

        private void OnSnap(EnhancedScroller scroller, int cellIndex, int dataIndex)
        {
            PipBarHandler.SetActivePip((uint)dataIndex);
        }

        /// <summary>
        /// A page is added only when dataIndex is the last exposed page and the detail has more
        /// pages. With 2 exposed of 5, dataIndex 1 adds page 2, while dataIndex 0 does nothing.
        /// When the last page of the detail is already exposed, the quiz restarts through
        /// UpdateData.
        /// </summary>
        public void NextQuestion(int dataIndex)
        {
            if (Flux.PlanetStore.Instance.DetailInfo != null)
            {
                var dInfo = Flux.PlanetStore.Instance.DetailInfo;
                var nextIndex = dataIndex + 1;
                if (nextIndex < dInfo.linkList.Count && m_LinkList.Count == nextIndex)
                {
                    this.Log("Next: " + nextIndex);

                    m_LinkList.Add(dInfo.linkList[nextIndex]);
                    m_Scroller.ReloadData();
                    // Snapping stays off during the 0.7-second linear jump, and the completion
                    // callback turns it back on.
                    m_Scroller.snapping = false;
                    m_Scroller.UpdateScrollPosition(dataIndex);
                    m_Scroller.JumpToDataIndex(nextIndex, 0, 0, true, EnhancedScroller.TweenType.linear, .7f, () => { m_Scroller.snapping = true; });
                    PipBarHandler.SetActivePip((uint)nextIndex);

                    // Completion is recorded as soon as a type 4 page is added, before its exit
                    // button is pressed.
                    if (dInfo.linkList[nextIndex].type == 4)
                    {
                        Flux.FluxDispatcher.Instance.Dispatch(new FluxAction(FluxActionType.PLANET_COMPLETE_QUIZ));
                    }
                }
                else if (m_LinkList.Count == nextIndex)
                {
                    UpdateData(PlanetStore.Instance.DetailInfo);
                    PipBarHandler.SetActivePip(0);
                }
            }
        }

        /// <summary>
        /// Goes back to the detail screen for the current item. The store clears DetailInfo on that
        /// action.
        /// </summary>
        public void ExitQuiz()
        {
            FluxDispatcher.Instance.Dispatch(new FluxAction(FluxActionType.PLANET_OPEN_DETAIL, Flux.PlanetStore.Instance.CurrentItem));
        }

    }
}
