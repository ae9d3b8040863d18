/*
 * Holds the prefab references used by the game in a single ScriptableObject asset, made reachable
 * through the SingletonScriptableObject base. Its fields are plain references and lists with no
 * logic of their own.
 */
namespace FlyAngry {
    using System.Collections.Generic;
    using UnityEngine;

    /// <summary>
    /// Lets the asset be created from the editor's Assets menu under FlyAngry/Prefab List.
    /// </summary>
    [CreateAssetMenu(fileName = "PrefabList", menuName = "FlyAngry/Prefab List", order = 1)]
    public class PrefabListing : SingletonScriptableObject<PrefabListing> {
        #region Attributes
        public GameObject NerfProjectilePrefab;
        public GameObject EggPrefab;

        public GameObject BalloonMinePrefab;
            
        public GameObject BuildingPigPrefab;
            
        public GameObject PickupEffectPrefab;
        public SpawnPrefabDictionary PList = new SpawnPrefabDictionary();

        public BirdPrefabDictionary BirdList = new BirdPrefabDictionary();
        public SpawnPrefabDictionary MapItemList = new SpawnPrefabDictionary();
        public List<GameObject> BuildingPartList = new List<GameObject>();
        public BirdPrefabDictionary UIBirdList = new BirdPrefabDictionary();
        #endregion
    }
}
