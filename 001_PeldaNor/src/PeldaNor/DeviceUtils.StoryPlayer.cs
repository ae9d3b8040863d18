using UnityEngine;

namespace PeldaNor
{
    public static partial class DeviceUtils
    {
        /// <summary>
        /// The app's own data folder on the device (story progress, created stories).
        /// </summary>
        public static string PersistentInternalDataPath
        {
            get { return Application.persistentDataPath; }
        }
    }
}
