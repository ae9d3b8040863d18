/*
 * Flux action with no fields; its type alone is the message.
 */
using FluxUnity;

namespace PriteVik
{
    public class MPNextReplayStep : IFluxAction
    {
    }
}
