/*
 * Flux action carrying a single MPTool value in its Tool field.
 */
using FluxUnity;

namespace PriteVik
{
    public class MPSelectTool : IFluxAction
    {
        public MPTool Tool;
    }
}
