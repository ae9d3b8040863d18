/*
 * Supplies a SpeechInfo voice asset for a language, either from a bundle shipped with the content
 * (static load) or from a bundle downloaded and cached under persistent storage. A small JSON
 * database, read or created in Start, records for each language whether its cached bundle is Ready
 * and the ETag it was fetched with. On the download path, each request sends a HEAD call to get
 * the current ETag. A matching Ready cache is loaded; a changed one is deleted and downloaded
 * again, manifest first and then the bundle. Only one AssetBundle is kept loaded at a time, and
 * each load replaces it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.Events;
using PeldaNor;

namespace PeldaNor
{
    public class CortiriAssetBundleManager : MonoBehaviour
    {

        /// <summary>
        /// Configuration that says which bundle file, and which asset inside it, serves a language
        /// code.
        /// </summary>
        [Serializable]
        public class CortiriAssetBundle
        {
            public string LanguageCode;
            public string BundleName;
            public string AssetName;
        }
        /// <summary>
        /// Cache record for one language, persisted in the JSON database.
        /// </summary>
        [Serializable]
        public class CortiriAssetBundleEntry
        {
            public string LanguageCode;
            public bool Ready;
            public string ETag;
        }
        [Serializable]
        public class CortiriAssetBundleDatabase
        {
            public List<CortiriAssetBundleEntry> Database;

            public CortiriAssetBundleDatabase()
            {
                Database = new List<CortiriAssetBundleEntry>();
            }
        }

        [SerializeField] private List<CortiriAssetBundle> _CortiriAssetBundles;
        [SerializeField] private string _CortiriDatabaseFilePath;

        [SerializeField] private string _DownloadUrliOS;
        [SerializeField] private string _DownloadUrlAndroid;
        [SerializeField] private string _StoragePathiOS;
        [SerializeField] private string _StoragePathAndroid;

        [SerializeField] private bool _StaticLoad;


        /// <summary>
        /// Set only in Start, and the download path reads and writes it, so requests must come
        /// after Start has run.
        /// </summary>
        private CortiriAssetBundleDatabase _InfoDatabase;
        /// <summary>
        /// The single bundle currently loaded; each new load unloads it first.
        /// </summary>
        private AssetBundle _LoadedAssetBundle;
        private string _CortiriDbFullPath;

        private void Start()
        {
            _CortiriDbFullPath = Path.Combine(Application.persistentDataPath, _CortiriDatabaseFilePath);
            if (File.Exists(_CortiriDbFullPath))
            {
                _InfoDatabase = JsonUtility.FromJson<CortiriAssetBundleDatabase>(File.ReadAllText(_CortiriDbFullPath));
            }
            else
            {
                _InfoDatabase = new CortiriAssetBundleDatabase();
                string entries = JsonUtility.ToJson(_InfoDatabase);
                // WriteAllText does not create missing folders, so the Cortiri folder is made
                // first. This only helps when the configured database path lies inside that
                // folder.
                if (!Directory.Exists(Path.Combine(Application.persistentDataPath, "Cortiri")))
                {
                    Directory.CreateDirectory(Path.Combine(Application.persistentDataPath, "Cortiri"));
                }
                File.WriteAllText(_CortiriDbFullPath, entries);
            }
        }
  
        public bool HasLanguageBundle(string langCode) {
            langCode = langCode.ToLower();
            // Matching ignores case, so "EN" and "en" both find a bundle configured as "en".
            return _CortiriAssetBundles.Count((x) => x.LanguageCode.ToLower() == langCode) > 0;
        }

        public void GetSpeechInfo(string langCode, UnityAction<SpeechInfo> onComplete, UnityAction onFail, UnityAction<float> onProgress)
        {
            if (_StaticLoad)
            {
                // An unknown language falls back to the bundle configured for "en"; the request
                // fails only when that one is also missing.
                CortiriAssetBundle bundle = (_CortiriAssetBundles.FirstOrDefault((x) => x.LanguageCode.ToLower() == langCode.ToLower()));
                if (bundle == null)
                {
                    bundle = (_CortiriAssetBundles.FirstOrDefault((x) => x.LanguageCode.ToLower() == "en"));
                }
                if (bundle != null)
                {
                    StartCoroutine(WaitForContentManager(onComplete, onFail, bundle));
                }
                else
                {
                    CrashlyticsThreadSafe.LogError("Cortiri failed to load find bundle for langcode: " + langCode);
                    onFail?.Invoke();
                }
            }
            else
            {
                StartCoroutine(DoGetSpeechInfo(langCode, onComplete, onFail, onProgress));
            }
        
        }

        private IEnumerator WaitForContentManager(UnityAction<SpeechInfo> onComplete, UnityAction onFail, CortiriAssetBundle bundle)
        {
            // Polls once per frame until the content manager exists and is initialized, because
            // the bundle path is built from its ContentStaticPath.
            while (!UnitySingleton<ContentManager>.HasInstance || !UnitySingleton<ContentManager>.Instance.Initialized)
            {
                yield return null;
            }
            string bundlePath = UnitySingleton<ContentManager>.Instance.ContentStaticPath + bundle.BundleName;
            try
            {
                // Exceptions from loading, including any thrown by onComplete itself, are logged
                // and turned into a call to onFail.
                SpeechInfo speechInfo = LoadSpeechInfoFromAssetBundle(bundlePath, bundle.AssetName);
                onComplete(speechInfo);
            }
            catch (Exception e)
            {
                CrashlyticsThreadSafe.RecordCustomException("Cortiri", "Failed to load bundle at path " + bundlePath, e.StackTrace);
                onFail?.Invoke();
                yield break;
            }
        }

        private IEnumerator DoGetSpeechInfo(string langCode, UnityAction<SpeechInfo> onComplete, UnityAction onFail, UnityAction<float> onProgress) {
            // If no configured bundle matches langCode, onFail is called and nothing is loaded.
            if (!HasLanguageBundle(langCode)) {
                onFail?.Invoke();
                yield break;
            }
            // Only configured bundles whose code matches, ignoring case, are processed; each match
            // runs the full cache-or-download sequence.
            foreach (var assetBundle in _CortiriAssetBundles) {
                if (assetBundle.LanguageCode.ToLower() != langCode.ToLower()) {
                    continue;
                }

                string storagePath = string.Empty;
                string downloadUrl = string.Empty;

                // The iOS storage path and URL are used on iOS; the Android ones everywhere else.
                if (Application.platform == RuntimePlatform.IPhonePlayer) {
                    storagePath = _StoragePathiOS;
                    downloadUrl = _DownloadUrliOS;
                } else {
                    storagePath = _StoragePathAndroid;
                    downloadUrl = _DownloadUrlAndroid;
                }
                CortiriAssetBundleEntry bundleInfo = null;

                // Finds the cache record for this language. It stays null on a first download, and
                // SaveEntryToDatabase then creates it.
                foreach (CortiriAssetBundleEntry entry in _InfoDatabase.Database) {
                    if (entry.LanguageCode != langCode) {
                        continue;
                    }
                    bundleInfo = entry;
                    break;
                }

                // The current ticks are appended as a query value to both URLs, so each request
                // uses a distinct URL.
                int current = (int)DateTime.Now.Ticks;

                string fullStoragePath = Path.Combine(Application.persistentDataPath, storagePath);
                string fullStoragePathFile = Path.Combine(fullStoragePath, assetBundle.BundleName);
                string assetFilePath = fullStoragePath + "/" + assetBundle.BundleName;
                string manifestFilePath = fullStoragePath + "/" + assetBundle.BundleName + ".manifest";

                string assetUrl = downloadUrl + "/" + assetBundle.BundleName + "?t=" + current;
                string manifestUrl = downloadUrl + "/" + assetBundle.BundleName + ".manifest?t=" + current;
                bool online = UnitySingleton<InternetChecker>.Instance.HasInternet;
                // When offline this stays a timestamp string, but it is never compared, because
                // the cache check below needs a connection before a mismatch counts.
                string etag = DateTime.Now.ToString();
                if (online) {
                    UnityWebRequest req = UnityWebRequest.Head(assetUrl);
                    yield return req.SendWebRequest();
                    etag = req.GetResponseHeader("ETag");
                }

                // The cache is used when the file exists, a Ready record exists, and either the
                // ETag matches or the device is offline. Example: the stored ETag is "a" and the
                // server now returns "b" while online, so both files are deleted and the download
                // below runs.
                if (File.Exists(fullStoragePathFile) && bundleInfo != null && bundleInfo.Ready) {
                    if ((etag != bundleInfo.ETag) && online) {
                        if (File.Exists(assetFilePath)) {
                            File.Delete(assetFilePath);
                        }
                        if (File.Exists(manifestFilePath)) {
                            File.Delete(manifestFilePath);
                        }
                    } else {
                        SpeechInfo speechInfo = LoadSpeechInfoFromAssetBundle(fullStoragePathFile, assetBundle.AssetName);
                        // If the cached bundle fails to load, onFail is invoked.
                        if (speechInfo != null) {
                            onComplete?.Invoke(speechInfo);
                        } else {
                            onFail?.Invoke();
                        }
                        yield break;
                    }
                }

                // Reached only when there is no usable cache; without a connection nothing can be
                // fetched.
                if (!online) {
                    onFail?.Invoke();
                    yield break;
                }

                if (!Directory.Exists(fullStoragePath)) {
                    Directory.CreateDirectory(fullStoragePath);

                }

                // The outer yield waits only for the manifest download. The bundle download is
                // started from its callback as a separate coroutine, so this method can end before
                // the bundle arrives, and the result comes back through the callbacks.
                yield return StartCoroutine(DownloadContent(manifestUrl, manifestFilePath, () => {
                    StartCoroutine(DownloadContent(assetUrl, assetFilePath, () => {
                        // Ready is recorded with the new ETag only after loading succeeds, so a
                        // bundle that fails to load is marked not Ready.
                        SpeechInfo speechInfo = LoadSpeechInfoFromAssetBundle(fullStoragePathFile, assetBundle.AssetName);
                        if (speechInfo != null) {
                            SaveEntryToDatabase(bundleInfo, langCode, true, etag);
                            onComplete?.Invoke(speechInfo);
                        } else {
                            SaveEntryToDatabase(bundleInfo, langCode, false, string.Empty);
                            onFail?.Invoke();
                        }
                        return;
                    }, () => {
                        if (File.Exists(assetFilePath)) {
                            File.Delete(assetFilePath);
                        }
                        if (File.Exists(manifestFilePath)) {
                            File.Delete(manifestFilePath);
                        }
                        SaveEntryToDatabase(bundleInfo, langCode, false, string.Empty);
                        onFail?.Invoke();
                        return;
                    }, onProgress));
                    return;
                }, onFail));
            }
        }

        /// <summary>
        /// Downloads url into filePath, replacing any existing file, and reports the outcome
        /// through the callbacks. Progress is reported only when it rises.
        /// </summary>
        private IEnumerator DownloadContent(string url, string filePath, UnityAction onComplete, UnityAction onFail, UnityAction<float> onProgress = null)
        {
            UnityWebRequest request = UnityWebRequest.Get(url);
            request.SendWebRequest();
            // Waits until the server answers or the request ends, and only then starts tracking
            // progress.
            while (request.responseCode == 0 && !request.isDone)
            {
                yield return null;
            }

            float progress = 0f;
            while (!request.isDone && !request.isNetworkError && !request.isHttpError)
            {
                if (request.downloadProgress > progress)
                {
                    progress = request.downloadProgress;
                    onProgress?.Invoke(progress);
                }
                yield return null;
            }

            if (!request.isNetworkError && !request.isHttpError)
            {
                if (File.Exists(filePath))
                {
                    File.Delete(filePath);
                }
                // The whole body is written at once after the request completes; nothing is
                // written on a network or HTTP error.
                File.WriteAllBytes(filePath, request.downloadHandler.data);
                onComplete?.Invoke();
            }
            else
            {
                onFail?.Invoke();
            }
        }

        /// <summary>
        /// Creates the record when entry is null and otherwise updates it in place, then rewrites
        /// the whole database file. Calling it with state false and an empty etag makes the next
        /// request treat the cache as not Ready.
        /// </summary>
        private void SaveEntryToDatabase(CortiriAssetBundleEntry entry, string langCode, bool state, string etag) {
            if (entry == null) {
                entry = new CortiriAssetBundleEntry() {LanguageCode = langCode, Ready = state};
                _InfoDatabase.Database.Add(entry);
            } else {
                entry.Ready = state;
            }
            entry.ETag = etag;

            string database = JsonUtility.ToJson(_InfoDatabase);
            File.WriteAllText(_CortiriDbFullPath, database);
        }

        private SpeechInfo LoadSpeechInfoFromAssetBundle(string filePath, string assetName) {
            if (_LoadedAssetBundle != null) {
                // Unload(true) also destroys assets loaded from the old bundle, so a SpeechInfo
                // returned earlier is unloaded once another bundle is loaded.
                _LoadedAssetBundle.Unload(true);
                _LoadedAssetBundle = null;
            }

            _LoadedAssetBundle = AssetBundle.LoadFromFile(filePath);
            if (_LoadedAssetBundle == null) {
                return null;
            }

            // Returns null when the file is not a loadable bundle or the named asset is missing,
            // and the download path treats that as failure.
            SpeechInfo speechInfo = _LoadedAssetBundle.LoadAsset<SpeechInfo>(assetName);
            return speechInfo;
        }
    }
}
