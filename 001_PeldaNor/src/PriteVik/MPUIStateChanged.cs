/*
 * Dataless event; receivers read the new state from the store's CurrentUIState.
 */
using FluxUnity;

namespace PriteVik
{
    public class MPUIStateChanged : IFluxEvent
    {
    }
}
