/*
 * Declares the payload-free event types the user store emits, plus one carrying the avatar list
 * loading state.
 */
using FluxUnity;
using ProcessState = Flux.ProcessState;

namespace PeldaNor
{
    public class UserCountryChangeEvent : IFluxEvent
    {
    }

    public class RTROpenEvent : IFluxEvent
    {
    }

    public class ChildAvatarChanged : IFluxEvent
    {
    }

    public class MKUserAvatarListStateChanged : IFluxEvent
    {
        public ProcessState State;
    }
}
