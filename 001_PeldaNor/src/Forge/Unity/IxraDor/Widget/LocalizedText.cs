/*
 * Sets a UI Text from a localization key or a raw string, with lower, upper or unchanged casing.
 * Overloads lacking a key or case fall back to the serialized ones, and the language-change
 * refresh re-reads the stored key.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Forge.Unity.IxraDor.Widget
{
    [RequireComponent(typeof(Text))]
    public class LocalizedText : LocalizedComponent<Text>
    {
        [SerializeField]
        private TextCase m_TextCase;

        public string DisplayedText
        {
            get
            {
                return m_Component.text;
            }
        }

        /// <summary>
        /// A TextCase value other than Normal, Lower or Upper leaves the text unchanged.
        /// </summary>
        private void UpdateText(string updatedText, TextCase textCase)
        {
            switch (textCase)
            {
                case TextCase.Normal:
                    m_Component.text = updatedText;
                    break;
                case TextCase.Lower:
                    m_Component.text = updatedText.ToLower();
                    break;
                case TextCase.Upper:
                    m_Component.text = updatedText.ToUpper();
                    break;
            }
        }

        public override void UpdateLocalizedComponent()
        {
            UpdateLocalizedText(m_LocalizationKey, m_TextCase);
        }

        public void UpdateLocalizedText(TextCase textCase)
        {
            UpdateLocalizedText(m_LocalizationKey, textCase);
        }

        public void UpdateLocalizedText(string localizationKey)
        {
            UpdateLocalizedText(localizationKey, m_TextCase);
        }

        public void UpdateLocalizedText(string localizationKey, TextCase textCase)
        {
            string localizedText = Service.Instance.GetText(localizationKey);
            UpdateText(localizedText, textCase);
        }

        /// <summary>
        /// Skips the localization service but still applies the stored casing.
        /// </summary>
        public void UpdateUnlocalizedText(string unlocalizedText)
        {
            UpdateUnlocalizedText(unlocalizedText, m_TextCase);
        }

        public void UpdateUnlocalizedText(string unlocalizedText, TextCase textCase)
        {
            UpdateText(unlocalizedText, textCase);
        }
    }
}
