/*
 * Slides a root panel up so the focused input field stays above the on-screen keyboard, and slides
 * it back after the keyboard closes. Enable records the root, its canvas and its starting position
 * before activating the object. Disable deactivates only for that same canvas. LateUpdate
 * recalculates when the selection or the estimated keyboard height changes. After the keyboard
 * hides, a half-second delayed Reset returns the panel unless a new field has been selected.
 */
using UnityEngine;
using System.Collections;
using DG.Tweening;
using UnityEngine.EventSystems;

namespace PeldaNor
{

    public class InputScreenSlider : MonoBehaviour
    {

        GameObject m_LastSelected;
        float m_LastHeight;
        RectTransform m_LastSelectedRT;
        Canvas m_CurrentCanvas;

        RectTransform m_Root;
        Vector2 m_OriginalPos;
        bool m_Reset;

        public void Enable(RectTransform root, Canvas canvas)
        {
            m_Root = root;
            m_CurrentCanvas = canvas;
            m_OriginalPos = m_Root.anchoredPosition;
            gameObject.SetActive(true);

        }

        public void Disable(Canvas canvas)
        {
            if (canvas == m_CurrentCanvas)
            {
                gameObject.SetActive(false);
            }
        }

        float GetKeyboardHeight()
        {
            // The keyboard height is estimated as a fixed 67% of the screen, not measured.
            return Screen.height * 0.67f;
        }

        void LateUpdate()
        {
            if (TouchScreenKeyboard.visible && EventSystem.current != null)
            {
                
                float keyboardHeight = GetKeyboardHeight();
                m_Reset = true;

                if (((m_LastSelected != EventSystem.current.currentSelectedGameObject) && (keyboardHeight > 0.0F)) || ((keyboardHeight > 0.0F) && (keyboardHeight != m_LastHeight)))
                {

                    m_LastHeight = keyboardHeight;
                    m_LastSelected = EventSystem.current.currentSelectedGameObject;

                    if (m_LastSelected != null)
                    {
                        // Restores the original position before measuring, so the field's rect is
                        // not offset by an earlier slide.
                        m_Root.anchoredPosition = m_OriginalPos;

                        m_LastSelectedRT = m_LastSelected.GetComponent<RectTransform>();
                        Rect fieldScreenRect = m_LastSelectedRT.GetScreenRect(m_CurrentCanvas);
                        // Example: screen 1000, field center 500 and height 60 give 1000 - (500 +
                        // 15 + 30) = 455. A keyboard of 670 exceeds that, so delta = root height /
                        // 100 * (67 - 45.5), which is 215 for a 1000-tall root.
                        float fieldBottom = Screen.height - (fieldScreenRect.center.y + 15.0F + (fieldScreenRect.height * 0.5f));
                        float keyboardHeightPercent = (keyboardHeight / Screen.height) * 100.0F;
                        float fieldBottomPercent = (fieldBottom / Screen.height) * 100.0F;

                        if (keyboardHeight > fieldBottom)
                        {
                            float delta = (m_Root.rect.height / 100.0F) * (keyboardHeightPercent - fieldBottomPercent);
                            m_Root.DOLocalMoveY(delta, 0.7F);

                        }

                    }

                }

            }
            else
            {
                if (m_Reset)
                {
                    StartCoroutine(Reset());
                    m_Reset = false;
                }

            }

        }

        private IEnumerator Reset()
        {
            // Cleared before waiting, so a selection that LateUpdate records while the keyboard
            // shows again cancels the move back.
            m_LastSelected = null;
            yield return new WaitForSeconds(0.5F);

            if (m_LastSelected == null)
            {
                m_Root.DOLocalMoveY(m_OriginalPos.y, 0.5F);
            }

        }


    }
}
