/*
 * Event types with no data that renderers receive in Refresh and tell apart by concrete type, as
 * the music and mask renderers do.
 */
using FluxUnity;

namespace Emoji {
    public class StateChange : IFluxEvent {
    }

    public class OpeningQREvent : IFluxEvent {
    }

    public class UnlockFailedEvent : IFluxEvent {
    }

    public class UnlockSuccessEvent : IFluxEvent {
    }

    public class NavigateToEmoji : IFluxEvent {
    }

    public class OpeningPhotoEvent : IFluxEvent {
    }

    public class MaskUpdateEvent : IFluxEvent {
    }
}
