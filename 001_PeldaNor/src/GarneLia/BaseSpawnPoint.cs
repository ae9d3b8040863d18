/*
 * Spawns one actor at this point. The prefab for the subclass's ActorType is looked up in
 * PrefabDatabase and taken from the Recycler, then parented to this point at its origin, given
 * SpawnBounds and initialized. CanSpawn gates this against per-type requirements and a previous
 * spawn's registration. Subclasses mostly just pick the actor type; some override
 * InitializeSpawnable to pass their own parameters.
 */
using Sirenix.OdinInspector;
using UnityEngine;
using Object = UnityEngine.Object;

namespace GarneLia
{
    public abstract class BaseSpawnPoint : MonoBehaviour
    {
        public Bounds SpawnBounds;
        public int Weight;
        [Range(-10, 10)] public float GoodnessLevel;
        public bool IgnoreBounds;
        public bool CustomBounds;

        public abstract ActorType ActorType { get; }

        public BaseChunk Owner { get; protected set; }

        protected virtual GameObject GetSpawnPrefab()
        {
            if (PrefabDatabase.Instance.ActorList.ContainsKey(ActorType))
            {
                return PrefabDatabase.Instance.ActorList[ActorType];
            }
            else
            {
                Debug.LogError($"{ActorType} has not been associated with a prefab!");
            }

            return null;
        }

        /// <summary>
        /// A null requirement or registration allows the spawn. Each check applies only when its
        /// limit is above zero. Example: MinDistance 50, this point at z 120 and the previous spawn
        /// at z 100 gives 20, which is under 50, so the point is refused. A point behind the
        /// previous spawn gives a negative distance and is refused the same way.
        /// </summary>
        public virtual bool CanSpawn(SpawnRequirements lParams, SpawnRegistrationInfo srInfo)
        {
            if (srInfo == null || lParams == null)
            {
                return true;
            }

            if (lParams.MinDistance > 0)
            {
                var distance = (transform.position.z - srInfo.SpawnPosition.z);
                if (distance < lParams.MinDistance)
                {
                    return false;
                }
            }

            if (lParams.MinSpawnTime > 0)
            {
                var deltaTime = Time.time - srInfo.SpawnTime;
                if (deltaTime < lParams.MinSpawnTime)
                {
                    return false;
                }
            }

            return true;
        }

        protected virtual void InitializeSpawnable(GameActor sObj)
        {
            sObj.Initialize(null);
        }

        public virtual ISpawnable Spawn(BaseChunk owner)
        {
            Owner = owner;
            ISpawnable spawnable = Recycler.Instance.Spawn(GetSpawnPrefab());
            var mb = spawnable as MonoBehaviour;
            if (mb != null)
            {
                // With worldPositionStays false and the local position zeroed, the actor sits
                // exactly on this point whatever its previous parent was.
                mb.transform.SetParent(this.transform, false);
                mb.transform.localPosition = Vector3.zero;
                spawnable.Bounds = SpawnBounds;
            }

            var go = spawnable as GameActor;
            if (go != null)
            {
                InitializeSpawnable(go);
            }

            return spawnable;
        }
    }
}
