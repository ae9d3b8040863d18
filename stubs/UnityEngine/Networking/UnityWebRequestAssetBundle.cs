// Stand-in for UnityEngine.Networking.UnityWebRequestAssetBundle and UnityEngine.Caching: a bundle download is a plain request whose bytes become an AssetBundle; the cache only records versions.
using System.Collections.Generic;

namespace UnityEngine.Networking
{
    public static partial class UnityWebRequestAssetBundle
    {
        public static UnityWebRequest GetAssetBundle(string uri) { return GetAssetBundle(uri, 0u); }

        public static UnityWebRequest GetAssetBundle(string uri, uint crc)
        {
            return new UnityWebRequest(uri, UnityWebRequest.kHttpVerbGET, new DownloadHandlerAssetBundle(uri, crc), null);
        }

        public static UnityWebRequest GetAssetBundle(string uri, uint version, uint crc)
        {
            Caching.Record(uri, version);
            return GetAssetBundle(uri, crc);
        }
    }
}

namespace UnityEngine
{
    public static partial class Caching
    {
        static readonly Dictionary<string, HashSet<uint>> s_Versions = new Dictionary<string, HashSet<uint>>();

        internal static void Record(string url, uint version)
        {
            if (url == null) return;
            HashSet<uint> set;
            if (!s_Versions.TryGetValue(url, out set)) s_Versions[url] = set = new HashSet<uint>();
            set.Add(version);
        }

        /// <summary>True when that version of the url was downloaded before (and is now marked as used).</summary>
        public static bool MarkAsUsed(string url, int version)
        {
            HashSet<uint> set;
            return url != null && s_Versions.TryGetValue(url, out set) && set.Contains((uint)version);
        }
    }
}
