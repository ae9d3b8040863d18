/*
 * Creating and Playing share values with FirstPerson and SecondPerson, so each pair compares
 * equal.
 */
namespace StoryPlayer.CreateYourOwnStory
{
	public enum MyOwnStoryPerspective
	{
		None,
		Creating,
		Playing,
		FirstPerson = Creating,
		SecondPerson = Playing,
	}
}
