using Flux;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using PeldaNor.Cache;
using MKExternal;
using SimpleJSON;
using Sirenix.OdinInspector;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Vuforia;
using FluxUnity;
using Debug = UnityEngine.Debug;

namespace PeldaNor
{
    public class Bootstrap : MonoBehaviour
    {
        [HideInInspector]
        [SerializeField]
        public bool UseAPKExpansionFilesOnAndroid;

        [SerializeField]
        AppDeepLinkReceiver _AppDeepLinkReceiver;

        static bool DEPENDENCIES_INITIALIZED = false;

        bool _ExternalStoragePermissionConceded = false;

        ContentType _ContentToLoad;

        private const string S_ACCEPTED_AR_WARNING = "AcceptedARWarning";

        [HideInInspector]
        [SerializeField]
        string[] _VuforiaFileNamesToInstall = new string[0];

        IEnumerator Start()
        {
            Debug.unityLogger.logEnabled = false;
            DEPENDENCIES_INITIALIZED = true;   
            IEnumerator waitForBundles = WaitForAssetBundlesToBeProperlyInstalled();
            while (waitForBundles.MoveNext())
                yield return null;
            _ProgressBulletPoints[0].SetActive(true);
            SetScreenOrientation(ScreenOrientation.LandscapeLeft);
            _ProgressBulletPoints[1].SetActive(true);
            InitializeApp();
            _ProgressBulletPoints[2].SetActive(true);
            yield return SceneManager.LoadSceneAsync(MKConstants.BootstrapDependenciesSceneName, LoadSceneMode.Additive);
            _ProgressBulletPoints[3].SetActive(true);
            Debug.Log("Welcome to Peldanor!");
            while (!ContentManager.Instance.Initialized) yield return null;
            _ProgressBulletPoints[4].SetActive(true);
            yield return new WaitForEndOfFrame();
            _ContentToLoad = ContentType.Hub;

            while (!ContentManager.HasInstance || !ContentManager.Instance.Initialized) yield return null;
            if (InternetChecker.Instance.HasInternet && UserManagerStore.Instance.NumberOfSessions == 1)
            {
                yield return StartCoroutine(CheckDeepLinkFootprint());
            }

            var hasUserAcceptedArWarning = DBManager.Instance.GetSetting(S_ACCEPTED_AR_WARNING, false);
            if(!hasUserAcceptedArWarning)
            {
                ShowArMessage((a) =>
                {
                    DBManager.Instance.AddSetting(S_ACCEPTED_AR_WARNING, true);
                    StartCoroutine(LaunchMKHub());
                });
            }
            else
            {
                yield return StartCoroutine(LaunchMKHub());
            }
        }

        private IEnumerator LaunchMKHub(float delay = 0.2f)
        {
            yield return new WaitForSeconds(delay);
            
            if (SceneManager.GetActiveScene().name.Equals(MKConstants.BootstrapSceneName, System.StringComparison.OrdinalIgnoreCase)
                && _ContentToLoad == ContentType.Hub)
            {
                MKDispatcher.Instance.Dispatch(new MKOpenHub());
            }

            _ProgressBulletPoints[5].gameObject.SetActive(true);
        }

        private void ShowArMessage(MessageBoxCallback onMesssageClosed)
        {
            string arInfo = MKLanguageManager.Instance.GetTextValue("SPLASH_WARN_PARENTS_AR");
            string alertViewWarningTitle = MKLanguageManager.Instance.GetTextValue("ALERT_VIEW_TITLE_WARNING");
            MessageBox.Instance.ShowMessageAsync(alertViewWarningTitle, arInfo, false,
                onMesssageClosed);
        }

        IEnumerator CheckDeepLinkFootprint()
        {
            IEnumerator getIPAdress = GetIpAddress();
            while (getIPAdress.MoveNext())
                yield return null;

            string dataFromWebsite = (string)getIPAdress.Current;

            Debug.Log("Setting client ip to " + dataFromWebsite);
            if (!ValidateIPv4(dataFromWebsite))
            {
                Debug.LogError("DP Footprint failed because the client IP is invalid: " + dataFromWebsite);
                yield break;
            }

            string platformName = string.Empty;
#if UNITY_ANDROID
            platformName = "Android";
#endif

            IServiceRequest request = new SvCheckDeepLinkFootprint(platformName, dataFromWebsite);
            var routine = this.StartCoroutine<IServiceRequest>(ServiceManager.Instance.GetService(request));
            yield return routine.coroutine;

            if (routine.Value.ResponseCode == 200)
            {
                QrCodeResult code = JsonUtility.FromJson<QrCodeResult>(request.Body);
                string medium = code.qr_code;
                Debug.Log("Received QRCode " + medium + " from the CMS");

                if (!string.IsNullOrEmpty(medium) && medium != "-1")
                {
                    _AppDeepLinkReceiver.SetCode(medium);
                }

                // ANALYTICS in order to receive QRCode
                MKExternalInterface.Instance.TrackAnalyticsEvent("DeepLink", "App not installed", "QRCode -> " + medium, null);
            }
        }

