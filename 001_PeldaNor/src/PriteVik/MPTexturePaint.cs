/*
 * Flux action and event carrying one MPRecordedStep in RecordedStep.
 */
using FluxUnity;

namespace PriteVik
{
    public class MPTexturePaint : IFluxAction, IFluxEvent
    {
        public MPRecordedStep RecordedStep;
    }
}
