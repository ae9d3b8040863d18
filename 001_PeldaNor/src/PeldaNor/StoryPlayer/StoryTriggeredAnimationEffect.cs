/*
 * Pairs a trigger with the animation effect it starts.
 */
using System;
using UnityEngine;
using StoryPlayer;

namespace PeldaNor.StoryPlayer
{
    [Serializable]
    public class StoryTriggeredAnimationEffect
    {
        public StoryTrigger Trigger;

        public StoryAnimationEffect Animation;
    }
}
