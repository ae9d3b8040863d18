using FluxUnity;

namespace PeldaNor
{
    /// <summary>
    /// Starts a round of the Waka bubble game on the hub.
    /// </summary>
    public class MKWakaBubbleStart : IFluxAction { }

    /// <summary>
    /// The child closed the Waka bubble game before its time ran out.
    /// </summary>
    public class MKWakkaBubbleClose : IFluxAction { }

    /// <summary>
    /// The Waka bubble game's panel has closed.
    /// </summary>
    public class MK_WAKABUBBLE_CLOSED : IFluxAction { }
}
