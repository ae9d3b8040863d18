/*
 * Action types that are dispatched through FluxUnity to drive the planet game. Some are bare
 * signals, such as PlanetStopReached, which VehicleController dispatches when the vehicle finishes
 * a segment. Others carry a payload: answer correctness, UI and game state, info text, mascot
 * state or continent.
 */
using FluxUnity;

namespace Cynero.MK.Planet
{
    public class PlanetChooseAnswer : IFluxAction
    {
        /// <summary>
        /// True when the chosen answer was the one marked IsValid.
        /// </summary>
        public bool IsCorrect;
    }
    
    public class PlanetResumeGame : IFluxAction
    {
    }
    
    public class PlanetStopReached : IFluxAction { }
    
    public class PlanetShowQuestion : IFluxAction { }
    
    // ---------------------------
    
    public class PlanetStartNewGame : IFluxAction
    {
    }
    
    public class PlanetRestartGame : IFluxAction
    {
        
    }
    
    public class PlanetChangeStateAct : IFluxAction
    {
        public PlanetUIState NewState;
        public PlanetGameState NewGameState;
    }
    
    public class PlanetShowButtonsAct : IFluxAction
    {
        public PlanetGameState NewGameState;
    }

    public class PlanetShowQuestionInfoAct : IFluxAction
    {
        public string InfoText;
    }
    
    public class PlanetMascotAct : IFluxAction
    {
        public PlanetMascotState MascotState;
    }

    public class PlanetChangedContinentAct : IFluxAction
    {
        public Continents Continent;
        public bool InGame;
    }
}
