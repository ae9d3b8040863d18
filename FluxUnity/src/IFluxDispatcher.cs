namespace FluxUnity
{
    /// <summary>
    /// A Flux dispatcher that takes in an action and dispatches to appropriate stores
    /// </summary>
    public interface IFluxDispatcher
    {
        /// <summary>
        /// An item in the dictionary of lists of stores
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        IFluxStore this[int id] { get; }

        /// <summary>
        /// Register a store with the dispatcher
        /// </summary>
        /// <param name="store"></param>
        void RegisterStore(IFluxStore store);

        /// <summary>
        /// Unregister a store from the dispatcher
        /// </summary>
        /// <param name="store"></param>
        void UnregisterStore(IFluxStore store);

        /// <summary>
        /// Clears Stores from the dictionary
        /// </summary>
        void Clear();

        /// <summary>
        /// Same lookup as the indexer: returns null for an unknown id rather than throwing.
        /// </summary>
        IFluxStore GetStore(int id);

        /// <summary>
        /// Hands the action to every registered store
        /// </summary>
        void Dispatch(IFluxAction action);
    }
}
