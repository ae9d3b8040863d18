using UnityEngine;

namespace FlyAngry
{
    /// <summary>
    /// Marks a place on a chunk where one spawn type can appear. The spawned object comes from the
    /// main pool and is placed on the point; the point's bounds stand for it in overlap checks.
    /// </summary>
    public class BaseSpawnPoint : MonoBehaviour
    {
        public SpawnType SpawnType;
        public Bounds SpawnBounds;
        public int Weight;
        [Range(-10, 10)] public float GoodnessLevel;
        public bool IgnoreBounds;

        public BaseChunk Owner { get; protected set; }

        /// <summary>
        /// Parameters handed to the spawned object; plain points pass none.
        /// </summary>
        protected virtual ISpawnPointParameters GetParameters()
        {
            return null;
        }

        protected virtual GameObject GetSpawnPrefab()
        {
            if (PrefabListing.Instance.PList.ContainsKey(SpawnType))
            {
                return PrefabListing.Instance.PList[SpawnType];
            }

            Debug.LogError(SpawnType + " has not been associated with a prefab!");
            return null;
        }

        /// <summary>
        /// With no rules or no previous spawn of this type nothing blocks spawning; otherwise the
        /// z distance and the time since the last spawn must reach the minimums.
        /// </summary>
        public virtual bool CanSpawn(SpawnRequirements lParams, SpawnRegistrationInfo srInfo)
        {
            if (srInfo == null || lParams == null)
            {
                return true;
            }

            if (lParams.MinDistance > 0 && transform.position.z - srInfo.SpawnPosition.z < lParams.MinDistance)
            {
                return false;
            }

            if (lParams.MinSpawnTime > 0 && Time.time - srInfo.SpawnTime < lParams.MinSpawnTime)
            {
                return false;
            }

            return true;
        }

        public virtual ISpawnable Spawn(BaseChunk owner)
        {
            Owner = owner;
            GameObject prefab = GetSpawnPrefab();
            if (prefab == null)
            {
                return null;
            }

            GameObject go = FlyAngryStore.Instance.MainPool.Spawn(prefab);
            go.transform.SetParent(transform, false);
            go.transform.localPosition = Vector3.zero;

            Spawnable spawnable = go.GetComponent<Spawnable>();
            if (spawnable != null)
            {
                spawnable.Initialize(GetParameters());
            }

            return spawnable;
        }
    }
}
