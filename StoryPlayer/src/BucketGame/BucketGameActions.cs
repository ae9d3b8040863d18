/*
 * Defines the bucket minigame's messages. IFluxAction types are dispatched to BucketGameStore, and
 * IFluxEvent types are emitted by it to listeners. BucketPickedPower is both, so the store
 * re-emits the very object it received.
 */
using FluxUnity;

namespace StoryPlayer.BucketGame
{
    public class BUCKET_COUGHT_ITEM : IFluxAction
    {
        public ItemState State;
    }

    public class BUCKET_LOST_ITEM : IFluxAction
    {
        public bool IsBad;
    }

    public class BUCKET_OBJECT_MOVED : IFluxAction
    {

    }

    public class BucketScoreChanged : IFluxEvent
    {

    }

    public class BucketGameEnded : IFluxEvent
    {

    }

    public class BucketGameStarted : IFluxEvent
    {

    }

    public class BucketAssetsLoaded : IFluxEvent
    {

    }

    public class BucketObjectMoved : IFluxEvent
    {

    }

    public class BucketPickedPower : IFluxAction, IFluxEvent
    {
        public BucketPowerItem.PowerUpType Type;
    }
}
