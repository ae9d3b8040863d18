using System.Collections.Generic;
using UnityEngine;
using PeldaNor;
using PeldaNor.StoryPlayer;

namespace PeldaNor
{
    /// <summary>
    /// Useful class to store parameters for a quiz game
    /// </summary>
    public class QuizGameParams
    {
        //Atributes of the story player
        public Sprite BackImage;
        public StoryTextAttributes TitleAttributes;
        public StoryTextAttributes QuestionAttributes;
        public StoryTextAttributes AnswerAttributes;
        public AudioClip CorrectAnswerClip;
        public AudioClip WrongAnswerClip;
        public AudioClip VictoryClip;
        public string QuizTitle;
        /// <summary>
        /// Each QuizData must have at least one valid answer, or the renderer's completion check
        /// passes only with zero valid answers.
        /// </summary>
        public List<QuizData> Quiz;
        //How long will wait to transition the question
        public float TransitionDelay;
    }


    /// <summary>
    /// Full text containing question
    /// </summary>
    public class QuizData
    {
        public string QuizText;
        public List<QuizAnswer> AnswerList;
    }
    /// <summary>
    /// Possible answers and valid or not.
    /// there can be more than one possible right
    /// answer.
    /// </summary>
    public class QuizAnswer
    {
        public string Answer;
        public bool IsValid;
    }
}
