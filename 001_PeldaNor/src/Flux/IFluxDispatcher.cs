/*
 * Dispatcher contract that registers stores, routes actions and looks stores up by StoreType.
 */
namespace Flux
{
	public interface IFluxDispatcher
	{
		IFluxStore this[ StoreType type ] { get; }

		void	RegisterStore( IFluxStore store );
		void 	UnregisterStore( IFluxStore store );
		void	Dispatch( FluxAction action );

		IFluxStore GetStore( StoreType type );
	}
}
