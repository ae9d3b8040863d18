/*
 * Singleton holding the active language code and its string table from the localization hub. Every
 * switch raises OnChangeLanguage, and the class resolves text and TextMeshPro fonts per language.
 * OnEnable reapplies the stored code, initially "en", so listeners are notified each time the
 * component is enabled.
 */
using System.Collections.Generic;
using Sirenix.OdinInspector;
using PeldaNor;
using UnityEngine;
using System;
using TMPro;

[Prefab("Prefabs/MK Language Manager")]
public class MKLanguageManager : UnitySingleton<MKLanguageManager>
{
#region Delegate
    public delegate void LanguageChangedEvent(MKLanguageManager sender);

    /// <summary>
    /// The empty default handler lets the event be raised without a null check.
    /// </summary>
    public event LanguageChangedEvent OnChangeLanguage = delegate { };
#endregion

    [SerializeField] 
    MKLocalizationHub _Hub;
    [SerializeField]
    MKTextMeshFontsDict _FontHub;
    [SerializeField]
    TMP_FontAsset _DefaultFont;

    private string _CurrentLanguageCode = "en";
    LocalizationData _CurrentData;

    void OnEnable()
    {
        ChangeLanguage(_CurrentLanguageCode);
    }

    public List<string> GetSupportedLanguages()
    {
        return _Hub.GetLanguageCodes();
    }

    public void ChangeLanguage(string languageCode)
    {
        _CurrentLanguageCode = languageCode;
        // The hub falls back to the "en" table for unknown codes, so _CurrentLanguageCode can name
        // a language whose table is not the one in use.
        _CurrentData = _Hub.GetLocalization(_CurrentLanguageCode);
        OnChangeLanguage(this);
    }

    public string GetTextValue(string key)
    {
        string result = String.Empty;
        // A key absent from the current table returns an empty string rather than the key.
        if(_CurrentData.TryGetValue(key, out result))
        {
            return result;
        }

        return String.Empty;
    }

    public TMP_FontAsset GetCurrentTMPFont()
    {
        if (_FontHub.ContainsKey(_CurrentLanguageCode))
        {
            return _FontHub[_CurrentLanguageCode];
        }
        // Unlike GetTMPFontForLanguage, this falls back to _DefaultFont instead of returning null.
        return _DefaultFont;
    }

    public TMP_FontAsset GetTMPFontForLanguage(string languageCode)
    {
        if(_FontHub.ContainsKey(languageCode))
        {
            return _FontHub[languageCode];
        }

        return null;
    }

    public string GetTextValue(string key, string languageCode)
    {
        LocalizationData data = _Hub.GetLocalization(languageCode);
        // The hub substitutes "en" for unknown codes, so this is null only when the stored entry
        // itself is null.
        if(data == null)
        {
            return String.Empty;
        }

        string result = String.Empty;
        if(data.TryGetValue(key, out result))
        {
            return result;
        }

        return String.Empty;
    }
}
