/*
 * Actions for the physics drawing store, carried by PDDispatcher. Each one also implements
 * IFluxEvent, so PDStore can emit the dispatched object to observers unchanged.
 */
using FluxUnity;

namespace QuariRio
{
    public class PDPlayAudioShot : IFluxAction, IFluxEvent
    {
        public PDAudioType Type;
        public bool Loop;
    }

    public class PDStopAudioShot : IFluxAction, IFluxEvent
    {
        public PDAudioType Type;
    }

    public class PDBackgroundAnimFinished : IFluxAction, IFluxEvent
    {
    }

    public class PDReset : IFluxAction, IFluxEvent
    {
        // Reset the game.
    }

    public class PDShapeCreated : IFluxAction, IFluxEvent
    {
    }

    public class PDDispatcher : FluxDispatcher<PDDispatcher> { }
}
