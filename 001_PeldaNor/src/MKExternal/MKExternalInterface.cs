/*
 * The delegate types spell out the signature of each host service, and the singleton holds one
 * public field per service, grouped by region. The host assigns the fields, and the contents call
 * them through Instance, as the start menu does with GetStars. Because they are plain delegate
 * fields, plain = replaces a service, += combines handlers, and calling an unset field throws a
 * NullReferenceException, so optional services can be called with ?.Invoke.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

namespace MKExternal
{
    #region Delegates
    /// <summary>
    /// Handed to OpenQRService as onCodeScannedExit; it receives the scanned code as a string.
    /// </summary>
    public delegate void MK_EI_OnQRScanSuccess(string qrCode);

    public delegate int MK_EI_GetStars();
    /// <summary>
    /// Used for both UseStars and AddStars: an amount together with a reason string.
    /// </summary>
    public delegate void MK_EI_ChangeStars(int amount, string reason);
    public delegate MKAppContextData MK_EI_GetAppContext();

    /// <summary>
    /// Label and value are optional: contents send 2, 3 or 4 arguments.
    /// </summary>
    public delegate void MK_EI_TrackAnalyticsEvent(string category, string action, string label = null, int? value = null);
    public delegate void MK_EI_TrackAnalyticsScreen(string screenName);

    public delegate void MK_EI_OpenAvatar(UnityAction onShow, MonoBehaviour caller, string layerName, ScreenOrientation curOrientation);
    /// <summary>
    /// Used for both AddStarsAvatar and UseStarsAvatar; along with the amount it carries a position
    /// and an onComplete callback.
    /// </summary>
    public delegate void MK_EI_ChangeStarsAvatar(int amount, Vector3 pos, string reason, MonoBehaviour caller, UnityAction onComplete);
    public delegate bool MK_EI_IsAvatarShowing();

    /// <summary>
    /// onFinish and hideTransitionAnimation can be left out by callers; as with the analytics
    /// delegate, the defaults come from this declaration.
    /// </summary>
    public delegate void MK_EI_OpenScene(string sceneName, UnityAction onFinish = null, bool hideTransitionAnimation = false);
    public delegate string MK_EI_GetLocalizedString(string key, string langCode);
    public delegate UnityEngine.Object MK_EI_LoadResource(string resourceName);
    public delegate void MK_EI_LoadResourceAsync(string resourceName, UnityAction<UnityEngine.Object> onLoaded);
    /// <summary>
    /// Reports back through the three callback types below rather than returning a value.
    /// </summary>
    public delegate void MK_EI_DownloadResource(string url, ResourceType rType, ResourceCallback rCallback, FailureCallback fCallback, ProgressCallback pCallback);
    public delegate bool MK_EI_ToggleLoadingSpinner(bool isOn);

    public delegate void MK_EI_OpenDrawingMode(DrawingCategory category, string drawingName);
    public delegate void MK_EI_SaveImageToGallery(string imagePath);
    public delegate string MK_EI_GetAlbumStoragePath(string albumName);
    /// <summary>
    /// The host saves only with its token; a content that sends none is refused.
    /// </summary>
    public delegate void MK_EI_SaveDrawing(DrawingCategory category, string drawingPath, string token = null);
    public delegate List<string> MK_EI_GetDrawings(DrawingCategory category);

    public delegate void MK_EI_OpenQRService(UnityAction onExit, MK_EI_OnQRScanSuccess onCodeScannedExit, ScreenOrientation callerOrientation);
    public delegate void MK_EI_OpenVideoService(List<ExternalVideoItem> videoList, bool loop, UnityAction onExit);
    public delegate void MK_EI_OpenVideoServiceWithName(List<ExternalVideoItem> videoList, string playListName, bool loop, UnityAction onExit);
    public delegate void MK_EI_OpenARService(UnityAction onExit);
    public delegate void MK_EI_RequestPermission(RequestPermissionType permissionType, Action onAccepted, Action onDenied);

    /// <summary>
    /// All three callbacks carry the same ulong id, so the success, progress and failure of one
    /// download can be matched to each other.
    /// </summary>
    public delegate void ResourceCallback(ulong id, object resource);
    public delegate void ProgressCallback(ulong id, float progress);
    public delegate void FailureCallback(ulong id);
    #endregion

    /// <summary>
    /// The bridge between the app and the contents it opens. The host (ContentManager,
    /// AppServiceManager) or, when a content runs alone, MKInterfaceTester sets the delegates;
    /// the contents call them. Unset delegates are null.
    /// </summary>
    public class MKExternalInterface
    {
        /// <summary>
        /// Created once when the type is first used; with the private constructor below, every
        /// caller shares this one set of fields.
        /// </summary>
        static readonly MKExternalInterface _Instance = new MKExternalInterface();

        public static MKExternalInterface Instance
        {
            get { return _Instance; }
        }

        MKExternalInterface()
        {
        }

        #region Stars
        /// <summary>
        /// GetStars returns the balance as an int; the start menu passes it to the vehicle panel
        /// alongside the unlock cost.
        /// </summary>
        public MK_EI_GetStars GetStars;
        public MK_EI_ChangeStars UseStars;
        public MK_EI_ChangeStars AddStars;
        #endregion

        #region Context
        public MK_EI_GetAppContext GetAppContext;
        public MK_EI_GetLocalizedString GetLocalizedString;
        #endregion

        #region Analytics
        public MK_EI_TrackAnalyticsEvent TrackAnalyticsEvent;
        public MK_EI_TrackAnalyticsScreen TrackAnalyticsScreen;
        #endregion

        #region Avatar
        public MK_EI_OpenAvatar OpenAvatar;
        public UnityAction CloseAvatar;
        public UnityAction CloseAndUnloadAvatar;
        public MK_EI_ChangeStarsAvatar AddStarsAvatar;
        public MK_EI_ChangeStarsAvatar UseStarsAvatar;
        public UnityAction PingAvatarStars;
        public MK_EI_IsAvatarShowing IsAvatarShowing;
        #endregion

        #region Scenes and contents
        public MK_EI_OpenScene OpenScene;
        public UnityAction CloseExternalApp;
        public UnityAction ClearMemory;
        public MK_EI_ToggleLoadingSpinner ToggleLoadingSpinner;
        public UnityAction OpenCrazyFriends;
        public UnityAction OpenPlanet;
        public MK_EI_OpenDrawingMode OpenDrawingMode;
        #endregion

        #region Resources
        public MK_EI_LoadResource LoadResource;
        public MK_EI_LoadResourceAsync LoadResourceAsync;
        public MK_EI_DownloadResource DownloadResource;
        #endregion

        #region Drawings and gallery
        public MK_EI_SaveDrawing SaveDrawing;
        public MK_EI_GetDrawings GetDrawings;
        public MK_EI_SaveImageToGallery SaveImageToGallery;
        public MK_EI_GetAlbumStoragePath GetAlbumStoragePath;
        #endregion

        #region Services
        /// <summary>
        /// Takes two exits, a plain onExit and one that receives the scanned code, plus the
        /// caller's screen orientation.
        /// </summary>
        public MK_EI_OpenQRService OpenQRService;
        public MK_EI_OpenVideoService OpenVideoService;
        public MK_EI_OpenVideoServiceWithName OpenVideoServiceWithName;
        public MK_EI_OpenARService OpenARService;
        public MK_EI_RequestPermission RequestPermission;
        #endregion
    }
}
