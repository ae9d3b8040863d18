/*
 * Keeps per-language string tables in a ScriptableObject asset. A language code selects one table
 * of key-to-text pairs, and any code without a table gets the "en" table instead.
 */
using System;
using UnityEngine;
using Sirenix.OdinInspector;

namespace Cynero.MK.Ralvovik
{
    [CreateAssetMenu(fileName = "LocalizationHub", menuName = "Ralvovik/LocalizationHub", order = 1)]
    public class LocalizationHub : ScriptableObject
    {
        public LocalizationDictionary LocalizationData = new LocalizationDictionary();

        public LocalizationData GetLocalization(string lCode)
        {
            if (LocalizationData.ContainsKey(lCode))
            {
                return LocalizationData[lCode];
            } else
            {
                // An absent code, such as "fr" when only "en" and "he" are stored, returns the
                // English table.
                return LocalizationData["en"];
            }
        }
    }
    /// <summary>
    /// The outer dictionary maps a language code to its table, and the inner one maps a text key to
    /// its string.
    /// </summary>
    [Serializable]
    public class LocalizationDictionary : SDictionary<string, LocalizationData> { }

    [Serializable]
    public class LocalizationData : SDictionary<string, string> { }
}
