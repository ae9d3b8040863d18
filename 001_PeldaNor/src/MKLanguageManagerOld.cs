/*
 * Singleton that keeps localized strings per language code in Container.Dict and tells subscribers
 * when the active language changes.
 */
using UnityEngine;

[PrefabAttribute("Prefabs/MK Language Manager")]
public class MKLanguageManager : Singleton<MKLanguageManager>
{
    public LocalizationContainer Container;
    /// <summary>
    /// The empty default handler lets OnChangeLanguage be invoked without a null check.
    /// </summary>
    public event LanguageChangedEvent OnChangeLanguage = delegate { };
    public delegate void LanguageChangedEvent(MKLanguageManager sender);
    private string currentLanguageCode = "en";

    public System.Collections.Generic.List<string> GetSupportedLanguages()
    {
        return Container.Dict.Keys.ToList();
    }
    public void ChangeLanguage(string languageCode)
    {
        currentLanguageCode = languageCode;
        // Handlers run after the new code is stored, so GetTextValue already returns text in the
        // new language.
        OnChangeLanguage(this);
    }
    public string GetTextValue(string key)
    {
        return Container.Dict[currentLanguageCode][key];
    }
}
