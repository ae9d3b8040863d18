/*
 * Singleton asset mapping each vehicle type to its display data: name, unlocked and locked
 * portraits, and stats for base speed, acceleration, maximum fuel and strength, all filled in the
 * inspector.
 */
using UnityEngine;

namespace GarneLia
{
    [CreateAssetMenu(fileName = "VehicleDB", menuName = "GarneLia/Vehicle DB", order = 1)]
    public class VehicleDB : SingletonScriptableObject<VehicleDB>
    {
        public VehicleDBDictionary VehicleList = new VehicleDBDictionary();
    }

    [System.Serializable]
    public class VehicleDBDictionary : SDictionary<VehicleType, VehicleData>
    {
    }
    
    [System.Serializable]
    public class VehicleData
    {
        public VehicleType VehicleType;
        public string VehicleName;
        public Sprite Portrait;
        public Sprite LockedPortrait;
        public VehicleStats Stats;
    }
    
    [System.Serializable]
    public class VehicleStats
    {
        public float BaseSpeed;
        public float Acceleration;
        public float MaxFuel;
        public float Strength;
    }
}
