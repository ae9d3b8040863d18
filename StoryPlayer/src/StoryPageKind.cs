/*
 * A page is either a linear story page or a game page.
 */
namespace StoryPlayer
{
	public enum StoryPageKind
	{
		Linear,
		Game
	}
}
