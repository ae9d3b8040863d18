/*
 * Builds a random quiz and runs the quiz minigame with it, logging each game event. StartGame's
 * coroutine waits for the QuizGameAsset instance, then fills QuizGameParams from the inspector
 * fields, fixed text styles and GenQuiz. It calls InitializeGame, attaches the five store
 * listeners and then starts the game. The listeners go on before the start so the start event
 * already reaches GameStartedEvent.
 */
using System.Collections.Generic;
using PeldaNor;
using PeldaNor.StoryPlayer;
using UnityEngine;
using UnityEngine.Events;

public class QuizGameTester : MonoBehaviour
{
    //Start parameters
    public Sprite BackImage;
    public AudioClip CorrectAnswerClip;
    public AudioClip WrongAnswerClip;
    public AudioClip VictoryClip;
    public string QuizTitle;
    public Font GenFont;
    //How long will wait to transition the question
    public float TransitionDelay;

    public void StartGame()
    {
        StartCoroutine(LoadAndStartGame());
    }

    private System.Collections.IEnumerator LoadAndStartGame()
    {
        // Runs WaitForInstance through a generic StartCoroutine extension and yields on its
        // coroutine, so QuizGameAsset.Instance is only read after that wait ends.
        var result = this.StartCoroutine<QuizGameAsset>(QuizGameAsset.WaitForInstance());

        yield return result.coroutine;
        //Init tester
        QuizGameParams gParams = new QuizGameParams()
        {
            BackImage = BackImage,
            AnswerAttributes =
                new StoryTextAttributes()
                {
                    Color = new StoryColor() { Color = Color.green },
                    FontSize = 30,
                    Font = new StoryFontResource() { FontAsset = GenFont }
                },
            TitleAttributes = new StoryTextAttributes()
            {
                Color = new StoryColor() { Color = Color.blue },
                FontSize = 50,
                Font = new StoryFontResource() { FontAsset = GenFont }
            },
            QuestionAttributes = new StoryTextAttributes()
            {
                Color = new StoryColor() { Color = Color.yellow },
                FontSize = 40,
                Font = new StoryFontResource() { FontAsset = GenFont }
            },
            Quiz = GenQuiz(),
            CorrectAnswerClip = CorrectAnswerClip,
            WrongAnswerClip = WrongAnswerClip,
            VictoryClip = VictoryClip,
            QuizTitle = QuizTitle,
            TransitionDelay = TransitionDelay
        };

        QuizGameAsset.Instance.InitializeGame(gParams);
        QuizGameAsset.Instance.Store.OnGameStarted.AddListener(GameStartedEvent);
        QuizGameAsset.Instance.Store.OnGameEnded.AddListener(GameEndedEvent);
        QuizGameAsset.Instance.Store.OnCorrectAnswer.AddListener(OnCorrectAnswer);
        QuizGameAsset.Instance.Store.OnWrongAnswer.AddListener(OnWrongAnswer);
        QuizGameAsset.Instance.Store.OnNextQuestion.AddListener(OnNextQuestion);
        QuizGameAsset.Instance.StartGame();

    }

    private List<QuizData> GenQuiz()
    {
       // Random.Range(3, 10) is drawn again at every loop test, so the loop stops at the first
       // index not below a fresh draw from 3 to 9. Indexes 0 to 2 always pass and 9 never does,
       // which gives 3 to 9 quizzes.
       var lData = new List<QuizData>();
        //Generate quizzes
        for (int i = 0; i < Random.Range(3, 10); i++)
        {
            var quizData = new QuizData()
            {
                QuizText =
                    "This is a question bla bla bla bla bla bla bla bla bla bla bla bla bla bla bla bla bla bla bla bla bla bla bla bla bla bla bla bla bla bla bla bla bla bla bla bla bla bla bla bla bla bla bla bla bla ",
            };

            quizData.AnswerList = new List<QuizAnswer>();
            //Add random answers
            int answerCounter = 0;
            // The bound is drawn afresh here too, so Random.Range(3, 6) gives 3 to 5 answers per
            // question.
            for (int j = 0; j < Random.Range(3, 6); j++)
            {
                // Integer Random.Range excludes its maximum, so this is 0 or 1 and each answer is
                // valid about half the time.
                bool answerBool = Random.Range(0, 2) == 1;
                if (answerBool) answerCounter++;
                quizData.AnswerList.Add(
                    new QuizAnswer()
                    {
                        Answer = "A: bla bla bla bla bla bla " + j + " " + answerBool,
                        IsValid = answerBool
                    }
                );
            }
            //Prevent no correct answers
            if (answerCounter == 0)
            {
                // With no valid answer, the first one is made valid and its label is rewritten in
                // the j = 0 format. The renderer only moves on after a valid answer is picked, so
                // a question without one could never advance.
                quizData.AnswerList[0].Answer = "A: bla bla bla bla bla bla 0 true";
                quizData.AnswerList[0].IsValid = true;
            }
            lData.Add(quizData);
        }
        // LogError is used here and in the event handlers, so these messages show as errors in the
        // console.
        Debug.LogError("Generated " + lData.Count + " quizes");
        return lData;
    }
    
    public void GameStartedEvent()
    {
        Debug.LogError("[EVENT] Game Started");
    }
    public void GameEndedEvent()
    {
        Debug.LogError("[EVENT] Game Ended");
    }
    public void OnWrongAnswer()
    {
        Debug.LogError("[EVENT] On Wrong answer ");
    }

    public void OnCorrectAnswer()
    {
        Debug.LogError("[EVENT] On correct answer ");
    }
    public void OnNextQuestion()
    {
        Debug.LogError("[EVENT] On next question ");
    }
}
