/*
 * Store base whose singleton survives scene loads, because ShouldDestroyOnLoad returns false.
 */
using UnityEngine;

namespace Flux
{
	public abstract class FluxBaseMonoBehaviourPersistentStore<T> : FluxBaseMonoBehaviourStore<T> where T : MonoBehaviour
	{
		protected override bool ShouldDestroyOnLoad ()
		{
			return false;
		}
	}
}
