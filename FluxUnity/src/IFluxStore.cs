using System;

namespace FluxUnity
{
    /// <summary>
    /// A Flux store that listens to a central and it reacts to updates (if it is registered) and
    /// propagates it to renderers that are registered as listeners
    /// </summary>
    public interface IFluxStore
    {
        /// <summary>
        /// The store ID is a way to identify a store in a unique way
        /// </summary>
        int FluxStoreID { get; }

        /// <summary>
        /// Each store has a dispatcher. Store needs to register itself with the Dispatcher it refers to
        /// </summary>
        IFluxDispatcher Dispatcher { get; }

        /// <summary>
        /// Register a flux renderer to keep track of changes
        /// </summary>
        /// <param name="observer"></param>
        void RegisterObserver(IFluxStoreObserver observer);

        /// <summary>
        /// Don't notice if observer does not want it
        /// </summary>
        /// <param name="observer"></param>
        void UnregisterObserver(IFluxStoreObserver observer);

        /// <summary>
        /// Dispath the Action to all the stores
        /// </summary>
        /// <param name="action"></param>
        void OnDispatch(IFluxAction action);
    }
}
