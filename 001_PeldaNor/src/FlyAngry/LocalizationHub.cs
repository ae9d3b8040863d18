/*
 * Asset that maps language codes to string tables, with the English table as the fallback.
 */
using UnityEngine;

namespace FlyAngry
{
    [CreateAssetMenu(fileName = "LocalizationHub", menuName = "FlyAngry/LocalizationHub", order = 1)]
    public class LocalizationHub : ScriptableObject
    {
        public LocalizationDictionary LocalizationData = new LocalizationDictionary();

        public LocalizationData GetLocalization(string lCode)
        {
            // Codes are upper-cased before lookup, so "fr" and "FR" find the same table; any code
            // with no entry gets the "EN" table.
            var code = lCode.ToUpper();
            if (LocalizationData.ContainsKey(code))
            {
                return LocalizationData[code];
            }
            return LocalizationData["EN"];
        }
    }

    [System.Serializable]
    public class LocalizationDictionary : SDictionary<string, LocalizationData>
    {

    }

    [System.Serializable]
    public class LocalizationData : SDictionary<string, string>
    {

    }
}
