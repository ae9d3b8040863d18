using Flux;

namespace PeldaNor.Creator
{
    /// <summary>
    /// Emitted by CreatorStore when a free-hand stroke starts; observers hide their tools.
    /// </summary>
    public class DrawingStarted : IFluxEvent
    {
    }

    /// <summary>
    /// Emitted by CreatorStore when the stroke ends; observers show their tools again.
    /// </summary>
    public class DrawingEnded : IFluxEvent
    {
    }
}
