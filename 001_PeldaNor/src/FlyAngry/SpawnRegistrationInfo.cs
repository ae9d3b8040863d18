/*
 * Plain data pairing a spawn position with a spawn time.
 */
using UnityEngine;

namespace FlyAngry
{
    public class SpawnRegistrationInfo
    {
        public Vector3 SpawnPosition;
        public float SpawnTime;
    }
}
