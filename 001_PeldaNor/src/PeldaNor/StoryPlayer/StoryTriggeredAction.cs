/*
 * Pairs a trigger with the action it starts.
 */
using System;

namespace PeldaNor.StoryPlayer
{
    [Serializable]
    public class StoryTriggeredAction
    {
        public StoryTrigger Trigger;

        public StoryAction Action;
    }
}
