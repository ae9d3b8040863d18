#if UNITY_5 || UNITY_4_6
namespace StoryPlayerFlux
{
	public interface IFluxDispatcher
	{
		IFluxStore this[StoreType type] {get;}

		/// <summary>
		/// Registers an store adding it to the store list
		/// </summary>
		void RegisterStore (IFluxStore store);
		/// <summary>
		/// Unregisters a store from the Dispatcher
		/// </summary>
		void UnregisterStore (IFluxStore store);
		/// <summary>
		/// Pass the action to all the stores so they can proceed to their OnDispatch methods in order to find if they have to do something with the dispatch
		/// </summary>
		void Dispatch (FluxAction action);

		IFluxStore GetStore (StoreType type);
	}
}
#endif
