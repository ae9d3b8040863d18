/*
 * Looks up a per-language video stream link for each of two models, and decides whether a model
 * name qualifies for the feature. Both lookups lower-case the language code and fall back to the
 * "en" entry when the code is not a key. ShouldShowTravelMarket matches the model name
 * case-insensitively against the two fixed names, combined with IsEnabled.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace PeldaNor
{
    /// <summary>
    /// A helper class for managing the Travel Market project.
    /// (currently only for parrot and elephant) 
    /// </summary>
    public static class TravelMarket
    {
        /// <summary>
        /// Returns true unconditionally, so ShouldShowTravelMarket depends only on the model name.
        /// </summary>
        public static bool IsEnabled
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Both tables use the same fourteen lower-case two-letter codes, and each value is an HLS
        /// playlist (.m3u8) link.
        /// </summary>
        private static readonly Dictionary<string, string> s_ParrotLinks = new Dictionary<string, string>()
        {
            {"ar", "http://video.partner-one.example/files/F6/6E/1COcQYin9KYtlwrF1MzYCsCaPJPR/4f2ef8bc365d6c8a637a02331e2c9168.m3u8" },
            {"de", "http://video.partner-one.example/files/2C/31/VwgGN3M8BRPzTdEB7Vp5WqHla6M9/23cd71214a0ce66a154bb1fb58fda3d6.m3u8" },
            {"en", "http://video.partner-one.example/files/17/04/8sIxaQh3uH4uMhUCcoTKNXwYfYWt/200deb965c2b776eb8dd01edc04b0565.m3u8" },
            {"es", "http://video.partner-one.example/files/DF/9D/vwhlHk1LX7mn300hmgsE45src4sV/d46295a1967ca9d6708f767896e8f963.m3u8" },
            {"fr", "http://video.partner-one.example/files/40/0C/EExDVgxjyvMvsaRa4NgEWdiUpD71/0bef87650fc3d07d78627a25bebf8d72.m3u8" },
            {"he", "http://video.partner-one.example/files/21/5D/vUr3xmj6FRAsn4CfdF3tjZHCT8f1/4afa625bd83127fc5e9e97405e89aead.m3u8" },
            {"id", "http://video.partner-one.example/files/6A/66/MDpdGXAZ3gRCIeGkuTZwmiv5Upba/9980e2fb93fcf837cef21835319cf0b0.m3u8" },
            {"it", "http://video.partner-one.example/files/20/21/Ij7vB19Op2zdZ6bf49I0IhmLx7YE/5d26f039e487b06eb28a9babf426452c.m3u8" },
            {"ko", "http://video.partner-one.example/files/8A/C0/LJ1CqIPSJjFomL1MT9HBpMeQyjE4/4ac6be6d00b15033ccd9c64c4346ba39.m3u8" },
            {"pl", "http://video.partner-one.example/files/74/D2/QIE2uJd8dRu14NpSZkkT1yLMHsLR/9d2a07e45b706ade4c4580e3fe30b6c2.m3u8" },
            {"pt", "http://video.partner-one.example/files/01/AB/GsDJN9lkepp1On3KdILxMb4wfNlQ/e5172754c0651d259c1d87a3014c3cb1.m3u8" },
            {"ru", "http://video.partner-one.example/files/4D/3B/eifeVFWKxG5d6qY6cSeUuEGIuf29/6718f1a4c5fcc57391ac8698f783f4fe.m3u8" },
            {"tr", "http://video.partner-one.example/files/16/0D/EwSTLNzIy7oCku4izgbOaFsQnW6p/958a32d44535453d43e110778d65e08a.m3u8" },
            {"zh", "http://video.partner-one.example/files/48/A8/hUQDiTMrb0IDNLIgdUjGQbXbzLPj/4d3053efdcd17cbcf7a96d32eb22801d.m3u8" },
        };

        private static readonly Dictionary<string, string> s_ElephantLinks = new Dictionary<string, string>()
        {
            {"ar", "http://video.partner-two.example/files/D3/1B/yUcENDt5JrnFavgUFij4tdAU4qLq/4dd8d209dbec65ce6600c79a63a658d8.m3u8"},
            {"de", "http://video.partner-two.example/files/F4/A7/GTxZ9MqPkaTzqCzlJaydb8RLwd9W/eba5e98e56ea13df49893ad2a8fc767d.m3u8"},
            {"en", "http://video.partner-two.example/files/F1/9E/HuQEzdmVwsprz9Q8KiFfHRbQ07PA/0769e2f65e8d3d1dd6c223f492d5ca09.m3u8"},
            {"es", "http://video.partner-two.example/files/FF/2C/FTOrxgA2LuPdtFncrBMKhQerqZzf/8faf79edf00f1b07a82eb6cdd4c54b12.m3u8"},
            {"fr", "http://video.partner-two.example/files/37/50/64a9h9Fup07NtbLWFyLX7psEsj1I/c467de51f2d8741c833cce588d5473c5.m3u8"},
            {"he", "http://video.partner-two.example/files/FE/E2/q1SZ3khoaC1P8iJ6WUZcVlzTAVTG/573ed38384e63894bad042310d90188e.m3u8"},
            {"id", "http://video.partner-two.example/files/08/D0/n9aAgPfMC23ie9miJQQGaGzrBAHR/1d33081dfa95e7492fecabcdb0a6a2b4.m3u8"},
            {"it", "http://video.partner-two.example/files/B9/EA/za5qDrta7W2Jp4eKG3SYxFadZHMN/751f2831ab534b9b99dbd2c46a202351.m3u8"},
            {"ko", "http://video.partner-two.example/files/5F/68/2M8wVl5jWyw6TjPzXrGLxMGzx4Ex/1020717c3b523b5c645f1afd87ed0347.m3u8"},
            {"pl", "http://video.partner-two.example/files/3E/4B/boZIBi5CfLTwFjTyr07mjIXAudq8/e1559c5af62ba93fb73b5e9a14032852.m3u8"},
            {"pt", "http://video.partner-two.example/files/5C/C3/t9QG6WBkqIMf2qTBAugHtvt1U6PO/76bdf2f06ae473cd27c4151afd4b68f4.m3u8"},
            {"ru", "http://video.partner-two.example/files/0C/FA/QLkR9ApaOq0WzBTH6YAp9VVQaCU6/04a9f2b72da0909bce62ee017809a884.m3u8"},
            {"tr", "http://video.partner-two.example/files/89/0C/bwuee7fAoHzNmOpx0dIzgA8Xx1IB/51d3c28d9ecbf862d88000593d8bdf21.m3u8"},
            {"zh", "http://video.partner-two.example/files/76/E0/ZfVlMIEDomkFeBt9F5yIkMWBm7vl/ad90290dc6a8dd5ef0c669b3656a839a.m3u8"}
        };

        private static readonly string s_ParrotName = "Parrot";
        private static readonly string s_ElephantName = "Elephant";

        public static string GetParrotVideoLink(string languageCode)
        {
            // ToLower uses the current culture, and a null code throws here. "EN" finds the "en"
            // entry, while "en-US", "fr-FR" or "ja" are not keys and get the English link.
            languageCode = languageCode.ToLower();
            string link;
            if (!s_ParrotLinks.TryGetValue(languageCode, out link))
                link = s_ParrotLinks["en"];
            return link;
        }

        public static string GetElephantVideoLink(string languageCode)
        {
            // Follows the same lower-casing and English fallback as the parrot lookup.
            languageCode = languageCode.ToLower();
            string link;
            if (!s_ElephantLinks.TryGetValue(languageCode, out link))
                link = s_ElephantLinks["en"];
            return link;
        }

        public static bool ShouldShowTravelMarket(string modelInfoName)
        {
            // InvariantCultureIgnoreCase lets "parrot" or "ELEPHANT" match, and a null name yields
            // false.
            return IsEnabled
                && (s_ParrotName.Equals(modelInfoName, StringComparison.InvariantCultureIgnoreCase) 
                    || s_ElephantName.Equals(modelInfoName, StringComparison.InvariantCultureIgnoreCase));
        }
    }
}
