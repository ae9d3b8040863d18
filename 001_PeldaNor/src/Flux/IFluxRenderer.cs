namespace Flux
{
	/// <summary>
	/// A view that observes stores. It can observe a FluxUnity store too: such a store's refresh
	/// reaches the view's Refresh with the event when it is one of this library's, else with null
	/// (a full refresh).
	/// </summary>
	public interface IFluxRenderer : FluxUnity.IFluxStoreObserver
	{
		void FluxUnity.IFluxStoreObserver.Refresh (FluxUnity.IFluxEvent refreshEvent)
		{
			IFluxStoreObserver observer = this as IFluxStoreObserver;
			if (observer != null) {
				observer.Refresh (refreshEvent as IFluxEvent);
			}
		}
	}
}
