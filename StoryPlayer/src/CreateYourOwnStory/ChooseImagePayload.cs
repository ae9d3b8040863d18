/*
 * Bundles an image choice with its result; the customization store appends only the result to its
 * image choice results.
 */
namespace StoryPlayer.CreateYourOwnStory
{
	public class ChooseImagePayload
	{
		public readonly StoryImageChoice Choice;
		public readonly StoryImageChoiceResult ChoiceResult;

		public ChooseImagePayload (StoryImageChoice choice, StoryImageChoiceResult choiceResult)
		{
			Choice = choice;
			ChoiceResult = choiceResult;
		}
	}
}
