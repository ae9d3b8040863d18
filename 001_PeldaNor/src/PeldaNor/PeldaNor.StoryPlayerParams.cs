/*
 * Opening parameters for a story: URL, progress ID, starting page and display title.
 */
namespace PeldaNor
{
    public class StoryPlayerParams
    {
        public string StoryURL;
        public string StoryID;
        public int SceneIndex;
        public string EnglishTitle;
    }

}
