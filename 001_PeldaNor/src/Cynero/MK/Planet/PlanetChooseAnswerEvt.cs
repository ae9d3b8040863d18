/*
 * Event payloads for an answer pick with its correctness, and for a restart.
 */
namespace Cynero.MK.Planet {

  public class PlanetChooseAnswerEvt : FluxUnity.IFluxEvent {
    public bool IsCorrect;
  }

  public class PlanetRestartGameEvt : FluxUnity.IFluxEvent {}
}
