/*
 * Event types that observers receive through Refresh. For example, PlanetInitialize triggers the
 * font swap in PlanetFontHandler, and PlanetChangeStateEvt makes VehicleController re-place
 * itself. A renderer ignores any event type it does not test for.
 */
using FluxUnity;

namespace Cynero.MK.Planet
{
    public class PlanetPlayerStateUpdated : IFluxEvent
    {
        public PlanetPlayerState State;
    }

    public class PlanetChangedContinent : IFluxEvent
    {
        public Continents Continent;
        public bool InGame;
    }

    public class PlanetChangeStateEvt : IFluxEvent
    {
        public PlanetUIState NewState;
        public PlanetGameState NewGameState;
    }

    public class PlanetInitialize : IFluxEvent
    {
        
    }

    public class PlanetShowButtonsEvt : IFluxEvent
    {

    }

    public class PlanetShowQuestionInfoEvt : IFluxEvent
    {
        public string InfoText;
    }

    public class PlanetMascotEvt : IFluxEvent
    {

    }
    
    public class PlanetStopReachedEvt : IFluxEvent
    {
        
    }
}
