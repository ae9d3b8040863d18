/*
 * Event whose Navigation value picks the direction of the page renderer's sheet turn.
 */
using FluxUnity;

namespace PriteVik
{
    public class MPDrawingLoaded : IFluxEvent
    {
        public MPSheetNavigation Navigation = default(MPSheetNavigation);
    }
}
