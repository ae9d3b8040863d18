// Stand-in for UnityEngine.AssetBundle (prefabs): a bundle's `.prefab` file stands for the prefab the host built under that name, as a scene file stands for its set-up.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public partial class AssetBundle
    {
        static readonly Dictionary<string, GameObject> s_Prefabs = new Dictionary<string, GameObject>(StringComparer.OrdinalIgnoreCase);

        /// <summary>The prefab that a bundle's file of this name (e.g. `avatarframeprefab.prefab`) holds.</summary>
        public static void RegisterPrefab(string name, GameObject prefab) { s_Prefabs[name] = prefab; }

        internal static GameObject RegisteredPrefab(string name) { GameObject prefab; return s_Prefabs.TryGetValue(name, out prefab) ? prefab : null; }
    }
}
