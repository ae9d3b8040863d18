/*
 * Event that the page renderer answers with a Forward sheet turn.
 */
using FluxUnity;

namespace PriteVik
{
    public class MPLoadedEmptySheet : IFluxEvent
    {
    }
}
