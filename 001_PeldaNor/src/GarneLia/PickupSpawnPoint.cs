/*
 * Spawn point for ActorType.Farmer. It passes its AI vehicle parameters (waypoint path, base and
 * initial speed) to the spawned actor; the Hippie and Redneck spawn points use the same parameter
 * class.
 */
using UnityEngine;

namespace GarneLia
{
    public class PickupSpawnPoint : BaseSpawnPoint
    {
        public AIVehicleParameters Parameters;
        public override ActorType ActorType => ActorType.Farmer;

        protected override void InitializeSpawnable(GameActor sObj)
        {
            sObj.Initialize(Parameters);
        }
    }

    [System.Serializable]
    public class AIVehicleParameters: ISpawnPointParameters
    {
        public WaypointPath Path;
        public float BaseSpeed;
        public float InitialSpeed;
    }
}
