/*
 * Downloads Unity asset bundles by URL, keeps one loaded bundle per URL in a shared map, and hands
 * out typed objects from them through callbacks. A load first runs the LoadAssetBundle coroutine,
 * which either waits on an existing map entry or downloads and registers a new one. On success it
 * starts a second coroutine that pulls assets out of the bundle and counts the use.
 * UnloadAssetBundle undoes those counts and unloads the bundle when the count reaches zero, and
 * OnDestroy unloads everything. Results come back through callbacks rather than return values.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Networking;
using Object = UnityEngine.Object;

namespace StoryPlayer
{
    public class StoryPlayerAssetBundleManager : MonoBehaviour
    {
        /// <summary>
        /// When true, preloading reports success at once without downloading, IsAssetBundleLoaded
        /// answers true for any URL and UnloadAssetBundle does nothing.
        /// </summary>
        public static bool SimulateEditorLoad = false;
        /// <summary>
        /// One entry per URL in AssetBundleRefMap: the loaded bundle, how many object loads have
        /// used it, and whether a download is still in flight so later callers wait instead of
        /// downloading again.
        /// </summary>
        class AssetBundleRef
        {
            public AssetBundle AssetBundle;
            /// <summary>
            /// Goes up once per object load, even one that later finds no matching asset, and down
            /// in UnloadAssetBundle; a bundle that was only preloaded stays at zero.
            /// </summary>
            public int InternalAssetRefCount;
            public bool LoadingAssetBundle;
        };

        /// <summary>
        /// Wraps the name in a one-element array, or passes null to take the first asset, and hands
        /// the callback the first element of the result. That array is not empty when success is
        /// reported, because both failure paths in the coroutine stop before the success callback.
        /// </summary>
        public void LoadObjectFromAssetBundle<T>(string url, string assetName, string objectNameInsideAsset, int version, Action<T> OnSucessCallback, Action<string> OnFailureCallback) 
            where T : UnityEngine.Object
        {
            string[] objectsToLoad = null;
            if(!string.IsNullOrEmpty(objectNameInsideAsset))
            {
                objectsToLoad = new string[] { objectNameInsideAsset };
            }
            LoadObjectsFromAssetBundle<T>(url, assetName, objectsToLoad, version, (objects =>
            {
                OnSucessCallback(objects[0]);
            }), OnFailureCallback);
        }

        /// <summary>
        /// The object-loading coroutine starts only from LoadAssetBundle's success callback, so the
        /// map entry for url exists and holds a bundle when it runs. Failures from either stage go
        /// to the same OnFailureCallback.
        /// </summary>
        public void LoadObjectsFromAssetBundle<T>(string url, string assetName, string[] objectNamesInsideAsset, int version, Action<T[]> OnSucessCallback, Action<string> OnFailureCallback)
            where T : UnityEngine.Object
        {
            StartCoroutine(LoadAssetBundle(url, version, (() =>
            {
                StartCoroutine(LoadObjectsAsyncFromAssetBundle<T>(url, assetName, objectNamesInsideAsset, version, OnSucessCallback, OnFailureCallback));
            }), OnFailureCallback));
        }

        private IEnumerator LoadObjectsAsyncFromAssetBundle<T>(string url, string assetName, string[] objectNamesInsideAsset, int version, Action<T[]> OnSucessCallback, Action<string> OnFailureCallback) 
            where T : Object
        {
            AssetBundleRef assetBundleRef = AssetBundleRefMap[url];
            // Counted before any asset is loaded, so each call adds one use; after two loads the
            // bundle survives the first UnloadAssetBundle and is unloaded by the second.
            assetBundleRef.InternalAssetRefCount++;
            // Refreshes the last-used time of this URL and version in Unity's cache.
            Caching.MarkAsUsed(url, version);

            AssetBundle myLoadedAssetBundle = assetBundleRef.AssetBundle;

            if (String.IsNullOrEmpty(assetName))
            {
                // With no asset name given, the first name the bundle lists is used.
                assetName = myLoadedAssetBundle.GetAllAssetNames()[0];
            }

            // Loads the named asset together with its sub-assets of type T, such as a texture's
            // sprites, checking once per frame until the request is done.
            AssetBundleRequest loadRequest = myLoadedAssetBundle.LoadAssetWithSubAssetsAsync<T>(assetName);
            while(!loadRequest.isDone)
            {
                yield return null;
            }

            Object[] assets = loadRequest.allAssets;
            if (assets == null || assets.Length == 0)
            {
                string reason = "No assets were found in asset bundle with url " + url + " and asset name " + assetName;
                StoryPlayerLogger.LogException(reason);
                OnFailureCallback(reason);
                yield break;
            }

            Object objectInsideAsset = assets[0];
            T[] objectsInsideAsset;
            if (objectNamesInsideAsset != null && objectNamesInsideAsset.Length > 0)
            {
                // Keeps only assets whose name is in the requested list, in the loaded order; e.g.
                // requesting a and b when only a and c exist yields just a. It fails only when
                // none match.
                T[] objectsFound = assets.Where(obj => objectNamesInsideAsset.Contains(obj.name)).Cast<T>().ToArray();
                if (objectsFound.Length == 0)
                {
                    string reason = "No object named " + String.Join(",", objectNamesInsideAsset) + "was found inside asset named " + assetName + " at " + url;
                    StoryPlayerLogger.LogException(reason);
                    OnFailureCallback(reason);
                    yield break;
                }
                objectsInsideAsset = objectsFound;
            }
            else
            {
                // With no names requested, only the first loaded asset is returned.
                objectsInsideAsset = new T[] { (T)objectInsideAsset };
            }

            OnSucessCallback(objectsInsideAsset);
        }

        public void PreloadAssetBundle(string url, int version, Action OnSucessCallback, Action<string> OnFailureCallback)
        {
            if (SimulateEditorLoad)
            {
                OnSucessCallback();
            }
            else
            {
                StartCoroutine(LoadAssetBundle(url, version, OnSucessCallback, OnFailureCallback));
            }
        }
            
        /// <summary>
        /// Resolves url to a loaded bundle and calls OnSucessCallback once it is usable. A new URL
        /// is added to the map with LoadingAssetBundle set before the first yield, so a second
        /// caller in the same frame finds the entry and waits rather than downloading twice.
        /// </summary>
        private IEnumerator LoadAssetBundle(string url, int version, Action OnSucessCallback, Action<string> OnFailureCallback)
        {
            StoryPlayerLogger.LogDebug("Loading asset bundle from " + url);
            AssetBundleRef assetBundleRef = new AssetBundleRef();
            {
                AssetBundle myLoadedAssetBundle;
                // Another caller already registered this URL, so wait for its download to finish.
                // If that download failed, the entry is removed and its bundle stays null.
                if (AssetBundleRefMap.ContainsKey(url))
                {
                    assetBundleRef = AssetBundleRefMap[url];
                    while (assetBundleRef.LoadingAssetBundle)
                    {
                        yield return null;
                    }

                    myLoadedAssetBundle = assetBundleRef.AssetBundle;
                    if (myLoadedAssetBundle == null)
                    {
                        OnFailureCallback("Failed to load asset bundle " + url);
                        yield break;
                    }
                }
                else
                {
                    assetBundleRef.InternalAssetRefCount = 0;
                    assetBundleRef.LoadingAssetBundle = true;
                    AssetBundleRefMap.Add(url, assetBundleRef);

                    // WebGL, and file URLs on Android, are read with the WWW class; version is not
                    // passed on this path, so no versioned caching applies.
                    if(Application.platform == RuntimePlatform.WebGLPlayer || (Application.platform == RuntimePlatform.Android && url.StartsWith("file://")))
                    {
                        var www = new WWW(url);
                        yield return www;
                        // Check for errors and if asset bundle is valid.
                        if (!string.IsNullOrEmpty(www.error) || www.assetBundle == null)
                        {
                            string reason = "Failed to load asset bundle " + url + " with error " + www.error;
                            StoryPlayerLogger.LogException(reason);
                            // Both steps are needed: clearing the flag stops waiting callers from
                            // looping, and removing the entry lets a later request try the
                            // download again.
                            AssetBundleRefMap.Remove(url);
                            assetBundleRef.LoadingAssetBundle = false;
                            OnFailureCallback(reason);
                            yield break;
                        }

                        //// If everything went ok load the Asset Bundle from the WWW object or from cache.
                        myLoadedAssetBundle = www.assetBundle;
                    }
                    else
                    {
                        // Other platforms use UnityWebRequestAssetBundle with version as the cache
                        // version and a CRC of zero, which skips the CRC check.
                        var www = UnityWebRequestAssetBundle.GetAssetBundle(url, (uint)version, 0);
                        yield return www.SendWebRequest();

                        if (!string.IsNullOrEmpty(www.error) || ((DownloadHandlerAssetBundle)www.downloadHandler).assetBundle == null)
                        {
                            string reason = "Failed to load asset bundle " + url + " with error " + www.error;
                            StoryPlayerLogger.LogException(reason);
                            AssetBundleRefMap.Remove(url);
                            assetBundleRef.LoadingAssetBundle = false;
                            OnFailureCallback(reason);
                            yield break;
                        }

                        //// If everything went ok load the Asset Bundle from the download handler or from cache.
                        myLoadedAssetBundle = ((DownloadHandlerAssetBundle)www.downloadHandler).assetBundle;                        
                    }

                    assetBundleRef.AssetBundle = myLoadedAssetBundle;
                    // The flag is cleared only after the bundle is stored, so waiting callers read
                    // a non-null bundle.
                    assetBundleRef.LoadingAssetBundle = false;
                }
            }

            OnSucessCallback();
        }

        /// <summary>
        /// Unloads every registered bundle, along with the objects loaded from it, whatever its use
        /// count; entries still downloading have a null bundle and are skipped by
        /// RemoveAssetBundle.
        /// </summary>
        void OnDestroy()
        {
            Dictionary<string, AssetBundleRef>.KeyCollection keys = AssetBundleRefMap.Keys;
            foreach (string key in keys)
            {
                AssetBundleRef bundleRef = AssetBundleRefMap[key];
                RemoveAssetBundle(bundleRef.AssetBundle);
            }

            AssetBundleRefMap.Clear();
        }

        public bool IsAssetBundleLoaded(string url)
        {
            if (SimulateEditorLoad)
            {
                return true;
            }

            // True as soon as a download has been registered, not only once it has finished.
            return AssetBundleRefMap.ContainsKey(url);
        }

        public void UnloadAssetBundle(string url)
        {
            if (SimulateEditorLoad)
            {
                //// there is nothing to decrease in the editor.
            }
            else
            {
                if (AssetBundleRefMap.ContainsKey(url) == false)
                    return;

                AssetBundleRef bundleRef = AssetBundleRefMap[url];
                // A count already at zero, as for a bundle that was only preloaded, is not
                // decremented, so a single call removes it.
                if (bundleRef.InternalAssetRefCount > 0)
                {
                    bundleRef.InternalAssetRefCount--;
                }

                if (bundleRef.InternalAssetRefCount == 0)
                {
                    StoryPlayerLogger.LogDebug("Removing asset bundle for url " + url);
                    RemoveAssetBundle(bundleRef.AssetBundle);

                    AssetBundleRefMap.Remove(url);
                }
            }
        }

        private void RemoveAssetBundle(AssetBundle assetBundle)
        {
            // Unload(true) also destroys objects already loaded from the bundle, so references
            // handed out earlier become invalid.
            if (assetBundle != null)
                assetBundle.Unload(true);
        }

        Dictionary<String, AssetBundleRef> AssetBundleRefMap = new Dictionary<string, AssetBundleRef>();

    }
}
