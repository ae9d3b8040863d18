/*
 * Singleton asset holding inspector-filled lookups from actor types and vehicle types to prefabs,
 * plus campaign map actor prefabs and building parts. BaseSpawnPoint reads ActorList to choose
 * what to spawn.
 */
using System.Collections.Generic;
using UnityEngine;

namespace GarneLia
{
    [CreateAssetMenu(fileName = "PrefabDatabase", menuName = "GarneLia/Prefab Database", order = 1)]
    public class PrefabDatabase : SingletonScriptableObject<PrefabDatabase>
    {
        public ActorPrefabDictionary ActorList = new ActorPrefabDictionary();
        public ActorPrefabDictionary CampaignMapActorList = new ActorPrefabDictionary();
        public VehiclePrefabDictionary VehicleList = new VehiclePrefabDictionary();
        public List<GameObject> BuildingPartList = new List<GameObject>();
        
    }

    [System.Serializable]
    public class ActorPrefabDictionary : SDictionary<ActorType, GameObject>
    {
        /// <summary>
        /// Returns the ISpawnable component of the stored prefab asset itself, not of a spawned
        /// instance, or null when the type has no entry.
        /// </summary>
        public ISpawnable GetSpawnable(ActorType aType)
        {
            if (ContainsKey( aType))
            {
                return this[aType].GetComponent<ISpawnable>();
            }

            return null;
        }
    }

    [System.Serializable]
    public class VehiclePrefabDictionary : SDictionary<VehicleType, GameObject>
    {
        /// <summary>
        /// Same lookup as the actor version, for vehicle prefabs.
        /// </summary>
        public ISpawnable GetSpawnable(VehicleType vType)
        {
            if (ContainsKey(vType))
            {
                return this[vType].GetComponent<ISpawnable>();
            }

            return null;
        }
    }
    
    public class QRUnlockVehicleInfo
    {
        public string QRCode;
    }
}
