using UnityEngine;

#if UNITY_5 || UNITY_4_6
namespace StoryPlayerFlux
{
	/// <summary>
	/// A monobehaviour that can subscribe to store events for updating.
	/// </summary>
	public abstract class FluxWorker : MonoBehaviour, IFluxStoreObserver, FluxBaseWorker
	{
		public abstract void Refresh(IFluxEvent refreshEvent);
	}
}
#endif
