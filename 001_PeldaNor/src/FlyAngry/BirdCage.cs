/*
 * A breakable cage that holds a knocked-out bird taken from the store's pool. Initialize places
 * the bird under SpawnRoot at double scale and makes the cage collider solid. The first Break
 * turns the collider into a trigger and dispatches FreeFlier for the caged bird. Despawn sends the
 * bird back to the pool only if the cage was never broken.
 */
using FluxUnity;
using UnityEngine;

namespace FlyAngry
{
    public class BirdCage : Spawnable, IBreakable
    {
        public GameObject SpawnRoot;

        public bool Destroyed { get; private set; }

        public override void Despawn()
        {
            // A bird still caged (the cage never broke) goes back to the pool with it.
            if (!Destroyed)
                FlyAngryStore.Instance.MainPool.Despawn(FlierObject);
            FlierObject = null;
            base.Despawn();
        }

        public override void Initialize(ISpawnPointParameters sParameters)
        {
            // When the store has no knocked-out bird, the cage stays empty and Break later
            // dispatches nothing.
            _FlierType = FlyAngryStore.Instance.GetKnockedOutBird();
            if(_FlierType != null)
            {
                FlierObject = FlyAngryStore.Instance.MainPool.Spawn(SingletonScriptableObject<PrefabListing>.Instance.BirdList[_FlierType.Value]).GetComponent<BaseFlier>();

                FlierObject.transform.SetParent(SpawnRoot.transform, false);
                FlierObject.transform.localPosition = Vector3.zero;
                FlierObject.transform.localScale = new Vector3(2f, 2f, 2f);
            }

            Destroyed = false;
            // The collider is looked up once on first Initialize and kept.
            if(_Collider == null)
            {
                _Collider = GetComponent<Collider>();
            }
            // Set back to solid because a cage broken earlier left its collider as a trigger.
            _Collider.isTrigger = false;
        }

        private Collider _Collider;

        public void Activate()
        {
        }

        private FlierType? _FlierType;
        private BaseFlier FlierObject;

        public void Break(Vector3 pos, float force)
        {
            // Only the first Break has any effect.
            if (Destroyed)
                return;

            Destroyed = true;
            // As a trigger, the broken cage no longer physically blocks other colliders.
            _Collider.isTrigger = true;
             
            if (FlierObject != null)
            {
                FluxDispatcher<ABDispatcher>.Instance.Dispatch(new FreeFlier() { Flier = FlierObject });
            }
        }
    }
}
