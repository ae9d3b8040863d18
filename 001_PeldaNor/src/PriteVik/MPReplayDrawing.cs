/*
 * Action and event whose Instant and Clear flags are passed to ReplayDrawing.
 */
using FluxUnity;

namespace PriteVik
{
    public class MPReplayDrawing : IFluxAction, IFluxEvent
    {
        public bool Instant = false;
        public bool Clear;
    }
}
