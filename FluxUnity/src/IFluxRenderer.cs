namespace FluxUnity
{
    /// <summary>
    /// A view that observes stores: the base renderers pass themselves to RegisterObserver.
    /// </summary>
    public interface IFluxRenderer : IFluxStoreObserver
    {
    }
}
