/*
 * On this event the page renderer saves paint and flashes its message.
 */
using FluxUnity;

namespace PriteVik
{
    public class MPSavePaint : IFluxAction, IFluxEvent
    {
    }
}
