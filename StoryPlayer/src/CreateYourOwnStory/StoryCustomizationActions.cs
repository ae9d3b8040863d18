using FluxUnity;

namespace StoryPlayer.CreateYourOwnStory
{
	/// <summary>
	/// The create-your-own-story choices, dispatched on SPDispatcher and handled by StoryCustomizationStore.
	/// </summary>
	public class STORYPLAYER_CYOS_CHOOSE_IMAGE : IFluxAction
	{
		public ChooseImagePayload Image;
	}

	public class STORYPLAYER_CYOS_CHOOSE_PATH_BRANCH : IFluxAction
	{
		public StoryPathBranchChoiceResult Result;
	}

	public class STORYPLAYER_CYOS_CHOOSE_TEXT : IFluxAction
	{
		public StoryTextChoiceResult Result;
	}

	public class STORYPLAYER_CYOS_REACHED_GOAL : IFluxAction
	{
		public StoryGoal Goal;
	}
}
