/*
 * Holds the story player's navigation state as a Flux store: the loaded story, the current page
 * index and a phase from State. Each handled action overwrites the phase, and some also the page
 * index, then emits a refresh so renderers re-read the store. Actions not listed are ignored
 * without a refresh, and the current phase is never checked before it is overwritten. The usual
 * order is load story, required resources finished, first page finished, alternating page loads,
 * then exit.
 */
using Flux;
using UnityEngine;
using DG.Tweening;

namespace PeldaNor.StoryPlayer
{
	public class LoadStoryPayload 
	{
		public Story Story;
		public int InitialPageIndex;
	}

	public class StoryNavigationStore : FluxBaseMonoBehaviourStore <StoryNavigationStore>
	{
		public Story CurrentStory { get; private set; }
		/// <summary>
		/// Indexes into the story's pages, so it works only after a story has been loaded and while
		/// CurrentPageIndex is in range.
		/// </summary>
		public StoryPage CurrentPage { get { return CurrentStory.Pages[CurrentPageIndex]; } }

		public int CurrentPageIndex = 0;
		public State CurrentState = State.WaitingForStory;

		#region Flux Store

		public override StoreType StoreType
		{
			get {
				return StoreType.STORYPLAYER_STORE;
			}
		}

		public override void OnDispatch (FluxAction action)
		{
			switch(action.ActionType)
			{
			case FluxActionType.STORYPLAYER_LOAD_STORY:
				var initializationPayload = (LoadStoryPayload)action.Payload;

				CurrentStory = initializationPayload.Story;
				CurrentState = State.WaitingForRequiredResourcesToLoad;
				CurrentPageIndex = initializationPayload.InitialPageIndex;
				EmitRefresh();
				break;

			case FluxActionType.STORYPLAYER_FINISH_LOAD_REQ_RES:
				CurrentState = State.WaitingForFirstPageToLoad;;
				EmitRefresh();
				break;

			case FluxActionType.STORYPLAYER_FINISH_LOAD_FIRST_PAGE:
				CurrentState = State.Page;
				EmitRefresh();
				break;

			case FluxActionType.STORYPLAYER_START_LOAD_PAGE:
				CurrentState = State.Loading;
				// The payload must be a boxed int, because any other type makes this cast throw.
				CurrentPageIndex = (int)action.Payload;
				EmitRefresh ();
				break;

			case FluxActionType.STORYPLAYER_FINISH_LOAD_PAGE:
				CurrentState = State.Page;
				EmitRefresh();
				break;

			case FluxActionType.STORYPLAYER_EXIT_STORY:
				CurrentState = State.Exit;
				EmitRefresh();
				break;
			}
		}

		#endregion

		public enum State
		{
			WaitingForStory,
			WaitingForRequiredResourcesToLoad,
			WaitingForFirstPageToLoad,
			Page,
			Loading,
			Exit
		}

	}
}
