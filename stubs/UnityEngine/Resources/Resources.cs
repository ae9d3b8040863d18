// Stand-in for UnityEngine.Resources: loads assets from files under <RootPath>/001_PeldaNor/Resources (text as TextAsset, missing art as blank placeholders).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public partial class Resources
    {
        static string s_RootPath;
        static readonly Dictionary<string, Object> s_Cache = new Dictionary<string, Object>();
        static readonly Dictionary<string, Object> s_Registered = new Dictionary<string, Object>(StringComparer.OrdinalIgnoreCase);

        /// <summary>Project root holding 001_PeldaNor/Resources; default: searched upwards from AppContext.BaseDirectory, else the engine host's project root.</summary>
        public static string RootPath
        {
            get
            {
                if (s_RootPath == null)
                {
                    var dir = new DirectoryInfo(AppContext.BaseDirectory);
                    while (dir != null && !Directory.Exists(Path.Combine(dir.FullName, "001_PeldaNor", "Resources")))
                        dir = dir.Parent;
                    s_RootPath = dir != null ? dir.FullName : EngineHost.ProjectRoot;
                }
                return s_RootPath;
            }
            set { s_RootPath = value; s_Cache.Clear(); }
        }

        public static string ResourcesFolder { get { return Path.Combine(RootPath, "001_PeldaNor", "Resources"); } }

        /// <summary>Host hook: an object (e.g. a prefab built in code) answered for a path that has no file.</summary>
        public static void Register(string path, Object asset) { s_Registered[Normalize(path)] = asset; }

        public static void ClearRegistered() { s_Registered.Clear(); s_Cache.Clear(); }

        public static Object Load(string path) { return Load(path, typeof(Object)); }

        public static T Load<T>(string path) where T : Object { return Load(path, typeof(T)) as T; }

        public static Object Load(string path, Type systemTypeInstance)
        {
            if (path == null) return null;
            string key = Normalize(path);
            Object registered;
            if (s_Registered.TryGetValue(key, out registered) && registered != null && systemTypeInstance.IsInstanceOfType(registered))
                return registered;
            if (registered is GameObject && typeof(Component).IsAssignableFrom(systemTypeInstance))
                return ((GameObject)registered).GetComponent(systemTypeInstance);
            string cacheKey = key + "|" + systemTypeInstance.FullName;
            Object cached;
            if (s_Cache.TryGetValue(cacheKey, out cached) && cached != null) return cached;
            Object asset = null;
            foreach (var file in FindFiles(key))
            {
                asset = FromFile(file, systemTypeInstance);
                if (asset != null) break;
            }
            // Missing textures, sprites and audio clips come back as blank 2x2 or one-sample
            // placeholders here, where Unity's Load returns null.
            if (asset == null) asset = Placeholder(key, systemTypeInstance);
            if (asset != null) s_Cache[cacheKey] = asset;
            return asset;
        }

        public static Object[] LoadAll(string path) { return LoadAll(path, typeof(Object)); }

        public static T[] LoadAll<T>(string path) where T : Object { return LoadAll(path, typeof(T)).Cast<T>().ToArray(); }

        public static Object[] LoadAll(string path, Type systemTypeInstance)
        {
            string key = Normalize(path ?? "");
            var result = new List<Object>();
            var dir = Path.Combine(ResourcesFolder, key);
            if (Directory.Exists(dir))
            {
                foreach (var file in Directory.GetFiles(dir, "*", SearchOption.AllDirectories).Where(f => !f.EndsWith(".meta")).OrderBy(f => f, StringComparer.Ordinal))
                {
                    string rel = Path.GetRelativePath(ResourcesFolder, file).Replace('\\', '/');
                    rel = rel.Substring(0, rel.Length - Path.GetExtension(rel).Length);
                    var asset = Load(rel, systemTypeInstance);
                    if (asset != null && !result.Contains(asset)) result.Add(asset);
                }
            }
            else
            {
                var single = FindFiles(key).Any() ? Load(key, systemTypeInstance) : null;
                if (single != null) result.Add(single);
            }
            return result.ToArray();
        }

        public static ResourceRequest LoadAsync(string path) { return LoadAsync(path, typeof(Object)); }

        public static ResourceRequest LoadAsync<T>(string path) where T : Object { return LoadAsync(path, typeof(T)); }

        /// <summary>
        /// Completes synchronously, unlike Unity's LoadAsync, which finishes on a later frame.
        /// </summary>
        public static ResourceRequest LoadAsync(string path, Type type)
        {
            return new ResourceRequest(Load(path, type));
        }

        /// <summary>
        /// Only drops the cache entries; the object is not freed as it is by Unity's UnloadAsset,
        /// and a later Load builds a new instance from the file.
        /// </summary>
        public static void UnloadAsset(Object assetToUnload)
        {
            foreach (var k in s_Cache.Where(p => ReferenceEquals(p.Value, assetToUnload)).Select(p => p.Key).ToList())
                s_Cache.Remove(k);
        }

        /// <summary>
        /// Clears every cached asset, used or not, and destroys none of them, then returns an
        /// already finished operation; Unity frees only the assets nothing references.
        /// </summary>
        public static AsyncOperation UnloadUnusedAssets()
        {
            s_Cache.Clear();
            return ResourceRequest.Completed();
        }

        static string Normalize(string path)
        {
            return path.Replace('\\', '/').Trim('/');
        }

        static IEnumerable<string> FindFiles(string key)
        {
            string dir = Path.Combine(ResourcesFolder, Path.GetDirectoryName(key) ?? "");
            string name = Path.GetFileName(key);
            if (!Directory.Exists(dir))
            {
                dir = FindDirIgnoreCase(ResourcesFolder, Path.GetDirectoryName(key));
                if (dir == null) return Enumerable.Empty<string>();
            }
            return Directory.GetFiles(dir)
                .Where(f => !f.EndsWith(".meta", StringComparison.OrdinalIgnoreCase))
                .Where(f => string.Equals(Path.GetFileNameWithoutExtension(f), name, StringComparison.OrdinalIgnoreCase)
                         || string.Equals(Path.GetFileName(f), name, StringComparison.OrdinalIgnoreCase))
                .OrderBy(f => f, StringComparer.Ordinal);
        }

        static string FindDirIgnoreCase(string root, string rel)
        {
            if (string.IsNullOrEmpty(rel)) return Directory.Exists(root) ? root : null;
            string current = root;
            foreach (var part in rel.Replace('\\', '/').Split('/'))
            {
                if (!Directory.Exists(current)) return null;
                current = Directory.GetDirectories(current).FirstOrDefault(d => string.Equals(Path.GetFileName(d), part, StringComparison.OrdinalIgnoreCase));
                if (current == null) return null;
            }
            return current;
        }

        static Object FromFile(string file, Type type)
        {
            return AssetFiles.Convert(Path.GetFileName(file), () => File.ReadAllBytes(file), type);
        }

        internal static Object Placeholder(string key, Type type)
        {
            string name = Path.GetFileName(key);
            Object asset = null;
            if (type == typeof(Texture2D) || type == typeof(Texture))
                asset = new Texture2D(2, 2);
            else if (type == typeof(Sprite))
                asset = Sprite.Create(new Texture2D(2, 2), new Rect(0, 0, 2, 2), new Vector2(0.5f, 0.5f));
            else if (type == typeof(AudioClip))
                asset = AudioClip.Create(name, 1, 1, 44100, false);
            if (asset != null) asset.name = name;
            return asset;
        }
    }
}
