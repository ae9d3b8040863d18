/*
 * Event on which the page renderer starts loading its first drawing.
 */
using FluxUnity;

namespace PriteVik
{
    public class MPStoreReady : IFluxEvent
    {
    }
}
