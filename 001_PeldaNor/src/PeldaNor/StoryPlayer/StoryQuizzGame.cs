using System;
using UnityEngine;

namespace PeldaNor.StoryPlayer
{
    /// <summary>
    /// Quiz data; each question has one correct answer plus any number of others.
    /// </summary>
    [Serializable]
    public class StoryQuizzGame
    {
        public string Tile;
        public string StartButton;
        public StoryQuizzQuestion[] Questions;
    }

    [Serializable]
    public class StoryQuizzQuestion
    {
        public string Question;
        public string CorrectAnswer;
        public string[] OtherAnswers;
    }
}
