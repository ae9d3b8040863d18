/*
 * Static helpers that copy a story page's image, audio and font resources into arrays with LINQ's
 * ToArray, one method per resource kind.
 */
using System.Linq;
using PeldaNor.StoryPlayer;

namespace StoryPlayer
{
    public class StoryPageResourceCollector
    {
        public static StoryImageResource[] CollectImageResourcesFromPage(StoryPage page)
        {
            var resources = page.GetImageResources();
            return resources.ToArray();
        }

        public static StoryAudioResource[] CollectAudioResourcesFromPage(StoryPage page)
        {
            return page.GetAudioResources().ToArray();
        }

        public static StoryFontResource[] CollectFontResourcesFromPage(StoryPage page)
        {
            return page.GetFontResources().ToArray();
        }
    }
}
