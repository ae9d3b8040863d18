using UnityEngine;

namespace PeldaNor
{
    public static partial class DeviceUtils
    {
        /// <summary>
        /// Opens a saved file (the printable marker) with the device's viewer; off the device it
        /// is only logged.
        /// </summary>
        public static void NativeOpenImage(string path)
        {
            Debug.Log("DeviceUtils: open " + path);
        }

        /// <summary>
        /// Hands a mail with the attached file to the device's mail app; off the device it is only
        /// logged.
        /// </summary>
        public static void NativeSendMail(string title, string message, string to, string attachmentPath)
        {
            Debug.Log("DeviceUtils: mail \"" + title + "\" with " + attachmentPath);
        }
    }
}
