/*
 * Holds one level's settings in an editor-created asset. The fields are plain data with defaults:
 * locked, a challenge restriction distance of 5000 and three sling slots.
 */
using System.Collections.Generic;
using UnityEngine;

namespace FlyAngry
{
    /// <summary>
    /// Per-level asset: chunk catalogue, spawn rules, length, checkpoints, seed and sling slots.
    /// </summary>
    [CreateAssetMenu(fileName = "Level Parameters", menuName = "FlyAngry/NewLevel", order = 1)]
    public class LevelParameters : ScriptableObject
    {
        public int LevelID;
        public ChunkList ChunkList;
        public LevelSpawnParameters SpawnParameters;
        public int LevelLength;
        public int CheckPointCount;
        public bool AlwaysUnlocked = false;
        /// <summary>
        /// UnlockedType is a SpawnType, so it names a kind of spawned object and not a bird.
        /// </summary>
        public SpawnType UnlockedType;
        public List<BaseChunk> ChunkSequence;
        public int RNGSeed;
        public bool OverrideSeed;
        public int ChallengeRestrictionDistance = 5000;
        public int Slots = 3;
    }
}
