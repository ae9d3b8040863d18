/*
 * Contracts for Flux stores, which take dispatched actions and notify their registered observers
 * through Refresh with an event.
 */
using PeldaNor;

namespace Flux
{
	public interface IFluxStore
	{
		StoreType StoreType { get; }

		void	OnDispatch( FluxAction action );
		void	RegisterObserver( IFluxStoreObserver observer );
		void	UnregisterObserver( IFluxStoreObserver observer );
	}

	public interface IFluxStoreObserver
	{
		void Refresh( IFluxEvent refreshEvent );
	}
}
