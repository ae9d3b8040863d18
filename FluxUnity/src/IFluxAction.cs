namespace FluxUnity
{
    /// <summary>
    /// Marker for what the dispatcher hands to every store; stores test it with is/as.
    /// </summary>
    public interface IFluxAction
    {
    }
}
