/*
 * Flux action and event carrying a single MPDrawing in Drawing.
 */
using FluxUnity;

namespace PriteVik
{
    public class MPUnlockDrawing : IFluxAction, IFluxEvent
    {
        public MPDrawing Drawing;
    }
}
