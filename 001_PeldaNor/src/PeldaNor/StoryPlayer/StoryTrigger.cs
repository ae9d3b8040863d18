/*
 * What starts an action or animation: a trigger type, a delay in milliseconds and a sibling
 * element reference.
 */
using System;
using UnityEngine;
using StoryPlayer;

namespace PeldaNor.StoryPlayer
{
    [Serializable]
    public class StoryTrigger
    {
        public static StoryTrigger OnTap = new StoryTrigger
        {
            Type = StoryTriggerType.OnClick,
            Delay = 0
        };

        public StoryTriggerType Type;
        public int Delay;
        public StorySiblingElementRef SiblingElement;

        public float DelayInSeconds
        {
            // Example: a Delay of 1500 gives 1.5 seconds.
            get { return Delay / 1000f; }
        }
    }
}
