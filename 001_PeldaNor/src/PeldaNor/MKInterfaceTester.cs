/*
 * Plugs this class's methods into the delegate slots of the shared MKExternalInterface instance,
 * so calls made through that interface land here. It keeps a local star counter and builds a fixed
 * app context whose save folder is created under persistent data when first requested. It loads
 * assets from the single bundle at ResourcebundlePath, either synchronously or through a coroutine
 * hosted on MonoObject. Initialize must run before any interface call reaches this class, and
 * ResourcebundlePath and MonoObject must be set before resources are loaded.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.SceneManagement;

using MKExternal;

namespace PeldaNor
{
    public class MKInterfaceTester {
        //Singleton
        static readonly MKInterfaceTester _Instance = new MKInterfaceTester();

        public static MKInterfaceTester Instance{
            get { 
                return _Instance;
            }
        }
        public MKInterfaceTester Config{ get; private set; }
        MKInterfaceTester()
        {
            
        }

        /// <summary>
        /// Changed only by AddStars and UseStars, with no bounds, so using 600 stars from the
        /// starting 500 leaves -100.
        /// </summary>
        public int StarCount = 500;
        /// <summary>
        /// If empty or null, GetAppContext replaces it with "TestContent" the first time it runs.
        /// </summary>
        public string SaveFolder = "";
        public string ResourcebundlePath;
        public MonoBehaviour MonoObject;
        
        /// <summary>
        /// Overwrites every delegate slot assigned below on the shared interface, replacing any
        /// handlers set earlier. Calling it again just assigns the same methods.
        /// </summary>
        public void Initialize()
        {
            MKExternal.MKExternalInterface i = MKExternalInterface.Instance;
            i.UseStars = UseStars;
            i.AddStars = AddStars;
            i.GetStars = GetStars;
            i.GetAppContext = GetAppContext;

            i.TrackAnalyticsEvent = TrackAnalytics;
            i.OpenQRService = OpenQRService;
            i.CloseExternalApp = CloseExternalContent;
            i.OpenVideoService = OpenVideoService;

            i.OpenAvatar = OpenAvatarRenderer;
            i.CloseAvatar = CloseAvatarRenderer;
            i.AddStarsAvatar = AddStarsAvatar;
            i.UseStarsAvatar = UseStarsAvatar;

            i.OpenScene = OpenScene;
            i.ClearMemory = ClearMemory;
            i.GetLocalizedString = GetLocalizedString;

            i.LoadResource = LoadResource;
            i.LoadResourceAsync = LoadResourceAsync;

            i.RequestPermission = RequestPermission;
        }

        string GetLocalizedString(string key, string langcode)
        {
            return "";
        }

        #region Star Handling

        public int GetStars()
        {
            return StarCount;
        }

        #endregion

        #region Avatar Services

        public void OpenAvatarRenderer(UnityAction onShow, MonoBehaviour target, string layerName, ScreenOrientation curOrientation)
        {
           
        }

        public void AddStarsAvatar(int amount, Vector3 pos, string reason, MonoBehaviour caller, UnityAction onComplete)
        {
            
        }

        public void UseStarsAvatar(int amount, Vector3 pos, string reason, MonoBehaviour caller, UnityAction onComplete)
        {
            
        }

        public void CloseAvatarRenderer()
        {
          
        }

		#endregion

		public MKAppContextData GetAppContext() {
			var data = new MKAppContextData();
			data.ChildAge = 3;
			data.ChildID = 1;
			data.Gender = "M";
			data.LanguageCode = "EN";
			data.CountryCode = "UK";

            // The fallback is written back into the field, so later calls and callers reading
            // SaveFolder see "TestContent".
            if (string.IsNullOrEmpty(SaveFolder))
            {
                SaveFolder = "TestContent";
            }

            // With the default folder this gives persistentDataPath +
            // "/ContentManager/TestContent/", trailing slash included, so callers can append file
            // names directly.
            string appContentSaveLoactor = Application.persistentDataPath + "/ContentManager/" + SaveFolder + "/";
            // CreateDirectory also creates the missing ContentManager parent, so a fresh install
            // gets the whole path on the first call.
            if (!System.IO.Directory.Exists(appContentSaveLoactor))
            {
                System.IO.Directory.CreateDirectory(appContentSaveLoactor);
            }
            data.ContentSavePath = appContentSaveLoactor;

            return data;
		}

        public void UseStars(int amount, string reason)
        {
            StarCount -= amount;
        }

        public void AddStars(int amount, string reason)
        {
            StarCount += amount;
        }

        public void OpenQRService(UnityAction onExit, MK_EI_OnQRScanSuccess onCodeScannedExit, ScreenOrientation callerOrientation)
        {
            
        }

        public void OpenVideoService(System.Collections.Generic.List<ExternalVideoItem> vList, bool loop, UnityAction onExit) {
            
        }
        public void OpenScene(string sceneName, UnityAction onFinish, bool hideTransistionAnimation = false) {
			SceneManager.LoadScene(sceneName);
        }

        public void ClearMemory() {
            // Starts unloading assets that nothing references any more, then forces a full managed
            // garbage collection.
            Resources.UnloadUnusedAssets();
            GC.Collect();
        }

        public void CloseExternalContent()
        {
            
        }

        public void TrackAnalytics(string category, string action, string label, int? value)
		{
		}

        /// <summary>
        /// The coroutine belongs to MonoObject, so it stops if that object is disabled or destroyed
        /// before loading finishes.
        /// </summary>
        void LoadResourceAsync(string resourceName, UnityEngine.Events.UnityAction<UnityEngine.Object> onLoaded) {
            MonoObject.StartCoroutine(LoadResourceAsyncCR(resourceName, onLoaded));
        }

        System.Collections.IEnumerator LoadResourceAsyncCR(string resourceName, UnityEngine.Events.UnityAction<UnityEngine.Object> onLoaded)
        {
            // The bundle is opened again for every request and released at the end of the same
            // request.
            AssetBundleCreateRequest bRequest = AssetBundle.LoadFromFileAsync(ResourcebundlePath);
            yield return bRequest;
            if (bRequest.assetBundle == null)
            {
                // When the bundle fails to open there is nothing to unload, so the callback gets
                // null and the routine ends.
                onLoaded(null);
                yield break;
            }
            AssetBundleRequest assetLoadRequest = bRequest.assetBundle.LoadAssetAsync(resourceName);
            yield return assetLoadRequest;
            // The asset is null if the bundle has no asset with that name. The callback runs
            // before the bundle is released.
            onLoaded(assetLoadRequest.asset);
            // Passing false releases the bundle but keeps already loaded assets alive, so the
            // object handed to onLoaded stays valid.
            bRequest.assetBundle.Unload(false);
        }

		public UnityEngine.Object LoadResource(string resourceName)
		{
            // Synchronous counterpart of LoadResourceAsyncCR. It blocks the caller while reading
            // the bundle, and returns null when the bundle cannot be opened.
            AssetBundle bundle = AssetBundle.LoadFromFile(ResourcebundlePath);
            if (bundle == null)
            {
                return null;
            }
            var o = bundle.LoadAsset(resourceName);
            bundle.Unload(false);
            return o;
        }

        public void RequestPermission(RequestPermissionType permissionType, System.Action onAccepted, System.Action onDenied)
        {
            onAccepted?.Invoke(); // because always ok in tester
        }
    }
}
