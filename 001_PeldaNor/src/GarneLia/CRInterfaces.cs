using UnityEngine;

namespace GarneLia
{
    /// <summary>
    /// A racing vehicle as hazards and other vehicles see it.
    /// </summary>
    public interface IVehicle
    {
        bool IsRacing { get; }
        VehicleStats Stats { get; }
        void Hit(HitForceType hType, Vector3 forceDir);
    }

    /// <summary>
    /// A hazard that acts on a racing vehicle entering its trigger.
    /// </summary>
    public interface ITrigger
    {
        void Trigger(IVehicle triggerer, GameObject vObj);
    }

    /// <summary>
    /// Marks an obstacle that always crashes a racing vehicle running into it.
    /// </summary>
    public interface IRoadBlock
    {
    }

    public interface IGameActor
    {
        bool Intersect(Bounds other);
    }

    /// <summary>
    /// A pickup a racing vehicle collects by driving through it.
    /// </summary>
    public interface ICollectable
    {
        CollectableType Type { get; }
        void Activate();
    }

    /// <summary>
    /// Settings a spawn point hands to the actor it spawns.
    /// </summary>
    public interface ISpawnPointParameters
    {
    }
}
