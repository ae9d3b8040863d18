/*
 * Shows one life indicator as an Image that swaps between an "on" and an "off" sprite. SetData
 * must be called first: it caches the Image, and until then Toggle does nothing.
 */
using StoryPlayer;
using UnityEngine;
using UnityEngine.UI;

namespace StoryPlayer
{
    public class ArkanoidLifeImage : MonoBehaviour
    {
        Image m_Image;
        Sprite m_ImgOn, m_ImgOff;

        bool m_ToggleState;

        public void SetData(Sprite imgOn, Sprite imgOff, bool defaultToggle)
        {
            m_Image = GetComponent<Image>();
            m_ToggleState = defaultToggle;
            m_ImgOn = imgOn;
            m_ImgOff = imgOff;
            Toggle(m_ToggleState);
        }

        public void Toggle(bool newState)
        {
            if (m_Image == null)
                return;

            m_ToggleState = newState;
            m_Image.sprite = m_ToggleState ? m_ImgOn : m_ImgOff;
        }
    }
}
