/*
 * Keeps one dot per page by cloning the prefab or destroying dots from the end, then swaps sprites
 * so that only the current page's dot shows as active.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace PeldaNor
{
    /// <summary>
    /// The page dots under a swipeable list: one dot per page, the current page's dot active.
    /// </summary>
    public class PipBarHandler : MonoBehaviour
    {
        public Image PipPrefab;
        public Sprite ActivePip;
        public Sprite InactivePip;

        private readonly List<Image> m_Pips = new List<Image>();

        public void SetPips(uint count, uint activePip = 0)
        {
            while (m_Pips.Count < count)
            {
                var pip = Instantiate(PipPrefab, transform);
                pip.gameObject.SetActive(true);
                m_Pips.Add(pip);
            }
            // Surplus dots go from the end, so the rest keep their order, and a count of 0 clears
            // them all.
            while (m_Pips.Count > count)
            {
                Destroy(m_Pips[m_Pips.Count - 1].gameObject);
                m_Pips.RemoveAt(m_Pips.Count - 1);
            }
            SetActivePip(activePip);
        }

        public void SetActivePip(uint index)
        {
            for (int i = 0; i < m_Pips.Count; i++)
            {
                // An index past the last dot leaves every dot inactive; for example, index 5 with
                // 3 dots matches none of 0 to 2.
                m_Pips[i].sprite = i == index ? ActivePip : InactivePip;
            }
        }
    }
}
