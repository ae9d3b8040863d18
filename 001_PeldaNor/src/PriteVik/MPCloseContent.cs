/*
 * Action and event with no data; the page renderer hides its current painting when it receives it.
 */
using FluxUnity;

namespace PriteVik
{
    public class MPCloseContent : IFluxAction, IFluxEvent
    {
    }
}