        IEnumerator GetIpAddress()
        {
            var www = new WWW(ServiceManager.Instance.LinkList[APIEndpoint.IP_LOOKUP]);
            var startTime = Time.time;
            while (!www.isDone)
            {
                yield return null;
                if (Time.time - startTime > 5)
                {
                    yield return "0.0.0.0";
                    yield break;
                }
            }

            if (string.IsNullOrEmpty(www.error))
            {
                string result = www.text;

                string ipAddress = "0.0.0.0";
                try
                {
                    ipAddress = JSONNode.Parse(result)["YourFuckingIPAddress"];
                }
                catch (System.Exception ex)
                {
                    CrashlyticsThreadSafe.RecordCustomException("Bootstap IP", "Failed to parse ip json with exception", ex.StackTrace);
                }
                yield return ipAddress;
            }
        }

        bool ValidateIPv4(string ip)
        {
            byte tempForParsing;

            if (string.IsNullOrWhiteSpace(ip) || string.IsNullOrEmpty(ip))
            {
                return false;
            }

            string[] splitValues = ip.Split('.');
            if (splitValues.Length != 4)
            {
                return false;
            }

            if (splitValues.All(x => x == "0")) return false;

            return splitValues.All(r => byte.TryParse(r, out tempForParsing));
        }

        static void SetScreenOrientation(ScreenOrientation orientation)
        {
            if (orientation == ScreenOrientation.AutoRotation)
            {
                throw new System.Exception("Scene Orientation: Tried to set the scene orientation to auto rotation.");
            }

            if (orientation == ScreenOrientation.LandscapeLeft ||
                orientation == ScreenOrientation.LandscapeLeft ||
                orientation == ScreenOrientation.LandscapeRight)
            {
                Screen.autorotateToLandscapeLeft = true;
                Screen.autorotateToLandscapeRight = true;
                Screen.autorotateToPortrait = false;
                Screen.autorotateToPortraitUpsideDown = false;
            }
            else
            {
                Screen.autorotateToLandscapeLeft = false;
                Screen.autorotateToLandscapeRight = false;
                Screen.autorotateToPortrait = true;
                Screen.autorotateToPortraitUpsideDown = true;
            }

            Screen.orientation = orientation;
        }

        static void InitializeApp()
        {
            iPhoneSpeaker.ForceToSpeaker();

            var appConfigStore = AppConfigStore.Instance;
            var languageStore = LanguageStore.Instance;
            var userManager = UserManagerStore.Instance;
            var cacheManager = CacheManager.Instance;
            var navigationStore = AppNavigationStore.Instance;
            InternetChecker.Instance.Start();
            var catalogStore = CatalogStore.Instance;
            var surprisery = SurpriseryStore.Instance;
            Application.targetFrameRate = 60;
            Input.gyro.enabled = true;
            Debug.Log("App Initialized...");
        }

