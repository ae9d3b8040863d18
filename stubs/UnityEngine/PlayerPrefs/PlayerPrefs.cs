// Stand-in for UnityEngine.PlayerPrefs: key/value store kept in a JSON file under Application.persistentDataPath.
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace UnityEngine
{
    public partial class PlayerPrefsException : System.Exception
    {
        public PlayerPrefsException(string error) : base(error) { }
    }

    public partial class PlayerPrefs
    {
        class Store
        {
            public Dictionary<string, int> Ints = new Dictionary<string, int>();
            public Dictionary<string, float> Floats = new Dictionary<string, float>();
            public Dictionary<string, string> Strings = new Dictionary<string, string>();
        }

        static readonly object s_Lock = new object();
        static Store s_Store;
        static string s_LoadedFrom;

        public const string FileName = "PlayerPrefs.json";

        static string FilePath { get { return Path.Combine(Application.persistentDataPath ?? "", FileName); } }

        /// <summary>The store for the current persistentDataPath (re-read when the host points that path elsewhere).</summary>
        static Store Current
        {
            get
            {
                string path = FilePath;
                if (s_Store == null || s_LoadedFrom != path)
                {
                    s_LoadedFrom = path;
                    s_Store = File.Exists(path) ? (JsonConvert.DeserializeObject<Store>(File.ReadAllText(path)) ?? new Store()) : new Store();
                }
                return s_Store;
            }
        }

        /// <summary>
        /// Each setter writes the whole file to disk at once, whereas Unity keeps changes in memory
        /// and writes them only on Save or when the application quits.
        /// </summary>
        public static void SetInt(string key, int value) { lock (s_Lock) { var s = Current; Remove(s, key); s.Ints[key] = value; Save(); } }
        public static void SetFloat(string key, float value) { lock (s_Lock) { var s = Current; Remove(s, key); s.Floats[key] = value; Save(); } }
        public static void SetString(string key, string value) { lock (s_Lock) { var s = Current; Remove(s, key); s.Strings[key] = value ?? ""; Save(); } }

        public static int GetInt(string key) { return GetInt(key, 0); }
        public static int GetInt(string key, int defaultValue) { lock (s_Lock) { int v; return Current.Ints.TryGetValue(key, out v) ? v : defaultValue; } }
        public static float GetFloat(string key) { return GetFloat(key, 0f); }
        public static float GetFloat(string key, float defaultValue) { lock (s_Lock) { float v; return Current.Floats.TryGetValue(key, out v) ? v : defaultValue; } }
        public static string GetString(string key) { return GetString(key, ""); }
        public static string GetString(string key, string defaultValue) { lock (s_Lock) { string v; return Current.Strings.TryGetValue(key, out v) ? v : defaultValue; } }

        public static bool HasKey(string key)
        {
            lock (s_Lock) { var s = Current; return s.Ints.ContainsKey(key) || s.Floats.ContainsKey(key) || s.Strings.ContainsKey(key); }
        }

        public static void DeleteKey(string key) { lock (s_Lock) { Remove(Current, key); Save(); } }

        /// <summary>
        /// DeleteAll also writes the empty store to disk immediately, while Unity defers that write
        /// until Save or quit.
        /// </summary>
        public static void DeleteAll() { lock (s_Lock) { s_Store = new Store(); s_LoadedFrom = FilePath; Save(); } }

        public static void Save()
        {
            lock (s_Lock)
            {
                var s = Current;
                string path = FilePath;
                string dir = Path.GetDirectoryName(path);
                if (!string.IsNullOrEmpty(dir)) Directory.CreateDirectory(dir);
                File.WriteAllText(path, JsonConvert.SerializeObject(s, Formatting.Indented));
            }
        }

        static void Remove(Store s, string key)
        {
            s.Ints.Remove(key);
            s.Floats.Remove(key);
            s.Strings.Remove(key);
        }
    }
}
