using UnityEngine;

#if UNITY_5 || UNITY_4_6
namespace StoryPlayerFlux
{
	public interface IFluxStoreObserver
	{
		void Refresh(IFluxEvent refreshEvent);
	}
}
#endif
