using UnityEngine;

namespace StoryPlayer
{
    /// <summary>
    /// Used Internally by Story Player to obtain an instance of IStoryPlayerResourceFetcher.
    /// We have a static instance of this class which can be assigned by scene scripts.
    /// </summary>
    public class StoryPlayerResourceFetcherProvider
    {
        /// <summary>
        /// Global fetcher used by the story player. It is null until a scene assigns one.
        /// </summary>
        public static IStoryPlayerResourceFetcher ResourceFetcher;
    }
}
