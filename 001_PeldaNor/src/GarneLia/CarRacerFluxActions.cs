/*
 * Message types for the racing game's Flux flow. The IFluxAction classes request UI screens, level
 * start and replay, QR setup, localization, and vehicle unlocks by QR or stars. The IFluxEvent
 * classes report main-menu state changes, unlocks, and crash resets. Each class is a plain
 * payload; empty classes carry meaning through their type alone.
 */
namespace GarneLia
{
    #region UI Flux Actions
    public class CRShowVehicleCollection : FluxUnity.IFluxAction { }
    public class ShowUnlockMenu : FluxUnity.IFluxAction
    {
        public VehicleType VehicleType;
    }
    public class CRShowCampaingMenu : FluxUnity.IFluxAction
    {
        public VehicleType VehicleType;

    }
    public class CRStartGame : FluxUnity.IFluxAction
    {
        /// <summary>
        /// Level settings passed to the game when it starts; PlayNext and CRVehicleReachedEnd carry
        /// the same type.
        /// </summary>
        public LevelParameters Parameters;
    }
    public class PlayNext : FluxUnity.IFluxAction
    {
        public LevelParameters Parameters;
    }

    public class CRVehicleReachedEnd : FluxUnity.IFluxAction
    {
        public LevelParameters Parameters;
    }

    #endregion

    #region Unlock Flux Actions
    public class StartQR : FluxUnity.IFluxAction
    {
        public LevelParameters Parameters;
    }
    public class InitializeLocalization : FluxUnity.IFluxAction
    {
        public LocalizationData LocalizationData;
    }
    public class UnlockVehicleQR : FluxUnity.IFluxAction
    {
        public QRUnlockVehicleInfo VehicleInfo;
    }
    public class UnlockVehicleStar : FluxUnity.IFluxAction
    {
        public StarUnlockFlierInfo VehicleInfo;
    }
    #endregion

    #region MainMenu Flux Events
    public class CRMainMenuStateChange : FluxUnity.IFluxEvent { }
    public class ShowMainMenuUnlock : FluxUnity.IFluxEvent
    {
        public VehicleType VehicleType;
    }
    public class CRCrashReset : FluxUnity.IFluxEvent
    {
        /// <summary>
        /// Node the crashed vehicle is placed back at.
        /// </summary>
        public WaypointNode ResetNode;
    }
    public class VehicleUnlockedEvent : FluxUnity.IFluxEvent
    {
        public VehicleType VehicleType;
    }
    #endregion
}
