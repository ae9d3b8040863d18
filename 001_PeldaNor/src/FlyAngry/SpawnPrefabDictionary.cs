/*
 * Concrete serializable dictionaries that map spawn types and bird types to prefabs.
 */
using UnityEngine;

namespace FlyAngry
{
    [System.Serializable]
    public class SpawnPrefabDictionary : SDictionary<SpawnType, GameObject>
    {
    }

    [System.Serializable]
    public class BirdPrefabDictionary : SDictionary<FlierType, GameObject>
    {
    }
}
