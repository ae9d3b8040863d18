/*
 * Gates actions on device permissions by platform. On Android it checks and requests the matching
 * manifest permission through UniAndroidPermission. On iOS, camera requests are queued as
 * accept/reject callbacks that IOSCameraPermissionHandler runs and clears once it receives a
 * result code, and every other permission counts as granted at once. On all other platforms the
 * accept callback runs immediately. RunIfPermitted builds on this by showing a localized message
 * when the permission is refused.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace PeldaNor
{
    public class PeldaNorPermissions : MonoBehaviour
    {
        private static PeldaNorPermissions _instance = null;

        /// <summary>
        /// Lazily creates a GameObject hosting this component, and DontDestroyOnLoad keeps it alive
        /// across scene loads.
        /// </summary>
        static PeldaNorPermissions Instance
        {
            get
            {
                if (_instance == null)
                {                
                    GameObject go = new GameObject("PeldaNorPermissions");
                    _instance = go.AddComponent<PeldaNorPermissions>();
                    DontDestroyOnLoad(_instance.gameObject);
                }

                return _instance;
            }
        }

        /// <summary>
        /// Static, so several camera requests made before a result arrives pile up and all receive
        /// the same outcome.
        /// </summary>
        static readonly List<Action> iOSCameraPermissionAcceptedCallbacks = new List<Action>();
        static readonly List<Action> iOSCameraPermissionRejectedCallbacks = new List<Action>();

        #region iOS
        private void IOSCameraPermissionHandler(string code)
        {
            // A code of "0" counts as rejection and any other integer as acceptance. A non-numeric
            // code makes int.Parse throw before the lists are cleared.
            if (int.Parse(code) == 0)
            {
                iOSCameraPermissionRejectedCallbacks.ForEach(action => action());
            }
            else
            {
                iOSCameraPermissionAcceptedCallbacks.ForEach(action => action());
            }

            // Clearing after the run means each queued callback fires exactly once.
            iOSCameraPermissionRejectedCallbacks.Clear();
            iOSCameraPermissionAcceptedCallbacks.Clear();
        }
        #endregion

        #region Android
        private static string GetAndroidPermission(DevicePermission permission)
        {
            // Maps to Android manifest permission names; any unlisted value falls back to the
            // camera permission.
            switch (permission)
            {
                case DevicePermission.Camera:
                    return "android.permission.CAMERA";
                case DevicePermission.Micro:
                    return "android.permission.RECORD_AUDIO";
                case DevicePermission.ExternalStorage:
                    return "android.permission.WRITE_EXTERNAL_STORAGE";
                default:
                    return "android.permission.CAMERA";
            }
        }

        #endregion

        public static bool HasPermission(DevicePermission permission)
        {
            // iOS, and every platform other than Android, reports true without checking.
            if(Application.platform == RuntimePlatform.IPhonePlayer)
            {
                return true;
            }
            else if(Application.platform == RuntimePlatform.Android)
            {
                return UniAndroidPermission.IsPermitted(GetAndroidPermission(permission));
            }

            return true;
        }

        public static void RunIfPermitted(Action callback, DevicePermission permission, string messageBodyStringKey = null)
        {
            // On rejection the dialog appears only when a message key is given.
            AskForPermission(permission, callback, () => ShowPermissionRequiredDialog(messageBodyStringKey));
        }

        /// <summary>
        /// The form the external contents ask with: the QR scanner needs the camera.
        /// </summary>
        public static void AskForPermission(MKExternal.RequestPermissionType permission, Action OnPermissionAccepted, Action OnPermissionRejected)
        {
            // Microphone maps to Micro; every other request type is treated as Camera.
            AskForPermission(permission == MKExternal.RequestPermissionType.Microphone ? DevicePermission.Micro : DevicePermission.Camera, OnPermissionAccepted, OnPermissionRejected);
        }

        public static void AskForPermission(DevicePermission permission, Action OnPermissionAccepted, Action OnPermissionRejected)
        {
            if(Application.platform == RuntimePlatform.IPhonePlayer)
            {
                // Camera callbacks are only queued here; they run when IOSCameraPermissionHandler
                // receives the result.
                if(permission == DevicePermission.Camera)
                {
                    iOSCameraPermissionAcceptedCallbacks.Add(OnPermissionAccepted);
                    iOSCameraPermissionRejectedCallbacks.Add(OnPermissionRejected);
                }
                else
                {
                    OnPermissionAccepted.Invoke();
                }
            }
            else if(Application.platform == RuntimePlatform.Android)
            {
                string androidPermission = GetAndroidPermission(permission);

                // An already granted permission runs the accept callback synchronously, with no
                // prompt.
                if(UniAndroidPermission.IsPermitted(androidPermission))
                {
                    OnPermissionAccepted();
                }
                else
                {
                    UniAndroidPermission.RequestPermission(androidPermission, OnPermissionAccepted, OnPermissionRejected);
                }
            }
            else
            {
                OnPermissionAccepted.Invoke();
            }
        }

        private static void ShowPermissionRequiredDialog(string messageBodyStringKey)
        {
            // A null key makes the rejection silent.
            if (messageBodyStringKey == null)
            {
                return;
            }
            // Shows the message body localized from the key, with an empty title.
            UnitySingleton<MessageBox>.Instance.ShowMessageAsync("", UnitySingleton<MKLanguageManager>.Instance.GetTextValue(messageBodyStringKey), false, null, null);
        }
    }
}
