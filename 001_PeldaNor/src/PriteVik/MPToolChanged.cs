/*
 * Event on which the page renderer resets the current painting's drawing.
 */
using FluxUnity;

namespace PriteVik
{
    public class MPToolChanged : IFluxEvent
    {
    }
}
