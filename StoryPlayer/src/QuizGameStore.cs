/*
 * Keeps quiz state, reacts to dispatched quiz actions and emits events that the renderer observes.
 * LoadAssets must run first: it copies settings from QuizGameParams, sets CurrentQuiz to 0 and
 * sets the state to Ready. StartGame then switches to Playing, and actions are ignored in any
 * other state. A next-question request either shows the current question's extra info first or
 * advances CurrentQuiz, and the game ends after the last question. UnityEvents mirror each step so
 * the scene can react.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using FluxUnity;
using UnityEngine.Events;

namespace StoryPlayer
{
    public class QuizGameStore : FluxBaseMonoBehaviourStore<QuizGameStore>
    {
        public UnityEvent OnGameStarted;
        public UnityEvent OnGameEnded;
        public UnityEvent OnGameLost;
        public UnityEvent OnCorrectAnswer;
        public UnityEvent OnWrongAnswer;
        public UnityEvent OnNextQuestion;
        public UnityEvent OnExtraInfoStartedShowing;
        public UnityEvent OnExtraInfoFinishedShowing;

        public Canvas GameCanvas;

        public AudioClip CorrectAnswerClip { get; private set; }
        public AudioClip WrongAnswerClip { get; private set; }
        public AudioClip VictoryClip { get; private set; }
        public AudioClip ButtonClickClip { get; private set; }

        public Sprite AnswerBackImage { get; private set; }

        public Color AnswerCorrectTint { get; private set; }
        public Color AnswerWrongTint { get; private set; }
        public Color AnswerNormalTint { get; private set; }

        public MiniGameState GameState { get; private set; }

        public GameTextAttributes TitleAttributes { get; private set; }
        public GameTextAttributes QuestionAttributes { get; private set; }
        public GameTextAttributes AnswerAttributes { get; private set; }

        public string QuizTitle { get; private set; }
        public List<QuizData> Quiz { get; private set; }
        public int CurrentQuiz { get; private set; }
        public Sprite QuestionBackImage { get; private set; }

        public float TransitionDelay { get; private set; }
        public float FadeDelay { get; private set; }

        public float QuestionPanelMinHeight { get; private set; }
        public float AnswerPanelMinHeight { get; private set; }
        public int AnswerPanelPadding { get; private set; }
        public float AnswerMinWidth { get; private set; }

        public string ContinueText { get; private set; }

        /// <summary>
        /// True while the current question's extra info is on screen, so the next
        /// QUIZ_NEXT_QUESTION advances instead of showing it again.
        /// </summary>
        private bool _IsActiveExtra;

        #region IFluxStore
        public override int FluxStoreID { get { return 8; } }
        public override IFluxDispatcher Dispatcher { get { return FluxDispatcher<SPDispatcher>.Instance; } }
        #endregion IFluxStore

        /// <summary>
        /// Sets the starting state and binds the canvas to the main camera, so GameCanvas must be
        /// assigned.
        /// </summary>
        protected override void Initialize()
        {
            GameState = MiniGameState.Initializing;
            GameCanvas.worldCamera = Camera.main;
        }

        /// <summary>
        /// Copies the settings from gParams and emits QuizAssetsLoaded. The list and attribute
        /// objects are shared references, so later edits to gParams.Quiz show up here.
        /// </summary>
        public void LoadAssets(QuizGameParams gParams)
        {
            TitleAttributes = gParams.TitleAttributes;
            QuestionAttributes = gParams.QuestionAttributes;
            AnswerAttributes = gParams.AnswerAttributes;

            QuestionBackImage = gParams.QuestionBackImage;

            TransitionDelay = gParams.TransitionDelay;
            FadeDelay = gParams.FadeDelay;

            QuizTitle = gParams.QuizTitle;
            Quiz = gParams.Quiz;
            CurrentQuiz = 0;

            AnswerBackImage = gParams.AnswerBackImage;

            AnswerCorrectTint = gParams.AnswerCorrectTint;
            AnswerWrongTint = gParams.AnswerWrongTint;
            AnswerNormalTint = gParams.AnswerNormalTint;

            AnswerMinWidth = gParams.AnswerMinWidth;
            AnswerPanelMinHeight = gParams.AnswerPanelMinHeight;
            QuestionPanelMinHeight = gParams.QuestionPanelMinHeight;

            AnswerPanelPadding = gParams.AnswerPanelPadding;

            ContinueText = gParams.ContinueText;

            CorrectAnswerClip = gParams.CorrectAnswerClip;
            WrongAnswerClip = gParams.WrongAnswerClip;
            VictoryClip = gParams.VictoryClip;
            ButtonClickClip = gParams.ButtonClickClip;

            GameState = MiniGameState.Ready;

            EmitChanges(new QuizAssetsLoaded());
        }

        /// <summary>
        /// For a question with ExtraInfo, the first QUIZ_NEXT_QUESTION sets _IsActiveExtra and
        /// emits QuizShowExtraInfo. The renderer later dispatches again, which clears the flag,
        /// invokes OnExtraInfoFinishedShowing and calls NextQuiz. Without ExtraInfo, the first
        /// dispatch goes straight to NextQuiz.
        /// </summary>
        public override void OnDispatch(IFluxAction action)
        {
            if (action is QUIZ_NEXT_QUESTION)
            {
                if (GameState == MiniGameState.Playing)
                {
                    if (string.IsNullOrEmpty(Quiz[CurrentQuiz].ExtraInfo) || _IsActiveExtra)
                    {
                        if (_IsActiveExtra && OnExtraInfoFinishedShowing != null)
                        {
                            OnExtraInfoFinishedShowing.Invoke();
                        }

                        _IsActiveExtra = false;
                        NextQuiz();
                    }

                    else
                    {
                        _IsActiveExtra = true;

                        if (OnExtraInfoStartedShowing != null)
                        {
                            OnExtraInfoStartedShowing.Invoke();
                        }

                        EmitChanges(new QuizShowExtraInfo());
                    }
                }
            }
            else
                if (action is QUIZ_CORRECT_ANSWER)
            {
                if (GameState == MiniGameState.Playing)
                {
                    if (OnCorrectAnswer != null)
                        OnCorrectAnswer.Invoke();
                }
            }
            else
                    if (action is QUIZ_WRONG_ANSWER)
            {
                if (GameState == MiniGameState.Playing)
                {
                    if (OnWrongAnswer != null)
                        OnWrongAnswer.Invoke();
                }
            }
        }

        /// <summary>
        /// With 3 questions, moving from index 2 to 3 ends the game: it sets Closed and emits
        /// QuizGameEnded. Any earlier step emits QuizItemChanged so the renderer shows the new
        /// question.
        /// </summary>
        private void NextQuiz()
        {
            CurrentQuiz++;

            if (CurrentQuiz == Quiz.Count)
            {
                if (OnGameEnded != null) OnGameEnded.Invoke();

                GameState = MiniGameState.Closed;
                EmitChanges(new QuizGameEnded());
            }
            else
            {
                if (OnNextQuestion != null) OnNextQuestion.Invoke();

                EmitChanges(new QuizItemChanged());
            }
        }

        /// <summary>
        /// Switches to Playing, the only state in which OnDispatch acts on actions, then notifies
        /// listeners.
        /// </summary>
        public void StartGame()
        {
            GameState = MiniGameState.Playing;

            if (OnGameStarted != null) OnGameStarted.Invoke();

            EmitChanges(new QuizGameStarted());
        }
    }
}
