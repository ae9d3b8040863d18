/*
 * Serializable settings for a catching game: a paddle image, items to catch, dangers to prevent, a
 * target score and three sound effects.
 */
using System;
using UnityEngine;
using PeldaNor.StoryPlayer;

namespace StoryPlayer
{
    [Serializable]
    public class StoryBucketGameValidator
    {
        public StoryImageResource PaddleImage;   
        public StoryImageResource[] ItemsToCatch;
        public StoryImageResource[] DangersToPrevent;
        public int TargetScore;
        public StoryAudioResource ItemCaughtSoundEffect;
        public StoryAudioResource DangerHitSoundEffect;
        public StoryAudioResource VictorySoundEffect;
    }
}
