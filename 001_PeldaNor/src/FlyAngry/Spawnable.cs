using UnityEngine;

namespace FlyAngry
{
    /// <summary>
    /// Base of every object a spawn point places in a chunk. Bounds are local to the object and
    /// used for overlap checks; despawning returns the object to the main pool.
    /// </summary>
    public abstract class Spawnable : MonoBehaviour, ISpawnable
    {
        [SerializeField] private Bounds _Bounds;

        public Bounds Bounds
        {
            get { return _Bounds; }
            set { _Bounds = value; }
        }

        public virtual bool SelfDespawn { get { return false; } }

        /// <summary>
        /// World-group clock the object moves by, so slow motion slows it too.
        /// </summary>
        public Clock Clock { get; private set; }

        public virtual void Initialize(ISpawnPointParameters sParameters)
        {
            if (Clock == null)
            {
                Clock = gameObject.AddComponent<Clock>();
            }
            Clock.InitalizeClock(ClockGroup.World);
        }

        public virtual void Despawn()
        {
            FlyAngryStore.Instance.MainPool.Despawn(gameObject);
        }

        public virtual void OnBirdCrash()
        {
        }

        public bool Intersect(Bounds other)
        {
            // The stored bounds are local, so they are moved by the current world position.
            Bounds inBounds = new Bounds(transform.position + Bounds.center, Bounds.size);
            return inBounds.Intersects(other);
        }
    }
}
