// Stand-in for UnityEngine.AssetBundle (prefabs): a bundle's .prefab entry is answered with the prefab the host registers under its name, as the prefab file holds it.
using System.Collections.Generic;

namespace UnityEngine
{
    public partial class AssetBundle
    {
        static readonly Dictionary<string, GameObject> s_Prefabs = new Dictionary<string, GameObject>(System.StringComparer.OrdinalIgnoreCase);

        /// <summary>Host hook: what a prefab file of that name holds.</summary>
        public static void RegisterPrefab(GameObject prefab) { s_Prefabs[prefab.name] = prefab; }

        static Object Prefab(string key)
        {
            GameObject prefab;
            return key.EndsWith(".prefab", System.StringComparison.OrdinalIgnoreCase) && s_Prefabs.TryGetValue(System.IO.Path.GetFileNameWithoutExtension(key), out prefab) && prefab != null ? prefab : null;
        }
    }
}
