// Stand-in for UnityEngine.AssetBundle: a "bundle" here is a folder or a .zip archive of plain asset files, loaded like Resources.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;

namespace UnityEngine
{
    public partial class AssetBundle : Object
    {
        static readonly List<AssetBundle> s_Loaded = new List<AssetBundle>();
        internal static void ForgetLoaded() { s_Loaded.Clear(); }

        readonly Dictionary<string, Func<byte[]>> m_Entries = new Dictionary<string, Func<byte[]>>(StringComparer.OrdinalIgnoreCase);
        readonly Dictionary<string, Object> m_Cache = new Dictionary<string, Object>();

        public static AssetBundle LoadFromFile(string path) { return LoadFromFile(path, 0, 0); }

        /// <summary>
        /// crc and offset are ignored, so there is no checksum check and no skipping of leading
        /// bytes as Unity does.
        /// </summary>
        public static AssetBundle LoadFromFile(string path, uint crc, ulong offset)
        {
            if (string.IsNullOrEmpty(path)) return null;
            var bundle = new AssetBundle { name = Path.GetFileName(path.TrimEnd('/', '\\')).ToLowerInvariant() };
            if (Directory.Exists(path))
            {
                foreach (var f in Directory.GetFiles(path, "*", SearchOption.AllDirectories).Where(f => !f.EndsWith(".meta")))
                {
                    string file = f;
                    bundle.m_Entries[Path.GetRelativePath(path, f).Replace('\\', '/')] = () => File.ReadAllBytes(file);
                }
            }
            else if (File.Exists(path))
            {
                try { bundle.ReadZip(File.ReadAllBytes(path)); }
                catch (InvalidDataException) { Debug.LogError("Unable to read header from archive file: " + path); return null; }
            }
            else
            {
                Debug.LogError("Unable to open archive file: " + path);
                return null;
            }
            if (s_Loaded.Any(b => b != null && b.name == bundle.name))
            {
                Debug.LogError("The AssetBundle '" + path + "' can't be loaded because another AssetBundle with the same files is already loaded.");
                return null;
            }
            s_Loaded.Add(bundle);
            return bundle;
        }

        public static AssetBundle LoadFromMemory(byte[] binary)
        {
            var bundle = new AssetBundle { name = "memory" };
            try { bundle.ReadZip(binary); } catch (InvalidDataException) { return null; }
            s_Loaded.Add(bundle);
            return bundle;
        }

        /// <summary>
        /// Loads synchronously and returns an already completed request, whereas Unity's load
        /// finishes on a later frame.
        /// </summary>
        public static AssetBundleCreateRequest LoadFromFileAsync(string path) { return new AssetBundleCreateRequest(LoadFromFile(path)); }

        public static AssetBundleCreateRequest LoadFromFileAsync(string path, uint crc) { return LoadFromFileAsync(path); }

        void ReadZip(byte[] bytes)
        {
            using (var zip = new ZipArchive(new MemoryStream(bytes), ZipArchiveMode.Read))
            {
                foreach (var entry in zip.Entries.Where(e => e.Length > 0 || !e.FullName.EndsWith("/")))
                {
                    var ms = new MemoryStream();
                    using (var s = entry.Open()) s.CopyTo(ms);
                    var data = ms.ToArray();
                    m_Entries[entry.FullName] = () => data;
                }
            }
        }

        string Find(string assetName)
        {
            if (assetName == null) return null;
            string n = assetName.Replace('\\', '/');
            return m_Entries.Keys.FirstOrDefault(k => string.Equals(k, n, StringComparison.OrdinalIgnoreCase))
                ?? m_Entries.Keys.FirstOrDefault(k => string.Equals(Path.GetFileName(k), n, StringComparison.OrdinalIgnoreCase))
                ?? m_Entries.Keys.FirstOrDefault(k => string.Equals(Path.GetFileNameWithoutExtension(k), Path.GetFileNameWithoutExtension(n), StringComparison.OrdinalIgnoreCase)
                                                   && (Path.GetExtension(n) == "" || string.Equals(Path.GetExtension(k), Path.GetExtension(n), StringComparison.OrdinalIgnoreCase)));
        }

        public bool Contains(string name) { return Find(name) != null; }

        public string[] GetAllAssetNames() { return m_Entries.Keys.Select(k => k.ToLowerInvariant()).ToArray(); }

        public Object LoadAsset(string name) { return LoadAsset(name, typeof(Object)); }

        public T LoadAsset<T>(string name) where T : Object { return LoadAsset(name, typeof(T)) as T; }

        public Object LoadAsset(string name, Type type)
        {
            string key = Find(name);
            if (key == null) return null;
            if (Prefab(key) != null) return type.IsInstanceOfType(Prefab(key)) ? Prefab(key) : null;
            Object cached;
            string cacheKey = key + "|" + type.FullName;
            if (m_Cache.TryGetValue(cacheKey, out cached) && cached != null) return cached;
            var asset = AssetFiles.Convert(key, m_Entries[key], type);
            if (asset != null) m_Cache[cacheKey] = asset;
            return asset;
        }

        public AssetBundleRequest LoadAssetAsync(string name) { return LoadAssetAsync(name, typeof(Object)); }

        public AssetBundleRequest LoadAssetAsync<T>(string name) { return LoadAssetAsync(name, typeof(T)); }

        /// <summary>
        /// The request is finished when it is returned; in Unity, the asset becomes available only
        /// on a later frame.
        /// </summary>
        public AssetBundleRequest LoadAssetAsync(string name, Type type) { var a = LoadAsset(name, type); return new AssetBundleRequest(a, a != null ? new[] { a } : new Object[0]); }

        /// <summary>
        /// Only the main asset is returned; Unity also includes its sub-assets, such as sprites
        /// sliced from a texture.
        /// </summary>
        public AssetBundleRequest LoadAssetWithSubAssetsAsync(string name) { return LoadAssetAsync(name); }

        public AssetBundleRequest LoadAssetWithSubAssetsAsync(string name, Type type) { return LoadAssetAsync(name, type); }

        public void Unload(bool unloadAllLoadedObjects)
        {
            s_Loaded.Remove(this);
            if (unloadAllLoadedObjects)
                foreach (var a in m_Cache.Values) if (a != null) Destroy(a);
            m_Cache.Clear();
        }
    }

    public partial class AssetBundleCreateRequest : AsyncOperation
    {
        readonly AssetBundle m_Bundle;
        public AssetBundleCreateRequest() { }
        internal AssetBundleCreateRequest(AssetBundle bundle) { m_Bundle = bundle; Complete(); }
        public AssetBundle assetBundle { get { return m_Bundle; } }
    }

    public partial class AssetBundleRequest : ResourceRequest
    {
        readonly Object[] m_All;
        public AssetBundleRequest() { }
        internal AssetBundleRequest(Object asset, Object[] all) : base(asset) { m_All = all; }
        public Object[] allAssets { get { return m_All ?? new Object[0]; } }
    }
}
