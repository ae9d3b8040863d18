namespace PeldaNor
{
    using FluxUnity;

    /// <summary>
    /// Dispatched by InternetChecker when the server becomes reachable or unreachable; stores
    /// re-emit it to their renderers.
    /// </summary>
    public class MKInternetAvailabilityChanged : IFluxAction, IFluxEvent
    {
    }
}
