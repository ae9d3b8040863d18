/*
 * Asset for one scenery type that lists chunk prefabs by chunk type and then by length type; the
 * small serializable classes close the generic SDictionary and wrap each level of the nesting.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace GarneLia
{
    [Serializable]
    public class ChunkTypeDictionary : SDictionary<ChunkType, ChunkTypeList>
    {
        
    }

    [Serializable]
    public class LengthTypeDictionary : SDictionary<LengthType, LengthTypeList>
    {
        
    }
    
    [Serializable]
    public class ChunkTypeList
    {
        public LengthTypeDictionary LengthDictionary;
    }

    [Serializable]
    public class LengthTypeList
    {
        /// <summary>
        /// Candidate prefabs for one chunk type and length pair.
        /// </summary>
        public List<GameObject> PrefabList;
    }
    
    [CreateAssetMenu(fileName = "ChunkList", menuName = "GarneLia/PathwayChunk List", order = 1)]
    public class ChunkList : ScriptableObject
    {
        public SceneryType SceneryType;
        public ChunkTypeDictionary TypeDictionary = new ChunkTypeDictionary();
    }
}
