/*
 * Asks a delegate whether a page's image resource should be rendered as an alternative, handed
 * back through the out parameter.
 */
using PeldaNor.StoryPlayer;
namespace StoryPlayer.CreateYourOwnStory
{
    public interface IStoryImageResourceRendererDelegate
    {

        bool ShouldRenderAlternativeImageResource(StoryPage page, StoryImageResource imageResource, out StoryImageResource alternativeImageResource);
    }
}
