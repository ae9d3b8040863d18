using UnityEngine;

namespace FlyAngry
{
    /// <summary>
    /// Per-level rules for how often and how close each spawn type may appear.
    /// </summary>
    [CreateAssetMenu(fileName = "LevelSpawnParameters", menuName = "FlyAngry/Level Spawn Parameters", order = 1)]
    public class LevelSpawnParameters : ScriptableObject
    {
        public SpawnRequirmentsDictionary SpawnRequirmentsDictionary = new SpawnRequirmentsDictionary();
    }

    [System.Serializable]
    public class SpawnRequirmentsDictionary : SDictionary<SpawnType, SpawnRequirements>
    {
    }

    [System.Serializable]
    public class SpawnRequirements
    {
        /// <summary>
        /// Replaces the spawn point's own weight; 0 or less leaves the type out.
        /// </summary>
        public int Weight;
        /// <summary>
        /// Minimum z gap since the last spawn of the type; 0 or less turns the check off.
        /// </summary>
        public float MinDistance;
        /// <summary>
        /// Minimum seconds since the last spawn of the type; 0 or less turns the check off.
        /// </summary>
        public float MinSpawnTime;
    }
}
