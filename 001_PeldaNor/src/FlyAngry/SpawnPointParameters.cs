using System;

namespace FlyAngry
{
    /// <summary>
    /// Draft strength and reach for fans and vacuum machines.
    /// </summary>
    [Serializable]
    public class FanParameters : ISpawnPointParameters
    {
        public float ForceDrag;
        public float DragLength;
    }

    /// <summary>
    /// Height range, in floors, of towers and pig buildings.
    /// </summary>
    [Serializable]
    public class TowerParameters : ISpawnPointParameters
    {
        public int MinHeight;
        public int MaxHeight;
    }

    [Serializable]
    public class AAGunParameters : ISpawnPointParameters
    {
        public float Reload;
        public float ProjectileSpeed;
        public float AimMaxAngle;
    }
}
