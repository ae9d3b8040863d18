namespace FluxUnity
{
    /// <summary>
    /// A renderer interface that watches over store updates
    /// </summary>
    public  interface IFluxStoreObserver
    {
        /// <summary>
        /// This is called when a store refreshes
        /// </summary>
        void Refresh(IFluxEvent refreshEvent);
    }
}
