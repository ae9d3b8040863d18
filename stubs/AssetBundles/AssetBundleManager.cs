// Stand-in for AssetBundles (Unity's AssetBundleManager sample): the bundle source url and the manifest load, over the engine stand-in's AssetBundle.
using System.Collections;
using UnityEngine;

namespace AssetBundles
{
    public static partial class Utility
    {
        /// <summary>The folder name bundles are built into for the running platform.</summary>
        public static string GetPlatformName()
        {
            switch (Application.platform)
            {
                case RuntimePlatform.Android: return "Android";
                case RuntimePlatform.IPhonePlayer: return "iOS";
                case RuntimePlatform.WindowsPlayer:
                case RuntimePlatform.WindowsEditor: return "Windows";
                case RuntimePlatform.OSXPlayer:
                case RuntimePlatform.OSXEditor: return "OSX";
                case RuntimePlatform.WebGLPlayer: return "WebGL";
                default: return "Linux";
            }
        }
    }

    public partial class AssetBundleManager
    {
        public static string BaseDownloadingURL { get; private set; }

        /// <summary>The manifest bundle once Initialize has loaded it (null when it was not found).</summary>
        public static AssetBundle ManifestBundle { get; private set; }

        public static void SetSourceAssetBundleURL(string absolutePath)
        {
            if (!absolutePath.EndsWith("/"))
                absolutePath += "/";
            BaseDownloadingURL = absolutePath;
        }

        /// <summary>Loads the manifest bundle named after the platform from the source url.</summary>
        public static AssetBundleLoadManifestOperation Initialize()
        {
            string manifestName = Utility.GetPlatformName();
            if (ManifestBundle != null)
            {
                ManifestBundle.Unload(true);
                ManifestBundle = null;
            }
            string path = BaseDownloadingURL + manifestName;
            if (System.IO.Directory.Exists(path) || System.IO.File.Exists(path))
                ManifestBundle = AssetBundle.LoadFromFile(path);
            else
                Debug.LogWarning("AssetBundleManager: no manifest bundle at " + path + "; bundles load from their files.");
            return new AssetBundleLoadManifestOperation(manifestName);
        }
    }

    /// <summary>Finishes in the frame after it starts, as the manifest is read from a local file.</summary>
    public partial class AssetBundleLoadManifestOperation : IEnumerator
    {
        bool m_Started;

        public string AssetBundleName { get; private set; }

        public AssetBundleLoadManifestOperation(string assetBundleName) { AssetBundleName = assetBundleName; }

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
