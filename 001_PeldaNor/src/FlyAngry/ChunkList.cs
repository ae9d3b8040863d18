/*
 * Asset that maps each chunk type to its length types and each length type to a list of prefabs,
 * tagged with a scenery type. ChunkManager picks a length key first and then a prefab from that
 * key's list.
 */
using System.Collections.Generic;
using UnityEngine;

namespace FlyAngry
{
    [CreateAssetMenu(fileName = "ChunkList", menuName = "FlyAngry/PathwayChunk List", order = 1)]
    public class ChunkList : ScriptableObject
    {
        public SceneryType SceneryType;

        /// <summary>
        /// The ChunkTypeList for the Challenge key is read only at its Quadruple length by
        /// ChunkManager.
        /// </summary>
        public ChunkTypeDictionary TypeDictionary = new ChunkTypeDictionary();

    }

    [System.Serializable]
    public class ChunkTypeList
    {
        public LengthTypeDictionary LengthDictionary;
    }

    [System.Serializable]
    public class LengthTypeList
    {
        public List<GameObject> PrefabList;
    }

    [System.Serializable]
    public class ChunkTypeDictionary : SDictionary<ChunkType, ChunkTypeList>
    {
    }

    [System.Serializable]
    public class LengthTypeDictionary : SDictionary<LengthType, LengthTypeList>
    {
    }
}
