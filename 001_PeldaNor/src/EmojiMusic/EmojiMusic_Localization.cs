/*
 * Holds per-language string tables in a ScriptableObject asset and looks up text by language code
 * and key. The single-argument lookup lowercases the code and returns the "en" table when no table
 * matches. The two-argument lookup builds on it and returns an empty string for a missing key.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MKExternal;
using UnityEngine;

namespace EmojiMusic
{
    [CreateAssetMenu(menuName = "EmojiMusic/Localization Hub", fileName = "EmojiMusicLocalizationHub")]
    public class EmojiMusic_Localization : ScriptableObject
    {
        public EmojiMusic_LocalizationDict LocalizationData = new EmojiMusic_LocalizationDict();

        public string GetLocalization(string languageCode, string key)
        {
            EmojiMusic_LocalizationData data = GetLocalization(languageCode);

            string returnString = string.Empty;

            if (data.TryGetValue(key, out returnString))
            {
                return returnString;
            }

            return "";
        }

        public EmojiMusic_LocalizationData GetLocalization(string lCode)
        {
            // Table keys must be stored in lowercase to match, e.g. "DE" finds "de"; keys inside a
            // table are matched exactly as given.
            lCode = lCode.ToLower();

            if (LocalizationData.ContainsKey(lCode))
            {
                return LocalizationData[lCode];
            }

            return LocalizationData["en"];
        }

        public List<string> GetLanguageCodes()
        {
            return LocalizationData.Keys.ToList();
        }
    }

    [Serializable]
    public class EmojiMusic_LocalizationDict : EmojiMusic_Dictionary<string, EmojiMusic_LocalizationData>
    {
    }

    [Serializable]
    public class EmojiMusic_LocalizationData : EmojiMusic_Dictionary<string, string>
    {
    }
}
