/*
 * Keeps a required UI Text showing the localized value for localizedKey. It re-sets the text
 * whenever MKLanguageManager raises OnChangeLanguage.
 */
using UnityEngine;
using UnityEngine.UI;

namespace SmartLocalization.Editor
{
    [RequireComponent(typeof(Text))]
    public class LocalizedText : MonoBehaviour 
    {
        Text textObject;

        public string localizedKey = "INSERT_KEY_HERE";

        void Start() 
        {
            textObject = GetComponent<Text>();
            Singleton<MKLanguageManager>.Instance.OnChangeLanguage += OnChangeLanguage;
            // Called once right away so the text shows the current language before any change
            // event arrives.
            OnChangeLanguage(Singleton<MKLanguageManager>.Instance);
        }

        void OnDestroy()
        {
            // Unsubscribes only while a manager instance exists, so Instance is not reached when
            // there is none.
            if (Singleton<MKLanguageManager>.HasInstance)
            {
                Singleton<MKLanguageManager>.Instance.OnChangeLanguage -= OnChangeLanguage;
            }
        }

        void OnChangeLanguage(MKLanguageManager MKLanguageManager)
        {
            TextHelper.SetText(textObject, Singleton<MKLanguageManager>.Instance.GetTextValue(localizedKey), false);
        }
    }
}
