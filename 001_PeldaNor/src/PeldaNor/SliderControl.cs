/*
 * Binds a UI Slider to a Text label. Initialize sets range, value and whole-number mode, then
 * shows the value through a format string and rewrites the label on every change.
 */
using UnityEngine;
using UnityEngine.UI;

namespace PeldaNor
{
    public class SliderControl : MonoBehaviour
    {
        public Text TextSlider;
        public Slider Slider;

        private string m_Format;

        public void Initialize(float min, float max, float value, bool wholeNumbers, string format)
        {
            m_Format = format;
            Slider.minValue = min;
            Slider.maxValue = max;
            Slider.value = value;
            Slider.wholeNumbers = wholeNumbers;
            // Each Initialize call adds another listener, so the label update runs once per call
            // that has been made.
            Slider.onValueChanged.AddListener(OnValueChanged);
            // m_Format is a composite format string such as "{0:0.0}", which shows 2.5 for a value
            // of 2.5.
            TextSlider.text = string.Format(m_Format, Slider.value);
        }

        public float GetValue()
        {
            return Slider.value;
        }

        void OnValueChanged(float value)
        {
            TextSlider.text = string.Format(m_Format, value);
        }
    }
}
