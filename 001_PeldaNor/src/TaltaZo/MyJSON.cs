using System.IO;
using System.Text;
using UnityEngine;

namespace TaltaZo
{
    /// <summary>
    /// Saves and loads an object as JSON bytes (JsonUtility rules) at a full path.
    /// </summary>
    public static class MyJSON
    {
        /// <summary>
        /// The stored object, or default when the file is missing or unreadable.
        /// </summary>
        public static T LoadInfoBytes<T>(string path)
        {
            if (!File.Exists(path))
            {
                return default(T);
            }
            try
            {
                return JsonUtility.FromJson<T>(Encoding.UTF8.GetString(File.ReadAllBytes(path)));
            }
            catch (System.Exception e)
            {
                Log.Error("MyJSON: cannot read " + path + ": " + e.Message);
                return default(T);
            }
        }

        public static void SaveInfoBytes<T>(T info, string path)
        {
            var folder = Path.GetDirectoryName(path);
            if (!string.IsNullOrEmpty(folder))
            {
                Directory.CreateDirectory(folder);
            }
            File.WriteAllBytes(path, Encoding.UTF8.GetBytes(JsonUtility.ToJson(info)));
        }
    }
}
