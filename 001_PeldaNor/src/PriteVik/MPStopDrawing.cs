/*
 * Flux action and event without fields; only its type is read.
 */
using FluxUnity;

namespace PriteVik
{
    public class MPStopDrawing : IFluxAction, IFluxEvent
    {
    }
}
