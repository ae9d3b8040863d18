using System;
using StoryPlayer.CreateYourOwnStory;

namespace StoryPlayer
{
	/// <summary>
	/// What the host hands to StoryPlayerContentRenderer.Render: the display language, the host's
	/// callbacks and, for created stories, the avatar, surprise and choices.
	/// </summary>
	public class StoryPlaySettings
	{
		public StoryLanguage Language;
		public StoryPlayerEventHandler EventHandler;
		public MyOwnStorySettings MyOwnStorySettings;
	}

	/// <summary>
	/// Callbacks the player makes to its host. Each starts as a no-op, so a host sets only the
	/// ones it needs.
	/// </summary>
	public class StoryPlayerEventHandler
	{
		public Action<int> OnPageStartedLoading = pageIndex => { };
		public Action<string, string> OnResourceFailedToLoad = (url, reason) => { };
		public Action OnOpenAr = () => { };
	}

	/// <summary>
	/// The context of the story being played, set by StoryPlayerContentRenderer.Render and read by
	/// every renderer, loader and store through Current.
	/// </summary>
	public class StoryPlayContext
	{
		public static StoryPlayContext Current { get; private set; }

		public static void SetCurrentContext(StoryPlayContext context)
		{
			Current = context;
		}

		public StoryLanguage CurrentDisplayLanguage;
		public StoryPlayerEventHandler EventHandler = new StoryPlayerEventHandler();
		public MyOwnStoryContext MyOwnStoryContext = new MyOwnStoryContext();

		public IStoryAnimationEffectRendererDelegate AnimationEffectRendererDelegate;
		public IStoryImageResourceRendererDelegate ImageRendererDelegate;
		public IStoryNavigationDelegate NavigationDelegate;
		public IStoryPlayerPageLoaderDelegate PageLoaderDelegate;
		public IStoryPageRendererDelegate PageRendererDelegate;
		public IStoryPlayerPageUnloaderDelegate PageUnloaderDelegate;
		public IStoryTextRendererDelegate TextRendererDelegate;
	}
}
