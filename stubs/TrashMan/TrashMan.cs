// Stand-in for TrashMan (object pooling): spawn reuses a despawned copy of the prefab or makes a new one.
using System.Collections.Generic;
using UnityEngine;

public partial class TrashMan
{
    static readonly Dictionary<GameObject, Stack<GameObject>> _Pools = new Dictionary<GameObject, Stack<GameObject>>();
    static readonly Dictionary<GameObject, GameObject> _PrefabOf = new Dictionary<GameObject, GameObject>();

    public static GameObject spawn(GameObject prefab)
    {
        Stack<GameObject> pool;
        while (_Pools.TryGetValue(prefab, out pool) && pool.Count > 0)
        {
            var pooled = pool.Pop();
            if (pooled != null)
            {
                pooled.SetActive(true);
                return pooled;
            }
        }
        var go = Object.Instantiate(prefab);
        _PrefabOf[go] = prefab;
        return go;
    }

    public static void despawn(GameObject go)
    {
        GameObject prefab;
        if (go == null || !_PrefabOf.TryGetValue(go, out prefab))
        {
            if (go != null)
                Object.Destroy(go);
            return;
        }
        go.SetActive(false);
        Stack<GameObject> pool;
        if (!_Pools.TryGetValue(prefab, out pool))
            _Pools[prefab] = pool = new Stack<GameObject>();
        pool.Push(go);
    }
}
