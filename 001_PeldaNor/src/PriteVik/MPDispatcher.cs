using FluxUnity;

namespace PriteVik
{
    /// <summary>
    /// The one dispatcher for PriteVik actions, reached through Instance.
    /// </summary>
    public class MPDispatcher : FluxDispatcher<MPDispatcher>
    {
    }
}
