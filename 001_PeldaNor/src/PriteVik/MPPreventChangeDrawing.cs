/*
 * Sent when each page-renderer animation begins; MPAllowChangeDrawing follows at its end.
 */
using FluxUnity;

namespace PriteVik
{
    public class MPPreventChangeDrawing : IFluxAction
    {
    }
}
