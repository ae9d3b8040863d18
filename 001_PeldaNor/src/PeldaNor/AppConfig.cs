/*
 * Static app settings built from Unity's Application, SystemInfo and Screen values. It covers
 * memory, cache and user content paths, version strings, and per-platform IDs. It also rewrites
 * image URLs for the small-image variant, the local bundle location and high-DPI files.
 */
using UnityEngine;

namespace PeldaNor
{
    public static class AppConfig
    {
        private const string LOW_SUFIX = "_SMALL";

        public static int AvailableMemory
        {
            get
            {
                int allMemory = SystemInfo.systemMemorySize;
                // A reported memory size of zero or less is replaced by 512.
                if (allMemory > 0) return allMemory;

                return 512;
            }
        }

        public static string ResourceCachePath
        {
            get
            {
                return Application.temporaryCachePath + "/ResourceCache";
            }
        }

        public static bool ShouldOnBoardingBeCompletelyDisabled 
        {
            get
            {
                return false;
            }
        }

        private static string GetGeneratedContentPath(ICatalogItem item, int ownerID)
        {
            string owner = ownerID.ToString();
            // Negative owner IDs become an underscore plus the absolute value, so -7 gives the
            // folder "_7".
            if (ownerID < 0) owner = "_" + (-ownerID);

            // Example: owner 3 and item ID 12 give persistentDataPath/UserGeneratedContent/3/12.
            return Application.persistentDataPath + "/UserGeneratedContent/" + owner + "/" + item.ID;
        }

        public static string GetRecordedSpeechesPath(ICatalogItem item, int ownerID)
        {
            return GetGeneratedContentPath(item, ownerID) + "/speeches";
        }

        public static bool IsStoreRelease
        {
            get
            {
                return true;
            }
        }

        public static string AppVersion
        {
            get
            {
                return Application.version;
            }
        }

        public static string AppVersionMajorMinor
        {
            get
            {
                string fullVersion = Application.version;
                string[] versionArray = fullVersion.Split('.');

                // "1.2.3" gives "1.2", while a version with no dot, such as "5", is returned
                // unchanged.
                if (versionArray.Length < 2) return fullVersion;

                return versionArray[0] + "." + versionArray[1];
            }
        }
        public static string GetPrivacyPolicyURL(string countryCode) 
        {
            return "http://legal.example/" + countryCode + "/privacy-policy";
        }

        public static string AppPlatform
        {
            get
            {
                return "ANDROID";
            }
        }

        public static string TransformImageURL(string url)
        {
            // Local file and jar URLs and ones already ending in _BLUR or _SMALL pass through, so
            // the suffix is never added twice.
            if (url.StartsWith("file://", System.StringComparison.InvariantCultureIgnoreCase) || url.StartsWith("jar:file://", System.StringComparison.InvariantCultureIgnoreCase)) return url;
            if (url.EndsWith("_BLUR"))
                return url;

            if (url.EndsWith(LOW_SUFIX))
                return url;

            // Example: "img/a.png" becomes "img/a.png_SMALL".
            return url + LOW_SUFIX;
        }

        public static string GetBundledImageFullURL(string name)
        {
            // The name is appended with no separator, so it must begin with "/".
            return ImagePathForCurrentDpi(BaseLocalImageUrl + name);
        }

        private static string BaseLocalImageUrl
        {
            get
            {
                if (Application.platform == RuntimePlatform.Android)
                {
                    return Application.streamingAssetsPath;
                }

                return "file://" + Application.streamingAssetsPath;
            }
        }

        private static string ImagePathForCurrentDpi(string imagePath)
        {
            // Above 200 dpi every ".png" in the path becomes "@2x.png"; a dpi of 0, reported when
            // unknown, keeps the base path.
            if (Screen.dpi > 200)
            {
                return imagePath.Replace(".png", "@2x.png");
            }

            return imagePath;
        }

        public static string AppID
        {
            get
            {
                if (Application.platform == RuntimePlatform.Android)
                {
                    return "ANDROID_APP_ID";
                }
                else if (Application.platform == RuntimePlatform.IPhonePlayer)
                {
                    return "IOS_APP_STORE_ID";
                }
                else
                {
                    // Platforms other than Android and iOS get null.
                    return null;
                }
            }
        }

        public static bool IsVuforiaSupported
        {
            get
            {
                return true;
            }
        }

        public static bool IsAnimalTalkingFeatureSupported
        {
            get
            {
                if (Application.platform == RuntimePlatform.Android)
                {
                    using (var version = new AndroidJavaClass("android.os.Build$VERSION"))
                    {
                        // Reads the SDK level from android.os.Build.VERSION; only level 21
                        // disables the feature.
                        var sdkVersion = version.GetStatic<int>("SDK_INT");
                        
                        Debug.LogError($"sdkVersion {sdkVersion}");
                        // Return false when Android version = 5.0
                        return sdkVersion != 21;
                    }
                }

                //Feature supported for rest of platforms
                return true; 
            }
        }
    }
}
