using System.IO;
using UnityEngine;

namespace PeldaNor
{
    /// <summary>
    /// The device's memory, photo album and text direction, as the app and its contents ask for them.
    /// </summary>
    public static partial class DeviceUtils
    {
        /// <summary>
        /// True when the interface language is written right to left (Arabic, Hebrew, Persian, Urdu).
        /// </summary>
        public static bool IsRTL
        {
            get
            {
                string language = GetLanguageCode();
                return language == "ar" || language == "he" || language == "fa" || language == "ur";
            }
        }

        public static bool HasMoreThan512MB()
        {
            return SystemInfo.systemMemorySize > 512;
        }

        /// <summary>
        /// The folder of the device's photo album where the app keeps its pictures.
        /// </summary>
        public static string GetAlbumStoragePath(string albumName)
        {
            string path = Path.Combine(Application.persistentDataPath, "Pictures", albumName);
            Directory.CreateDirectory(path);
            return path;
        }

        /// <summary>
        /// Adds the image file to the device's photo album.
        /// </summary>
        public static void SaveImageToGallery(string imagePath)
        {
            string album = GetAlbumStoragePath(Application.productName);
            File.Copy(imagePath, Path.Combine(album, Path.GetFileName(imagePath)), true);
        }
    }
}
