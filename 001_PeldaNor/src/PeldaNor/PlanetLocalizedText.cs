/*
 * Keeps a TextMeshPro label showing the current-language text for localizedKey. Start subscribes
 * to the language manager's change event and applies the current text at once, and OnDestroy
 * unsubscribes.
 */
using UnityEngine;

namespace PeldaNor
{
    using TMPro;
    
    /// <summary>
    /// Manages retrieving localized text for the Planet 3d icon 
    /// </summary>
    [RequireComponent(typeof(TMPro.TextMeshProUGUI))]
    public class PlanetLocalizedText : MonoBehaviour
    {
        public string localizedKey = "INSERT_KEY_HERE";
        private TextMeshProUGUI _TextObject;
        
        private void Start()
        {
            _TextObject = GetComponent<TextMeshProUGUI>();

            var languageManager = UnitySingleton<MKLanguageManager>.Instance;
            languageManager.OnChangeLanguage += OnChangeLanguage;
            
            // Update text to current language.
            OnChangeLanguage(languageManager);
        }
    
        private void OnDestroy() {
            // Checks HasInstance first, so teardown never asks for Instance after the manager is
            // gone.
            if (UnitySingleton<MKLanguageManager>.HasInstance) {
                UnitySingleton<MKLanguageManager>.Instance.OnChangeLanguage -= OnChangeLanguage;  
            }
        }

        private void OnChangeLanguage(MKLanguageManager mgr)
        {
            // The key is looked up again on every language change, so the label follows the active
            // language.
            _TextObject.SetText(mgr.GetTextValue(localizedKey));
        }
    }
}
