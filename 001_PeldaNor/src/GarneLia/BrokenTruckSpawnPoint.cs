/*
 * Spawn point that spawns the prefab registered for ActorType.BrokenTruck.
 */
using UnityEngine;

namespace GarneLia
{
    public class BrokenTruckSpawnPoint : BaseSpawnPoint
    {
        public override ActorType ActorType => ActorType.BrokenTruck;
    }
}
