/*
 * Lets a delegate return the text to render in place of the original.
 */
namespace StoryPlayer
{
	public interface IStoryTextRendererDelegate
	{
		string WillRenderText(string originalText);
	}
}
