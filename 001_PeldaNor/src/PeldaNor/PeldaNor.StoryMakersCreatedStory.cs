using System;
using StoryPlayer.CreateYourOwnStory;

namespace PeldaNor
{
    ///Represents a story created by the user and shown in the shelf.
    [Serializable]
    public class StoryMakersCreatedStory
    {
        ///Stores absolute URL for the story that was created
        public string StoryURL;

        ///Stores which avatar used when the story was created
        public StoryMakersAvatar AvatarUsed;

        /// Stores which surprise found when the story was created.
        public StoryMakersSurprise SurpriseUsed;
        
        /// <summary>
        /// The choices made while creating, replayed when the story is reopened.
        /// </summary>
        public StoryChoicesResults ChoicesMade;

        #region HUMAN READABLE INFORMATION TO BE USED ON PREVIEW
        public string StoryName;
        #endregion
    }
}
