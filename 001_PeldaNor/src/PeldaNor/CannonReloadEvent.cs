/*
 * A Flux event with no payload, signalling a cannon reload.
 */
using FluxUnity;

namespace PeldaNor
{
    public class CannonReloadEvent : IFluxEvent
    {
    }
}
