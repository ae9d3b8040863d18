using System.Collections.Generic;
using Flux;
using PeldaNor;
using PeldaNor.StoryPlayer;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace PeldaNor
{
    /// <summary>
    /// Generates when Game was started
    /// </summary>
    public class QuizGameStarted : IFluxEvent {}
    /// <summary>
    /// Generates when current quiz was changed
    /// </summary>
    public class QuizItemChanged : IFluxEvent {}
    /// <summary>
    /// Generates when game was ended because all questions were ansered
    /// </summary>
    public class QuizGameEnded : IFluxEvent {}
    /// <summary>
    /// Generates when assets are loaded
    /// </summary>
    public class QuizAssetsLoaded : IFluxEvent{}



    /// <summary>
    /// Stores data need by the quiz game and throw events when
    /// the active quiz is changed
    /// </summary>
    public class QuizGameStore : FluxBaseMonoBehaviourStore<QuizGameStore> {

        //Called when game is started, to do what you want.
        public UnityEvent OnGameStarted;
        public UnityEvent OnGameEnded;
        public UnityEvent OnCorrectAnswer;
        public UnityEvent OnWrongAnswer;
        public UnityEvent OnNextQuestion;

        public Canvas GameCanvas;
        public override StoreType StoreType
        {
            get { return StoreType.MINIGAME_STORE; }
        }

        //Other propertires
        public AudioClip CorrectAnswerClip { get; private set; }
        public AudioClip WrongAnswerClip { get; private set; }
        public AudioClip VictoryClip { get; private set; }
        public MiniGameState GameState { get; private set; }
        public StoryTextAttributes TitleAttributes { get; private set;}
        public StoryTextAttributes QuestionAttributes { get; private set; }
        public StoryTextAttributes AnswerAttributes { get; private set; } 
        public string QuizTitle { get; private set; } 
        public List<QuizData> Quiz { get; private set; }
        public int CurrentQuiz { get; private set; }
        /// <summary>
        /// Main backgrond image, in case it want to be done
        /// preety.
        /// </summary>
        public Sprite BackImage { get; private set; }
        //How long to transition between quizes
        public float TransitionDelay { get; private set; }

        protected override void Initialize()
        {
            // Until StartGame sets Playing, OnDispatch ignores all quiz actions.
            GameState = MiniGameState.Initializing;
            // The canvas renders with the main camera found at initialization; a camera added
            // later is not picked up.
            GameCanvas.worldCamera = Camera.main;
        }

        /// <summary>
        /// Call to load all assets needed by
        /// the game.
        /// </summary>
        /// <param name="gParams">data to populate the game.</param>
        public void LoadAssets(QuizGameParams gParams)
        { 
            TitleAttributes = gParams.TitleAttributes;
            QuestionAttributes =  gParams.QuestionAttributes;
            AnswerAttributes =  gParams.AnswerAttributes;
            BackImage =  gParams.BackImage;
            TransitionDelay = gParams.TransitionDelay;
            QuizTitle =  gParams.QuizTitle;
            Quiz =  gParams.Quiz;
            // CurrentQuiz is reset on every load, so a new parameter set always starts at the
            // first question.
            CurrentQuiz = 0;
            CorrectAnswerClip = gParams.CorrectAnswerClip;
            WrongAnswerClip = gParams.WrongAnswerClip;
            VictoryClip = gParams.VictoryClip;
            // Renderers only receive the event; they read every value back from this store.
            EmitRefresh(new QuizAssetsLoaded());
        }

        /// <summary>
        /// Handles all the action that this store is interested to listen
        /// Normally to throw events and/or run logic of the game
        /// all the actions are being queued so be carefull on not running long
        /// tasks. Instead try to run coroutines inside the monobehaviour
        /// listening to changes in its store.
        /// </summary>
        /// <param name="action">FLux action that happened.</param>
        public override void OnDispatch(FluxAction action)
        {
            switch (action.ActionType)
            {  
                case FluxActionType.QUIZ_NEXT_QUESTION:
                    if (GameState == MiniGameState.Playing)
                    {
                        // CurrentQuiz is raised before the check, so with 3 questions the third
                        // next-question makes it 3, equal to Count, and ends the game.
                        CurrentQuiz++;
                        //Well we are done end game.
                        if (CurrentQuiz == Quiz.Count)
                        {
                            if (OnGameEnded != null) OnGameEnded.Invoke();
                            // Closed makes every later action a no-op, so extra next-question
                            // actions cannot run past the end.
                            GameState = MiniGameState.Closed;
                            EmitRefresh(new QuizGameEnded());

                        }
                        else
                        {
                            if (OnNextQuestion != null) OnNextQuestion.Invoke();
                            EmitRefresh(new QuizItemChanged());
                        }
                    }
                    break;
                case FluxActionType.QUIZ_CORRECT_ANSWER:
                    // Correct and wrong actions only fire the UnityEvents; scoring and sound are
                    // handled elsewhere.
                    if (GameState == MiniGameState.Playing)
                    {
                        if(OnCorrectAnswer != null) OnCorrectAnswer.Invoke();
                    }
                    break;
                case FluxActionType.QUIZ_WRONG_ANSWER:
                    if (GameState == MiniGameState.Playing)
                    {
                        if(OnWrongAnswer != null) OnWrongAnswer.Invoke();
                    }
                    break;
            }
        }

        public void StartGame()
        {
            // State is set before listeners run, so a listener that dispatches actions sees
            // Playing.
            GameState = MiniGameState.Playing;
            if (OnGameStarted != null) OnGameStarted.Invoke();
            EmitRefresh(new QuizGameStarted());
        }
    }
}
