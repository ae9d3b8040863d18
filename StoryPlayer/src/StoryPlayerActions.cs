/*
 * Message classes for the story player's Flux flow: loading a story, finishing the required
 * resources and the first page, loading a page by index or by ID, finishing a page, exiting, and
 * reaching a progress milestone.
 */
using FluxUnity;
using PeldaNor.StoryPlayer;

namespace StoryPlayer
{
	/// <summary>
	/// The story player's actions, dispatched on SPDispatcher and handled by StoryNavigationStore.
	/// </summary>
	public class STORYPLAYER_LOAD_STORY : IFluxAction
	{
		public LoadStoryPayload StoryPayload;
	}

	public class STORYPLAYER_FINISH_LOAD_REQ_RES : IFluxAction { }

	public class STORYPLAYER_FINISH_LOAD_FIRST_PAGE : IFluxAction { }

	public class STORYPLAYER_START_LOAD_PAGE : IFluxAction
	{
		public int PageIndex;
	}

	public class STORYPLAYER_START_LOAD_PAGE_BY_ID : IFluxAction
	{
		public string PageID;
	}

	public class STORYPLAYER_FINISH_LOAD_PAGE : IFluxAction { }

	public class STORYPLAYER_EXIT_STORY : IFluxAction { }

	public class STORYPROGRESS_REACHED_MILESTONE_PAGE : IFluxAction
	{
		public int Milestone;
	}
}
