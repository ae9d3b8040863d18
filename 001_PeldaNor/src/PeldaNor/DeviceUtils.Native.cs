using UnityEngine;

namespace PeldaNor
{
    public static partial class DeviceUtils
    {
        /// <summary>
        /// The device's advertising id; off the device there is none, so null.
        /// </summary>
        public static string GetIdentifierForAdvertising()
        {
            return null;
        }

        /// <summary>
        /// The camera's access state, where 0 means the app may use it; off the device there is
        /// no camera to authorise, so it is refused (1).
        /// </summary>
        public static int NativeCheckCamPermission()
        {
            return WebCamTexture.devices.Length > 0 ? 0 : 1;
        }
    }
}
