using System.Globalization;
using UnityEngine;

namespace PeldaNor
{
    /// <summary>
    /// What the app asks of the device: its id, language and country.
    /// </summary>
    public static partial class DeviceUtils
    {
        public static string GetUDID()
        {
            return SystemInfo.deviceUniqueIdentifier;
        }

        /// <summary>
        /// Two-letter language of the device; English when the device names none.
        /// </summary>
        public static string GetLanguageCode()
        {
            string language = CultureInfo.CurrentUICulture.TwoLetterISOLanguageName;
            return string.IsNullOrEmpty(language) || language == "iv" ? "en" : language;
        }

        /// <summary>
        /// Two-letter country of the device, upper case; US when the device names none.
        /// </summary>
        public static string GetCountryCode()
        {
            string name = CultureInfo.CurrentCulture.Name;
            if (string.IsNullOrEmpty(name) || !name.Contains("-"))
                return "US";
            return new RegionInfo(name).TwoLetterISORegionName.ToUpperInvariant();
        }
    }
}
