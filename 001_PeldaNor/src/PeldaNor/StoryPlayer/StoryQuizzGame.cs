/*
 * Serialized data for a quiz: the Tile and StartButton strings plus questions. Each question has
 * its text, one correct answer, other answers and extra information, checked by Validate.
 */
using System;
using UnityEngine;
using StoryPlayer;

namespace PeldaNor.StoryPlayer
{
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
        public StoryString Question;
        public StoryString CorrectAnswer;
        public StoryString[] OtherAnswers;
        public StoryString ExtraInfo;

        /// <summary>
        /// A question needs its text, its correct answer and at least one other answer.
        /// </summary>
        public StoryValidationResult Validate()
        {
            // Every check runs, so one result can carry up to three errors; a null OtherAnswers
            // array counts as having none.
            var e = new StoryValidationResult();
            if (Question.IsEmpty) e.AddError(new StoryValidationError("The question is required!"));
            if (CorrectAnswer.IsEmpty) e.AddError(new StoryValidationError("The correct answer is required!"));
            if (OtherAnswers == null || OtherAnswers.Length == 0) e.AddError(new StoryValidationError("At least one other answer is required!"));
            return e;
        }
    }
}
