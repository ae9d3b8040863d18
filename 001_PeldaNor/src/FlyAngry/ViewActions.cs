using FluxUnity;
using UnityEngine;

namespace FlyAngry
{
    // this would be used for showing the collection accessible from the main menu
    public class ShowBirdCollection : IFluxAction { }

    // Used for showing the unlocking process of a new bird from the collection menu
    public class ShowUnlockMenu : IFluxAction
    {
        public FlierType FlierType;
    }

    // Shows the campaing menu
    public class ShowCampaingMenu : IFluxAction { }


    /// <summary>
    /// These four actions carry the same payload and differ only by type, so handlers tell them
    /// apart by class alone.
    /// </summary>
    public class StartGame : IFluxAction { public LevelParameters Parameters; }

    public class PlayNext : IFluxAction { public LevelParameters Parameters; }

    public class FlierLanded : IFluxAction { public LevelParameters Parameters; }

    public class StartQR : IFluxAction { public LevelParameters Parameters; }
}
