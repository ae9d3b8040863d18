using UnityEngine;

namespace PeldaNor.StoryPlayer
{
	//A shared static class for the story player to communicate with resource fetchers
	public class StoryPlayerResourceFetcherProvider 
	{
		/// <summary>
		/// Must be assigned before any image or audio load operation is created, since those read
		/// it directly.
		/// </summary>
		public static IStoryPlayerResourceFetcher ResourceFetcher;
	}
}
