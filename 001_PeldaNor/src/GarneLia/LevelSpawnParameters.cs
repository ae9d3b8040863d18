/*
 * Designer-created asset mapping each actor type to its spawn requirements.
 * BaseSpawnPoint.CanSpawn reads MinDistance and MinSpawnTime, and a value of zero or less disables
 * that check.
 */
using UnityEngine;

namespace GarneLia
{
    [CreateAssetMenu(fileName = "LevelSpawnParameters", menuName = "GarneLia/Level Spawn Parameters", order = 1)]
    public class LevelSpawnParameters : ScriptableObject
    {
        public SpawnRequirementsDictionary SpawnRequirementsDictionary;
    }

    [System.Serializable]
    public class SpawnRequirementsDictionary : SDictionary<ActorType, SpawnRequirements>
    {
    }

    [System.Serializable]
    public class SpawnRequirements
    {
        public float MinDistance;
        public float MinSpawnTime;
        public int Weight;
    }
}
