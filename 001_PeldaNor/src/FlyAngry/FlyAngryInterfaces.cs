using UnityEngine;

namespace FlyAngry
{
    /// <summary>
    /// A time source TimeManager scales by group.
    /// </summary>
    public interface IClock
    {
        ClockGroup Group { get; }
        void SetClockScale(float cScale);
        void Pause();
        void Resume();
    }

    /// <summary>
    /// One component whose speed follows its clock.
    /// </summary>
    public interface IClockComponent
    {
        object Component { get; }
        void AdjustProperties(float timeScale);
    }

    /// <summary>
    /// A pickup the flier pulls in once it comes close.
    /// </summary>
    public interface ICollectable
    {
        CollectableType Type { get; }
        GameObject GameObject { get; }
        bool Activated { get; }
        void StartMagnet(Transform target);
    }

    /// <summary>
    /// Something a flier can smash.
    /// </summary>
    public interface IBreakable
    {
        bool Destroyed { get; }
        void Activate();
        void Break(Vector3 pos, float force);
    }

    public interface IFlier
    {
    }

    /// <summary>
    /// What a chunk keeps of each object it spawned.
    /// </summary>
    public interface ISpawnable
    {
        bool SelfDespawn { get; }
        void Despawn();
        bool Intersect(Bounds other);
    }

    /// <summary>
    /// Settings a spawn point hands to the object it spawns.
    /// </summary>
    public interface ISpawnPointParameters
    {
    }
}
