/*
 * Messages sent through EMDispatcher to request view changes, emoji selection or unlocking, photo
 * steps and tracker start. ShowUnlockView and SelectEmoji carry the emoji whose card was pressed;
 * the others carry no data.
 */
using FluxUnity;

namespace Emoji {
    public class ShowMainView : IFluxAction {
    }

    public class ShowUnlockView : IFluxAction {
        public EmojiScriptable Emoji;
    }

    public class UnlockWithStars : IFluxAction {
    }

    public class CelebrationFinished : IFluxAction {
    }

    public class SelectEmoji : IFluxAction {
        public EmojiScriptable Emoji;
    }
    
	public class ShowCelebrationView : IFluxAction {
    }

    public class ShowPhotoView : IFluxAction {
    }

    public class OpenQR : IFluxAction {
    }

    public class PhotoStart : IFluxAction {
    }

    public class PhotoSaved : IFluxAction {
    }

    public class TrackerInitilized : IFluxAction {
    }
}
