using FluxUnity;

namespace PeldaNor
{
    /// <summary>
    /// Describes the intent to create a story
    /// </summary>
    public class CreateStory : IFluxAction
    {
        /// <summary>
        /// The base storyURL to use
        /// </summary>
        public string StoryURL;

        /// <summary>
        /// The avatar to be used on the created story
        /// </summary>
        public StoryMakersAvatar Avatar;

        /// <summary>
        /// The surprise to be used on the created story
        /// </summary>
        public StoryMakersSurprise Surprise;
    }
}
