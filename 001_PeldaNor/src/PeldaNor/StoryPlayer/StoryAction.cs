using Flux;
using System;

namespace PeldaNor.StoryPlayer {
	[System.Serializable]
	public class StoryAction
	{	
		/// <summary>
		/// These static shared instances are mutable; changing one changes it for every button that
		/// uses it.
		/// </summary>
		public static StoryAction GoToNextPage = new StoryAction {
			Type = StoryActionType.GoToNextPage
		};

		public static StoryAction GoToPreviousPage = new StoryAction {
			Type = StoryActionType.GoToPreviousPage
		};

		public static StoryAction ExitStory = new StoryAction {
			Type = StoryActionType.ExitStory
		};
			
		public StoryActionType Type;
		public int Page;

		/// <summary>
		/// None is treated as no action at all.
		/// </summary>
		public bool IsValid {
			get {
				return this.Type != StoryActionType.None;
			}
		}

		public override string ToString () {
			return string.Format ("[StoryAction: Type={0}, Page={1}]", Type, Page);
		}

		/// <summary>
		/// The target page is the current index plus or minus one, with no bounds check here. Page
		/// is only read for GoToPage. None builds no action and dispatches nothing.
		/// </summary>
		public void Perform()
		{
			var storyNavigationStore = FluxBaseMonoBehaviourStore<StoryNavigationStore>.Instance;
			FluxAction action = null;
			if (this.Type == StoryActionType.GoToNextPage)
			{
				action = new FluxAction(FluxActionType.STORYPLAYER_START_LOAD_PAGE, storyNavigationStore.CurrentPageIndex + 1);
			}
			else if (this.Type == StoryActionType.GoToPreviousPage)
			{
				action = new FluxAction(FluxActionType.STORYPLAYER_START_LOAD_PAGE, storyNavigationStore.CurrentPageIndex - 1);
			}
			else if (this.Type == StoryActionType.GoToPage)
			{
				action = new FluxAction(FluxActionType.STORYPLAYER_START_LOAD_PAGE, this.Page);
			}
			else if (this.Type == StoryActionType.ExitStory)
			{
				action = new FluxAction(FluxActionType.STORYPLAYER_EXIT_STORY, null);
			}
			if (action != null)
			{
				FluxDispatcher.Instance.Dispatch(action);
			}

		}
	}
}
