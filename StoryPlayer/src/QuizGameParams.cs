/*
 * Holds the settings a quiz game is configured with: text styles, tints, clips, layout sizes,
 * delays, and the list of questions with their answers. QuizGameStore.LoadAssets copies these
 * values into its own properties, where the renderer reads them. GetDefault supplies fallback
 * styling and layout numbers but leaves Quiz, images and clips null, so a caller must still fill
 * in the questions.
 */
using UnityEngine;
using System.Collections.Generic;

namespace StoryPlayer
{
    /// <summary>
    /// Quiz Game parameters
    /// </summary>
    public class QuizGameParams : IGameParams
    {
        public Sprite QuestionBackImage;
        public GameTextAttributes TitleAttributes;
        public GameTextAttributes QuestionAttributes;
        public GameTextAttributes AnswerAttributes;
        public AudioClip CorrectAnswerClip;
        public AudioClip WrongAnswerClip;
        public AudioClip VictoryClip;
        public AudioClip ButtonClickClip;
        public Sprite AnswerBackImage;
        public Color AnswerCorrectTint;
        public Color AnswerWrongTint;
        public Color AnswerNormalTint;
        public string QuizTitle;
        /// <summary>
        /// Questions in play order. QuizGameStore advances through them by index and ends the game
        /// once the index reaches Count.
        /// </summary>
        public List<QuizData> Quiz;
        /// <summary>
        /// Seconds the renderer waits before starting a question or extra-info transition.
        /// </summary>
        public float TransitionDelay;
        /// <summary>
        /// Seconds that each fade or slide within a transition lasts.
        /// </summary>
        public float FadeDelay;
        public string ContinueText;

        public float QuestionPanelMinHeight;
        public float AnswerPanelMinHeight;
        public int AnswerPanelPadding;
        public float AnswerMinWidth;

        /// <summary>
        /// The three text styles get only a color and a size, so TextFont stays null and the
        /// best-fit sizes stay 0 unless they are set afterward.
        /// </summary>
        public static QuizGameParams GetDefault()
        {
            var defaults = new QuizGameParams();
            defaults.AnswerAttributes = new GameTextAttributes()
            {
                TextColor = Color.green,
                FontSize = 30,
            };

            defaults.TitleAttributes = new GameTextAttributes()
            {
                TextColor = Color.blue,
                FontSize = 50
            };

            defaults.QuestionAttributes = new GameTextAttributes()
            {
                TextColor = Color.yellow,
                FontSize = 40
            };

            defaults.AnswerCorrectTint = Color.white;
            defaults.AnswerWrongTint = Color.white;
            defaults.AnswerNormalTint = Color.white;

            defaults.TransitionDelay = 1f;
            defaults.FadeDelay = 0.5f;

            defaults.QuestionPanelMinHeight = 550;
            defaults.AnswerPanelMinHeight = 60;
            defaults.AnswerPanelPadding = 20;

            defaults.AnswerMinWidth = 300;

            return defaults;
        }
    }

    /// <summary>
    /// One quiz will be passed as list of these class in QuizGameParams
    /// </summary>
    public class QuizData
    {
        public string ExtraInfo;
        public string QuizText;

        /// <summary>
        /// Every answer with IsValid set must be picked before the renderer moves on, and a
        /// question may have more than one.
        /// </summary>
        public List<QuizAnswer> AnswerList;
    }

    /// <summary>
    /// One valid answer and wrong anser options will be passed as list of these class in QuizGameParams
    /// </summary>
    public class QuizAnswer
    {
        public string Answer;
        public bool IsValid;
    }
}
