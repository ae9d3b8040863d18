// Stand-in for AssetBundles (Unity's AssetBundleManager sample), Creator part: loading an asset from a bundle folder or file under the source url, and unloading it.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace AssetBundles
{
    public partial class AssetBundleManager
    {
        static readonly Dictionary<string, AssetBundle> s_LoadedBundles = new Dictionary<string, AssetBundle>(StringComparer.OrdinalIgnoreCase);
        static readonly Dictionary<string, UnityEngine.Object> s_Registered = new Dictionary<string, UnityEngine.Object>(StringComparer.OrdinalIgnoreCase);

        /// <summary>Host hook: an object built in code (e.g. a prefab) answered for an asset that no bundle file holds.</summary>
        public static void Register(string assetBundleName, string assetName, UnityEngine.Object asset)
        {
            s_Registered[assetBundleName + "/" + assetName] = asset;
        }

        public static IEnumerable<string> LoadedBundleNames { get { return s_LoadedBundles.Keys; } }

        public static AssetBundleLoadAssetOperation LoadAssetAsync(string assetBundleName, string assetName, Type type)
        {
            UnityEngine.Object asset;
            if (!s_Registered.TryGetValue(assetBundleName + "/" + assetName, out asset) || asset == null)
            {
                asset = null;
                AssetBundle bundle;
                if (!s_LoadedBundles.TryGetValue(assetBundleName, out bundle) || bundle == null)
                {
                    // Reads the bundle at once with LoadFromFile and loads no dependencies, unlike
                    // the AssetBundleManager sample, which loads the bundle and the dependencies
                    // its manifest lists in the background.
                    bundle = BaseDownloadingURL == null ? null : AssetBundle.LoadFromFile(BaseDownloadingURL + assetBundleName);
                    if (bundle != null)
                        s_LoadedBundles[assetBundleName] = bundle;
                }
                if (bundle != null)
                    asset = bundle.LoadAsset(assetName, type);
            }
            else
            {
                s_LoadedBundles[assetBundleName] = null;
            }
            if (asset == null)
                Debug.LogError("AssetBundleManager: no asset " + assetName + " in bundle " + assetBundleName);
            return new AssetBundleLoadAssetOperation(asset);
        }

        public static void UnloadAssetBundle(string assetBundleName)
        {
            AssetBundle bundle;
            if (s_LoadedBundles.TryGetValue(assetBundleName, out bundle))
            {
                if (bundle != null)
                    bundle.Unload(false);
                s_LoadedBundles.Remove(assetBundleName);
            }
        }
    }

    /// <summary>Finishes in the frame after it starts, as bundles are read from local files.</summary>
    public partial class AssetBundleLoadAssetOperation : IEnumerator
    {
        readonly UnityEngine.Object m_Asset;
        bool m_Started;

        public AssetBundleLoadAssetOperation(UnityEngine.Object asset) { m_Asset = asset; }

        /// <summary>
        /// Gives the asset before the operation is iterated, while the sample's GetAsset gives null
        /// until the load is done.
        /// </summary>
        public T GetAsset<T>() where T : UnityEngine.Object { return m_Asset as T; }

        public bool IsDone() { return m_Started; }

        public object Current { get { return null; } }

        public bool MoveNext()
        {
            if (m_Started) return false;
            m_Started = true;
            return true;
        }

        public void Reset() { m_Started = false; }
    }
}
