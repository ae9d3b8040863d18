/*
 * ScriptableObject asset mapping lowercase language codes to string tables. The file also defines
 * the serializable dictionary types for those tables and for per-language TextMeshPro fonts.
 */
using Sirenix.OdinInspector;
using System;
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using TMPro;

[CreateAssetMenu(fileName = "LocalizationHub", menuName = "PeldaNor/Localization/LocalizationHub", order = 1)]
public class MKLocalizationHub : ScriptableObject
{
    public LocalizationDictionary LocalizationData = new LocalizationDictionary();

    public LocalizationData GetLocalization(string lCode)
    {
        // Codes are lowercased before lookup, so "EN" finds the "en" entry, and keys must be
        // stored in lowercase.
        lCode = lCode.ToLower();
        if (this.LocalizationData.ContainsKey(lCode))
        {
            return this.LocalizationData[lCode];
        }

        // Any code without an entry falls back to the "en" table.
        return this.LocalizationData["en"];
    }

    public List<string> GetLanguageCodes()
    {
        // ToList returns a new list, so callers can change it without touching the dictionary.
        return this.LocalizationData.Keys.ToList();
    }
}

[Serializable]
public class LocalizationDictionary : SDictionary<string, LocalizationData>
{
}

[Serializable]
public class LocalizationData : SDictionary<string, string>
{
}

[Serializable]
public class MKTextMeshFontsDict : SDictionary<string, TMP_FontAsset>
{

}
