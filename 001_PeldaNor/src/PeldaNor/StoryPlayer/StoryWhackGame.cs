/*
 * Serialized settings for a whack game: two image strings and a target score.
 */
using System;
using UnityEngine;

namespace PeldaNor.StoryPlayer
{
    [Serializable]
    public class StoryWhackGame
    {
        public string GoodImage;
        public string BadImage;
        public int ObjectiveScore;
    }
}
