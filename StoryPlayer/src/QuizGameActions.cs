/*
 * Flux action markers that the quiz renderer dispatches and QuizGameStore.OnDispatch handles.
 */
namespace StoryPlayer
{
    public class QUIZ_NEXT_QUESTION : FluxUnity.IFluxAction{}
    public class QUIZ_CORRECT_ANSWER : FluxUnity.IFluxAction{}
    public class QUIZ_WRONG_ANSWER : FluxUnity.IFluxAction{}
}
