/*
 * A story is either a normal story or a create-your-own story.
 */
namespace StoryPlayer
{
	public enum StoryType
	{
		Normal,
		CreateYourOwn
	}
}
