using UnityEngine;

#if UNITY_5 || UNITY_4_6
namespace StoryPlayerFlux
{
	public abstract class FluxBaseRenderer : MonoBehaviour, IFluxStoreObserver, IFluxRenderer
	{

		public abstract void Refresh (IFluxEvent refreshEvent);
		
	}
}
#endif
