using System.Collections.Generic;
using FluxUnity;
using System.Linq;
using PeldaNor.Services.Video;
using MKExternal;
using UnityEngine;
using UnityEngine.Events;
using Vuforia;
using Object = UnityEngine.Object;

namespace PeldaNor
{
    //------------------------------
    /// <summary>
    /// The system  that manages the loading of app services
    /// </summary>
    public class AppServiceManager : UnitySingleton<AppServiceManager>
    {
        /// <summary>
        /// Database asset set in the Inspector. Every OpenService call reads it.
        /// </summary>
        [SerializeField] private AppServiceDatabase _ServiceDB;
        
        //----------------------------------
        // Initialization and interface setting
        protected override void Initialize()
        {
            base.Initialize();
            var externalInterface = MKExternal.MKExternalInterface.Instance;

            // Connects the external interface's entry points to this manager so that embedded
            // experiences can open services.
            externalInterface.OpenQRService = OpenQRService;
            externalInterface.OpenVideoService = OpenVideoService;
            externalInterface.OpenVideoServiceWithName = OpenVideoServiceWithName;
            externalInterface.RequestPermission = RequestPermission;
            // The AR entry point stays assigned but only logs a warning, and the exit callback is
            // never called.
            externalInterface.OpenARService = (exit) => {
                Debug.LogWarning("This service was removed");
            };
        }

        private void OpenService(AppServiceType aType, IAppServiceContext context)
        {
            // Missing service types and empty scene names throw before anything is dispatched, so
            // the navigation store never receives a service it cannot load.
            if (!_ServiceDB.Database.ContainsKey(aType))
                throw new System.Exception("Tried to access non initialized App service!");

            var sInfo = _ServiceDB.Database[aType];

            // The context is stored on the shared ScriptableObject before dispatch. The opened
            // scene reads it from there through the navigation store's ActiveService.
            sInfo.ServiceContext = context;

            if (string.IsNullOrEmpty(sInfo.SceneName))
                throw new System.Exception("Service " + aType + " has an empty scene name.");

            // Logged at error level, so every service open shows up in error logs.
            Debug.LogError("Opening service: " + aType);
            FluxDispatcher<MKDispatcher>.Instance.Dispatch(
                new MK_OPEN_APP_SERVICE
                {
                    Service = sInfo
                });
        }

        /// <summary>
        /// Opens the QR Service
        /// </summary>
        /// <param name="onExit">Callback for the event of exiting the service</param>
        /// <param name="onCodeScannedExit">Callback that is triggered when a valid code has been scanned</param>
        /// <param name="callerOrientation">Portrait or Landscape</param>
        public static void OpenQRService(UnityAction onExit, MK_EI_OnQRScanSuccess onCodeScannedExit, ScreenOrientation callerOrientation)
        {
            // Initialize Vuforia, this has to be the first sdk init
            if (AppConfig.IsVuforiaSupported)
            {
                // Vuforia must be initialized before the QR scene loads, and only on devices where
                // AppConfig reports support.
                VuforiaRuntime.Instance.InitVuforia();
            }

            var context = new QRServiceContext(onExit, onCodeScannedExit, callerOrientation);
            UnitySingleton<AppServiceManager>.Instance.OpenService(AppServiceType.QRService, context);
        }

        /// <summary>
        /// Opens the video service
        /// </summary>
        /// <param name="externalList">List of videos to play</param>
        /// <param name="loop">Playlist loop</param>
        /// <param name="onExit">Callback to call when exiting the service</param>
        public static void OpenVideoService(List<ExternalVideoItem> externalList, bool loop, UnityAction onExit)
        {
            // Items from this overload get an empty video name, and the playlist gets an empty
            // name.
            var sContext = new VideoServiceContext(
                new VideoPlayList(
                    (externalList.Select(v => new VideoItem(v.Id, v.Url, v.IsVideo360, v.HasStarReward, v.IsDRMProtected, ""))).ToList(),
                    loop, ""
                ),
                onExit
            );
            UnitySingleton<AppServiceManager>.Instance.OpenService(AppServiceType.VideoService, sContext);
        }
        
        /// <summary>
        /// Opens the video service
        /// </summary>
        /// <param name="externalList">List of videos to play</param>
        /// <param name="loop">Playlist loop</param>
        /// <param name="onExit">Callback to call when exiting the service</param>
        public static void OpenVideoServiceWithName(List<ExternalVideoItem> externalList, string playListName, bool loop, UnityAction onExit)
        {
            // Same as OpenVideoService, but it keeps each item's VideoName and the given playlist
            // name.
            var sContext = new VideoServiceContext(
                new VideoPlayList(
                    (externalList.Select(v => new VideoItem(v.Id, v.Url, v.IsVideo360, v.HasStarReward, v.IsDRMProtected, v.VideoName))).ToList(),
                    loop, playListName
                ),
                onExit
            );
            UnitySingleton<AppServiceManager>.Instance.OpenService(AppServiceType.VideoService, sContext);
        }

        /// <summary>
        /// Opens the video service
        /// </summary>
        /// <param name="catalog"></param>
        /// <param name="selectedChannel"></param>
        /// <param name="onExit">Callback to call when exiting the service</param>
        public static void OpenVideoService(VideoCatalog catalog, CatalogContainer selectedChannel, UnityAction onExit)
        {
            var sContext = new VideoServiceContext(
                catalog,
                selectedChannel,
                onExit
            );
            UnitySingleton<AppServiceManager>.Instance.OpenService(AppServiceType.VideoService, sContext);
        }

        /// <summary>
        /// Request permission
        /// </summary>
        /// <param name = "permissionType">Permission Identifier to handle an specific permission request.</param>
        /// <param name = "onAccepted">Action to exec when permission have been granted.</param>
        /// <param name = "onDenied">Action to exec when permission have been denied.</param>
        public static void RequestPermission(RequestPermissionType permissionType, System.Action onAccepted, System.Action onDenied)
        {
            PeldaNorPermissions.AskForPermission(permissionType, onAccepted, onDenied);
        }
    }
}
