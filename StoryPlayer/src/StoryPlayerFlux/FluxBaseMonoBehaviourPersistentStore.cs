/*
 * Variant of FluxBaseMonoBehaviourStore whose ShouldDestroyOnLoad override returns false.
 */
using UnityEngine;

namespace StoryPlayerFlux{
	public abstract class FluxBaseMonoBehaviourPersistentStore<T> : FluxBaseMonoBehaviourStore<T> where T:MonoBehaviour {

		protected FluxBaseMonoBehaviourPersistentStore ()
		{
		}
		protected override bool ShouldDestroyOnLoad(){
			return false;
		}
	}
}
