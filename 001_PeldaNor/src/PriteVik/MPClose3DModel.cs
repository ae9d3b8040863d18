/*
 * Empty action that the 3D view's back button dispatches while the UI is in the Model3D state.
 */
using FluxUnity;

namespace PriteVik
{
    public class MPClose3DModel : IFluxAction
    {
    }
}
