/*
 * Flux event markers that QuizGameStore emits; QuizGameRenderer.Refresh chooses its behavior by
 * the type that arrives.
 */
namespace StoryPlayer
{
    public class QuizGameStarted : FluxUnity.IFluxEvent {}
    public class QuizItemChanged : FluxUnity.IFluxEvent {}
    public class QuizGameEnded: FluxUnity.IFluxEvent {}
    public class QuizShowExtraInfo: FluxUnity.IFluxEvent {}
    public class QuizAssetsLoaded : FluxUnity.IFluxEvent{}
}
