/*
 * Converts a two-letter ISO 639-1 language code into Unity's SystemLanguage value, which the
 * application controller uses to start its localization service from the host app context's
 * language code. The lookup is one case-insensitive switch with Unknown as the fallback.
 */
using System;
using UnityEngine;

namespace Forge.Unity.IxraDor
{
    /// <summary>
    /// This class has utils functions for Localization system
    /// </summary>
    public static class LocalizationUtils
    {
        /// <summary>
        /// Returns the matching SystemLanguage for a bare two-letter code. The input must not be
        /// null, because ToLower is called on it directly and a null string throws before any case
        /// is tried.
        /// </summary>
        public static SystemLanguage FromIso639_1ToSystemLanguage(string iso)
        {
            // Lowercasing makes matching case-insensitive, so "DE" and "de" both become German.
            // Only the exact two-letter form matches, so a tag like "en-US" never reaches the
            // English case.
            switch (iso.ToLower())
            {
                case "af":
                    return SystemLanguage.Afrikaans;
                case "ar":
                    return SystemLanguage.Arabic;
                case "eu":
                    return SystemLanguage.Basque;
                case "be":
                    return SystemLanguage.Belarusian;
                case "bg":
                    return SystemLanguage.Bulgarian;
                case "ca":
                    return SystemLanguage.Catalan;
                // Every Chinese input arrives as zh, so the result is the general Chinese value
                // rather than a script-specific one.
                case "zh":
                    return SystemLanguage.Chinese;
                case "cs":
                    return SystemLanguage.Czech;
                case "da":
                    return SystemLanguage.Danish;
                case "nl":
                    return SystemLanguage.Dutch;
                case "en":
                    return SystemLanguage.English;
                case "et":
                    return SystemLanguage.Estonian;
                case "fo":
                    return SystemLanguage.Faroese;
                case "fi":
                    return SystemLanguage.Finnish;
                case "fr":
                    return SystemLanguage.French;
                case "de":
                    return SystemLanguage.German;
                case "el":
                    return SystemLanguage.Greek;
                case "he":
                    return SystemLanguage.Hebrew;
                case "hu":
                    return SystemLanguage.Hungarian;
                case "is":
                    return SystemLanguage.Icelandic;
                case "id":
                    return SystemLanguage.Indonesian;
                case "it":
                    return SystemLanguage.Italian;
                case "ja":
                    return SystemLanguage.Japanese;
                case "ko":
                    return SystemLanguage.Korean;
                case "lv":
                    return SystemLanguage.Latvian;
                case "lt":
                    return SystemLanguage.Lithuanian;
                // Norwegian uses the macrolanguage code no; the nb and nn codes are not listed and
                // fall to Unknown.
                case "no":
                    return SystemLanguage.Norwegian;
                case "pl":
                    return SystemLanguage.Polish;
                case "pt":
                    return SystemLanguage.Portuguese;
                case "ro":
                    return SystemLanguage.Romanian;
                case "ru":
                    return SystemLanguage.Russian;
                // The Serbian code maps to the combined SerboCroatian value.
                case "sr":
                    return SystemLanguage.SerboCroatian;
                case "sk":
                    return SystemLanguage.Slovak;
                case "sl":
                    return SystemLanguage.Slovenian;
                case "es":
                    return SystemLanguage.Spanish;
                case "sv":
                    return SystemLanguage.Swedish;
                case "th":
                    return SystemLanguage.Thai;
                case "tr":
                    return SystemLanguage.Turkish;
                case "uk":
                    return SystemLanguage.Ukrainian;
                case "vi":
                    return SystemLanguage.Vietnamese;
                // Unlisted codes, region-qualified tags and the empty string all land here, so
                // callers receive Unknown instead of an exception.
                default:
                    return SystemLanguage.Unknown;
            }
        }
    }
}
