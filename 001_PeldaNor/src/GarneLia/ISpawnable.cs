/*
 * Contract for pooled objects: game object, bounds, despawn flag, and spawn and recycle hooks.
 */
using UnityEngine;

namespace GarneLia
{
    public interface ISpawnable
    {
        GameObject GameObject { get; }
        bool SelfDespawn { get; }
        Bounds Bounds { get; set; }
		void OnRecycled();
		void OnSpawned();
    }
}
