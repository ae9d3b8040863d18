using FluxUnity;

namespace Cynero.MK.Planet
{
    /// <summary>
    /// Emitted when the trip is back at its start; the music renderer plays the finish track.
    /// </summary>
    public class PlanetCompletedGame : IFluxEvent
    {
    }
}
