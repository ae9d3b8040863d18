/*
 * Base for spawnable actors. It keeps serialized local bounds and offers empty lifecycle hooks for
 * spawning, recycling, crashing and parameter initialization, for subclasses to override.
 */
using UnityEngine;

namespace GarneLia
{
    public abstract class GameActor : MonoBehaviour, IGameActor, ISpawnable
    {
        [SerializeField] private Bounds _Bounds;

        public bool Destroyable => false;

        public virtual bool SelfDespawn => false;

        public Bounds Bounds
        {
            get => _Bounds;
            set => _Bounds = value;
        }

        public GameObject GameObject => gameObject;

        public virtual void OnRecycled()
        {
        }

        public virtual void OnSpawned()
        {
        }

        public virtual void OnCrash()
        {
        }

        /// <summary>
        /// Bounds.center is an offset from the actor's position. For example, position (0,0,100)
        /// with center (0,1,2) tests a box centered at (0,1,102).
        /// </summary>
        public bool Intersect(Bounds other)
        {
            Bounds inBounds = new Bounds(transform.position + Bounds.center, Bounds.size);
            return inBounds.Intersects(other);
        }

        public virtual void Initialize(ISpawnPointParameters sParameters)
        {
        }

        /// <summary>
        /// The walk starts from a zero-size box at the actor's position. The first MeshRenderer
        /// found replaces that box outright, so the starting point is not merged in. Later
        /// renderers, visited depth first, are encapsulated. With no renderers, the zero box at the
        /// position is returned.
        /// </summary>
        public virtual Bounds CalcBounds()
        {
            var bounds = new Bounds(transform.position, Vector3.zero);
            RecursiveCalc(transform, ref bounds);
            return bounds;
        }

        private void RecursiveCalc(Transform t, ref Bounds bounds)
        {
            var mr = t.GetComponent<MeshRenderer>();
            if (mr != null)
            {
                if (bounds.size == Vector3.zero)
                {
                    bounds = new Bounds(mr.bounds.center, mr.bounds.size);
                }
                else
                {
                    bounds.Encapsulate(mr.bounds);
                }
            }

            for (var i = 0; i < t.childCount; i++)
            {
                RecursiveCalc(t.GetChild(i), ref bounds);
            }
        }
    }
}
