/*
 * Message types for the FluxUnity dispatcher. Actions request changes such as a menu state switch
 * or a photo save, and events announce results. Most classes carry no fields and are told apart by
 * type alone.
 */
using FluxUnity;

namespace Cynero.MK.Ralvovik
{
    /// <summary>
    /// Explicit values fix each state's number, so reordering the members does not change it.
    /// </summary>
    public enum RalvovikMenuState
    {
        SelectionView = 0,
        MainView = 1,
        CelebrationView = 2,
        UnlockView = 3,
        PhotoView = 4
    }

    public class RalvovikChangeMenuStateAct : IFluxAction
    {
        public RalvovikMenuState NewState;
        public RalvovikProfession Ralvovik;
    }

    /// <summary>
    /// Implements both interfaces, so the same object can be dispatched as an action and observed
    /// as an event.
    /// </summary>
    public class RalvovikTrialChanged : IFluxAction, IFluxEvent
    {
        public bool Finished;
        public RalvovikProfession Profession;
    }

    public class RalvovikCelebrationFinished : IFluxAction
    {
    }

    public class RalvovikUnlockWithStars : IFluxAction
    {
    }

    public class RalvovikOpenQR : IFluxAction
    {
    }

    public class RalvovikPhotoStart : IFluxAction
    {
    }

    public class RalvovikPhotoSaved : IFluxAction
    {
    }

    public class RalvovikMenuStateChangedEvt : IFluxEvent
    {
    }
    
    public class RalvovikOpeningQREvent : IFluxEvent
    {
    }

    public class RalvovikUnlockFailedEvent : IFluxEvent
    {
    }

    public class RalvovikUnlockSuccessEvent : IFluxEvent
    {
    }

    public class RalvovikOpeningPhotoEvent : IFluxEvent
    {
    }

    /// <summary>
    /// Singleton dispatcher; RalvovikPhotoHelper sends RalvovikPhotoSaved through it.
    /// </summary>
    public class LanririxDispatcher : FluxDispatcher<LanririxDispatcher>
    {
    }
}
