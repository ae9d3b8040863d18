/*
 * Payload handed to the story player to replay a saved story with its avatar, surprise and
 * recorded choices.
 */
using FluxUnity;
using StoryPlayer;
using StoryPlayer.CreateYourOwnStory;

namespace PeldaNor
{
    public class ReadCreatedStory : IFluxAction
    {
        public string StoryURL;
        public StoryMakersAvatar Avatar;
        public StoryMakersSurprise Surprise;
        public StoryChoicesResults ChoicesMade;
    }
}
