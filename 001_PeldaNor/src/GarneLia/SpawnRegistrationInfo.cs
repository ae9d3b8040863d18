/*
 * Where and when an earlier actor spawned, compared against by BaseSpawnPoint.CanSpawn.
 */
using UnityEngine;

namespace GarneLia
{
    public class SpawnRegistrationInfo
    {
        public Vector3 SpawnPosition;
        public float SpawnTime;
    }
}
