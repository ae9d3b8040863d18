/*
 * Serializable description of one story navigation step, with shared static instances for the
 * fixed kinds and a factory for going to a page. Perform first asks the current play context's
 * navigation delegate, which can stop the step unless it is forced. It then turns the type into a
 * Flux action, using the navigation store's current page index, and dispatches it through
 * SPDispatcher. OpenAr instead calls the context's event handler directly.
 */
using FluxUnity;
using System;
using StoryPlayer;

namespace PeldaNor.StoryPlayer {
	[System.Serializable]
	public class StoryAction
	{	
		/// <summary>
		/// Shared static instances, reused by every element that refers to them, such as the
		/// story's navigation buttons.
		/// </summary>
		public static StoryAction None = new StoryAction {
			Type = StoryActionType.None
		};

		public static StoryAction ReloadPage = new StoryAction {
			Type = StoryActionType.ReloadPage
		};

		/// <summary>
		/// A factory rather than a shared field, because each call carries its own page index.
		/// </summary>
		public static StoryAction GoToPage(int page)
		{
			return new StoryAction { Type = StoryActionType.GoToPage, Page = page };
		}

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
		/// When set, GoToPage goes to the page with this Id instead of the index Page.
		/// </summary>
		public string PageId;

		public bool IsValid {
			get {
				return this.Type != StoryActionType.None;
			}
		}

		public override string ToString () {
			return string.Format ("[StoryAction: Type={0}, Page={1}]", Type, Page);
		}

		public void Perform()
		{
			Perform(false);
		}

		/// <summary>
		/// The navigation delegate may stop the action first, unless force is true (the exit
		/// handler confirming its own exit, which must not be asked again).
		/// </summary>
		public void Perform(bool force)
		{
			// When force is false, a Stop answer ends the method here and nothing is dispatched.
			if (!force && StoryPlayContext.Current.NavigationDelegate.WillPerformAction(this) == StoryNavigationDelegateResponse.Stop)
			{
				return;
			}
			var storyNavigationStore = FluxBaseMonoBehaviourStore<StoryNavigationStore>.Instance;
			IFluxAction action = null;
			if (this.Type == StoryActionType.GoToNextPage)
			{
				// Relative to the store's current page: on page 3, next loads 4 and previous loads
				// 2. No bounds check happens here.
				action = new STORYPLAYER_START_LOAD_PAGE { PageIndex = storyNavigationStore.CurrentPageIndex + 1 };
			}
			else if (this.Type == StoryActionType.GoToPreviousPage)
			{
				action = new STORYPLAYER_START_LOAD_PAGE { PageIndex = storyNavigationStore.CurrentPageIndex - 1 };
			}
			else if (this.Type == StoryActionType.GoToPage)
			{
				action = string.IsNullOrEmpty(this.PageId)
					? new STORYPLAYER_START_LOAD_PAGE { PageIndex = this.Page }
					: new STORYPLAYER_START_LOAD_PAGE_BY_ID { PageID = this.PageId };
			}
			else if (this.Type == StoryActionType.ReloadPage)
			{
				// Reloads the current index.
				action = new STORYPLAYER_START_LOAD_PAGE { PageIndex = storyNavigationStore.CurrentPageIndex };
			}
			else if (this.Type == StoryActionType.ExitStory)
			{
				action = new STORYPLAYER_EXIT_STORY();
			}
			else if (this.Type == StoryActionType.OpenAr)
			{
				StoryPlayContext.Current.EventHandler.OnOpenAr();
			}
			// None, OpenAr and any type not matched above leave action null, so nothing is
			// dispatched.
			if (action != null)
			{
				SPDispatcher.Instance.Dispatch(action);
			}
		}

	}
}
