/*
 * Action carrying a drawing index; the page renderer sends it with the default 0.
 */
using FluxUnity;

namespace PriteVik
{
    public class MPLoadDrawing : IFluxAction
    {
        public int DrawingIndex = 0;

    }
}
