/*
 * Designer-created asset describing one level: its chunk list and ordered chunk sequence, spawn
 * parameters, length and checkpoint count. It also holds unlock settings, a random seed with an
 * override switch, and a challenge restriction distance defaulting to 5000.
 */
using System.Collections.Generic;
using UnityEngine;

namespace GarneLia
{
    [CreateAssetMenu(fileName = "Level Parameters", menuName = "GarneLia/NewLevel", order = 1)]
    public class LevelParameters: ScriptableObject
    {
      	public int LevelID;
        public ChunkList ChunkList;
        public LevelSpawnParameters SpawnParameters;
        public int LevelLength;
        public int CheckPointCount;
        public bool AlwaysUnlocked = false;
        public ActorType UnlockedType;
        public List<BaseChunk> ChunkSequence;
        public int RNGSeed;
        public bool OverrideSeed; 
        public int ChallengeRestrictionDistance = 5000; 

    }
}
