/*
 * Disables and hides the close button while the on-screen keyboard is visible and restores it when
 * the keyboard closes, writing only when visibility changes.
 */
using UnityEngine;
using UnityEngine.UI;

namespace PeldaNor
{
    public class CloseButtonAutoHide : MonoBehaviour
    {
        public Button Button;
        public Image ButtonImage;

        private bool m_LastState = false;

        void Update()
        {
            if (TouchScreenKeyboard.visible != m_LastState)
            {
                m_LastState = TouchScreenKeyboard.visible;
                Button.interactable = !m_LastState;
                ButtonImage.enabled = !m_LastState;
            }
        }
    }
}
