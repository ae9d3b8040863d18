/*
 * Empty action that the page renderer dispatches when each of its sheet animations finishes.
 */
using FluxUnity;

namespace PriteVik
{
    public class MPAllowChangeDrawing : IFluxAction
    {
    }
}
