namespace FluxUnity
{
    /// <summary>
    /// Marker for what a store emits to its observers; observers test it with is/as.
    /// </summary>
    public interface IFluxEvent
    {
    }
}
