/*
 * On right-to-left devices, Awake disables best-fit sizing on each listed Text and gives them all
 * one fixed font size, 30 by default.
 */
using UnityEngine;
using UnityEngine.UI;

namespace PeldaNor {
    public class RTLTextNoBestFitForcer : MonoBehaviour {
        [SerializeField]
        private int m_FontSize = 30;
        [SerializeField]
        private Text[] m_Texts;

        void Awake() {
            if (DeviceUtils.IsRTL) {
                foreach (var text in m_Texts) {
                    text.resizeTextForBestFit = false;
                    text.fontSize = m_FontSize;
                }
            }
        }
    }
}
