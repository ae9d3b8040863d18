/*
 * Flux action types grouped by the game state each belongs to: map loading, start and crash
 * handling, running, exit modal, scene transition, and end. Most are empty markers that are
 * matched on type; PetrolCollected carries the fuel amount picked up and ReplayGame records
 * whether the level end was reached.
 */
using FluxUnity;

namespace GarneLia
{
    #region VehicleToLoadGame
    public class CRMapInitialized : IFluxAction { }
    #endregion
    #region StartGame
    public class CRCountDownFinished : IFluxAction { }
    public class CRVehicleCrashed : IFluxAction { }
    public class CRProcessCrash : IFluxAction { }
    public class CRProcessOutOfFuel : IFluxAction { }
    public class CRNewGame : IFluxAction { }
    #endregion
    #region GameRunning
    public class MapLoaded : IFluxAction { }
    /// <summary>
    /// Fuel gained from the pickup, in whatever units the fuel logic uses.
    /// </summary>
    public class PetrolCollected : IFluxAction { public int Fuel; }
    public class PowerOnBoardingClosed : IFluxAction { } 
    public class CurrentChunkChangedEvent : IFluxAction { }
    #endregion

    #region ShowingExitModal
    public class OpenVehicleUnlock : IFluxAction
    {
        public VehicleType VehicleType;
    }
    public class CloseFlierUnlock : IFluxAction
    {
        public VehicleType VehicleType;
    }
    public class ReplayGame : IFluxAction
    {
        public bool ReachedEnd;
    }
    #endregion
    #region TransitionState
    public class TransitionSceneLoaded : IFluxAction { }
    #endregion
    #region EndState
    public class CROpenMainMenu : IFluxAction { }
    public class OpenGame : IFluxAction { }
    public class OpenQR : IFluxAction { }
    public class OpenEndGame : IFluxAction { }

    #endregion
}