        IEnumerator WaitForAssetBundlesToBeProperlyInstalled()
        {
            if (Application.platform != RuntimePlatform.Android)
            {
                Debug.Log("WaitForAssetBundlesToBeProperlyInstalled: Application.platform != RuntimePlatform.Android");
                yield break;
            }

            if (!GooglePlayDownloader.RunningOnAndroid())
            {
                Debug.Log("WaitForAssetBundlesToBeProperlyInstalled: !GooglePlayDownloader.RunningOnAndroid()");
                yield break;
            }

            if (!UseAPKExpansionFilesOnAndroid)
            {
                Debug.Log("WaitForAssetBundlesToBeProperlyInstalled was bypassed because UseAPKExpansionFilesOnAndroid was set to false");
                yield break;
            }

            Debug.Log("UseAPKExpansionFilesOnAndroid set to true, starting expansion files retrieval");

            string expPath = GooglePlayDownloader.GetExpansionFilePath();
            if (expPath == null)
            {
                throw new System.Exception("GooglePlayOBBDownloader: External storage is not available!");
            }

            string mainPath = GooglePlayDownloader.GetMainOBBPath(expPath);
            bool isApplicationPathPointingToObb = Application.dataPath.EndsWith(".obb");
            if (!string.IsNullOrEmpty(mainPath) && !isApplicationPathPointingToObb)
            {
                Debug.LogWarning("OBB file exists, but the app wasn't able to read it");
                PeldaNorPermissions.RunIfPermitted(() =>
                {
                    RunAfterUserAllowsExternalStoragePermission();
                }, DevicePermission.ExternalStorage);

                int numberOfWaitTries = 0;
                while (!_ExternalStoragePermissionConceded)
                {
                    numberOfWaitTries++;
                    if(numberOfWaitTries > 10)
                    {
                        PeldaNorPermissions.RunIfPermitted(() =>
                        {
                            RunAfterUserAllowsExternalStoragePermission();
                        }, DevicePermission.ExternalStorage);
                        numberOfWaitTries = 0;
                    }
                    yield return new WaitForSeconds(0.1f);

                }
                
            }
            else if(string.IsNullOrEmpty(mainPath))
            {
                PeldaNorPermissions.RunIfPermitted(() =>
                {
                    GooglePlayDownloader.FetchOBB();
                }, DevicePermission.ExternalStorage);

                while (string.IsNullOrEmpty(mainPath))
                {
                    Debug.LogError("OBB Files missing... starting the download!");
                    yield return new WaitForSeconds(0.5f);
                    mainPath = GooglePlayDownloader.GetMainOBBPath(expPath);
                }
            }

            Debug.Log("OBB files look good!");
            Debug.Log("OBB MainPath " + mainPath);

            Debug.Log("Application.dataPath after OBB download " + Application.dataPath);
            IEnumerator waitForVuforia = WaitForVuforiaResourcesToBeProperlyInstalled();
            while (waitForVuforia.MoveNext())
                yield return null;
        }

        void RunAfterUserAllowsExternalStoragePermission()
        {
            _ExternalStoragePermissionConceded = true;
        }

        IEnumerator WaitForVuforiaResourcesToBeProperlyInstalled()
        {
            string buildVersion = Application.version;
            string filename = "_vuforia_check_" + buildVersion;
            var vuforiaInstallCheckFilePath = Path.Combine(Application.persistentDataPath, filename);
            if (!File.Exists(vuforiaInstallCheckFilePath))
            {
                foreach (var item in _VuforiaFileNamesToInstall)
                {
                    IEnumerator install = WaitForVuforiaResourceToBeProperlyInstalled(item);
                    while (install.MoveNext())
                        yield return null;
                }

                File.WriteAllText(vuforiaInstallCheckFilePath, string.Join(",", _VuforiaFileNamesToInstall));
            }
            var workingDataSetsPath = Path.Combine(Application.persistentDataPath, "MyDatasets");
            DatabaseLoadARController.Instance.AddExternalDatasetSearchDir(workingDataSetsPath + "/");

            Debug.Log("Added new dataset location to vuforia DatabaseLoadARController");
        }

        IEnumerator WaitForVuforiaResourceToBeProperlyInstalled(string resourceFile)
        {
            string originalResourcePath = Path.Combine(Application.streamingAssetsPath, "Vuforia/" + resourceFile);
            var workingDataSetsPath = Path.Combine(Application.persistentDataPath, "MyDatasets");
            if (!Directory.Exists(workingDataSetsPath))
            {
                Directory.CreateDirectory(workingDataSetsPath);
            }
            string finalResourcePath = Path.Combine(workingDataSetsPath, resourceFile);

            Debug.Log("Vuforia: Downloading " + originalResourcePath + " to " + finalResourcePath);

            var req = new WWW(originalResourcePath);
            while (!req.isDone) yield return null;
            if (!string.IsNullOrEmpty(req.error))
            {
                CrashlyticsThreadSafe.RecordCustomException("Failed to install vuforia resource", "Failed to download bytes", new System.Diagnostics.StackTrace());
                yield break;
            }

            Debug.Log("Vuforia: Finished downloading, saving bytes");
            File.WriteAllBytes(finalResourcePath, req.bytes);
        }

        [System.Serializable]
        private class QrCodeResult
        {
            public string qr_code;
        }

        [System.Serializable]
        private class IpAdressResult
        {
            public string ip_address;
        }

        [SerializeField]
        GameObject[] _ProgressBulletPoints;

        [SerializeField]
        Text _EnvText;
    }
}
