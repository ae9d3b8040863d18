/*
 * Builds and tracks the row of family tabs. Initialize sorts the families, creates one TabButton
 * per family under Container, and marks the first as active. A tab click only dispatches a
 * family-selection action; SetFamily is what moves the highlight to the matching tab.
 */
using System;
using System.Collections.Generic;
using FluxUnity;
using UnityEngine;
using UnityEngine.UI;

namespace PeldaNor
{
    public class TabManager : MonoBehaviour
    {
        public GameObject ButtonPrefab;
        public Transform Container;

        private List<SurpriseFamily> m_SFList;
        private List<TabButton> m_ButtonList;
        public TabButton ActiveButton { get; private set; }

        public void Initialize(List<SurpriseFamily> sfList)
        {
            // Runs once: a second call, a null list or an empty list returns with no change. The
            // passed list itself is sorted in place.
            if (m_SFList != null || sfList == null || sfList.Count == 0) return;

            m_SFList = sfList;

            m_SFList.Sort(new SurpriseFamilyUnlockCountComparer());

            m_ButtonList = new List<TabButton>();
            for (int i = 0; i < m_SFList.Count; i++)
            {
                TabButton newButton = Instantiate(ButtonPrefab).GetComponent<TabButton>();
                newButton.Initialize(m_SFList[i], this);
                newButton.gameObject.transform.SetParent(Container, false);
                m_ButtonList.Add(newButton);
            }

            // The container's minimum width is set to its parent's rect width, so the tab strip is
            // never narrower than its parent.
            Container.gameObject.GetComponent<LayoutElement>().minWidth =
                Container.parent.GetComponent<RectTransform>().rect.width;

            ActiveButton = m_ButtonList[0];
            ActiveButton.SetActive(true);
        }

        public void SetActive(TabButton button)
        {
            FluxDispatcher<MKDispatcher>.Instance.Dispatch(new MK_SUP_SELECT_FAMILY {SurpriseFamily = button.Family});
        }

        /// <summary>
        /// Sets the Tab with the corresponding Family as active
        /// </summary>
        public void SetFamily(SurpriseFamily family)
        {
            // The old tab is unselected even when no button matches; ActiveButton then keeps
            // pointing at it, unhighlighted.
            if (ActiveButton != null)
            {
                ActiveButton.SetActive(false);
            }

            for (int i = 0; i < m_ButtonList.Count; i++)
            {
                if (m_ButtonList[i].Family == family)
                {
                    ActiveButton = m_ButtonList[i];
                    ActiveButton.SetActive(true);
                    return;
                }
            }
        }

        private struct SurpriseFamilyUnlockCountComparer : IComparer<SurpriseFamily>
        {
            /// <summary>
            /// Higher unlockedCount comes first, and ties fall back to title in descending order,
            /// so "B" sorts before "A".
            /// </summary>
            public int Compare(SurpriseFamily x, SurpriseFamily y)
            {
                int comparisonResult = y.unlockedCount.CompareTo(x.unlockedCount);
                if (comparisonResult == 0)
                    comparisonResult = y.title.CompareTo(x.title);
                return comparisonResult;
            }
        }
    }
}
