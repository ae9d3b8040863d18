using UnityEngine;

#if UNITY_5 || UNITY_4_6
namespace StoryPlayerFlux
{
	public interface IFluxStore
	{
		/// <summary>
		/// The Store Type
		/// </summary>
		StoreType StoreType { get;}

		/// <summary>
		/// Actions that causes a state change on the Store must be handled here
		/// </summary>
		void OnDispatch(FluxAction action);

		/// <summary>
		/// Registers an Observer and this method is responsible for emitting at the very time when is registered in order that the observer gets his first refresh
		/// </summary>
		void RegisterObserver(IFluxStoreObserver observer);

		/// <summary>
		/// Unregisters the observer.
		/// </summary>
		void UnregisterObserver(IFluxStoreObserver observer);

	}
}
#endif
