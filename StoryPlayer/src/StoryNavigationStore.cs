/*
 * A Flux store that holds story navigation state and reacts to dispatched player actions. Loading
 * a story sets the starting page and waits for the required resources and then the first page.
 * After that, the store moves between Page and Loading as each page load starts and finishes,
 * until Exit. Each transition emits changes, and the completion of a page load emits either a
 * PageChanged or a PageRefreshed event. The main camera's orthographic size is captured once and
 * restored each time a page finishes loading.
 */
using FluxUnity;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using PeldaNor.StoryPlayer;

namespace StoryPlayer
{
	#region Payloads

	public class LoadStoryPayload
	{
		public Story Story;
		public StoryProgress SavedProgress;
		/// <summary>
		/// A value of 0 means no explicit page, so ChooseInitialPageIndex falls back to the saved
		/// milestone.
		/// </summary>
		public int InitialPageIndex = 0;
	}

	#endregion

	#region Events

	public class FirstPageLoaded : IFluxEvent { }

	public class PageChanged : IFluxEvent
	{
		public int PreviousPageIndex;
		public int CurrentPageIndex;
	}

	public class PageRefreshed : IFluxEvent
	{
		public int CurrentPageIndex;
	}

	#endregion

	public class StoryNavigationStore : FluxBaseMonoBehaviourStore<StoryNavigationStore>
	{
		public enum State
		{
			WaitingForStory,
			WaitingForRequiredResourcesToLoad,
			WaitingForFirstPageToLoad,
			Page,
			Loading,
			Exit,
			/// <summary>
			/// Reading and Finish are aliases that share the values of Page and Exit, so
			/// comparisons treat them as the same state.
			/// </summary>
			Reading = Page,
			Finish = Exit
		}

		public int CurrentPageIndex = 0; // from 0 to n-1
		/// <summary>
		/// Filled only when a regular page load finishes and may hold the same index more than
		/// once. The first page is not added on FINISH_LOAD_FIRST_PAGE.
		/// </summary>
		List<int> VisitedPagesBreadcrumb = new List<int>();
		/// <summary>
		/// Stays -1 until the first navigation, so PreviousPage returns null before then.
		/// </summary>
		int PreviousPageIndex = -1;
		float CameraOrthographicSize = -1;

		public State CurrentState;

		public override int FluxStoreID { get { return 1; } }
		public override IFluxDispatcher Dispatcher { get { return FluxDispatcher<SPDispatcher>.Instance; } }

		public Story CurrentStory { get; private set; }
		public StoryProgress CurrentProgress { get; private set; }
		public StoryPage CurrentPage { get { return CurrentStory.Pages[CurrentPageIndex]; } }
		public StoryPage PreviousPage { get { return PreviousPageIndex < 0 ? null : CurrentStory.Pages[PreviousPageIndex]; } }

		public override void Awake()
		{
			base.Awake();
			// The field starts at -1, so the first Awake stores the camera's current size. Later
			// page loads put the camera back to this value.
			if (CameraOrthographicSize <= 0) CameraOrthographicSize = Camera.main.orthographicSize;
		}

		public bool WasPageVisited(int pageIndex) => VisitedPagesBreadcrumb.Contains(pageIndex);
		public bool IsInLastPage => CurrentPageIndex == CurrentStory.Pages.Length - 1;

		public override void OnDispatch(IFluxAction action)
		{
			if (action is STORYPLAYER_LOAD_STORY)
			{
				var payload = ((STORYPLAYER_LOAD_STORY)action).StoryPayload;
				CurrentStory = payload.Story;
				CurrentProgress = payload.SavedProgress;

				CurrentState = State.WaitingForRequiredResourcesToLoad;
				CurrentPageIndex = ChooseInitialPageIndex(payload);
				// The change is emitted one frame later through a coroutine, while the other
				// transitions emit immediately.
				EmitRefreshNextFrame();

			}
			else if (action is STORYPLAYER_FINISH_LOAD_REQ_RES)
			{
				CurrentState = State.WaitingForFirstPageToLoad;
				EmitChanges();

			}
			else if (action is STORYPLAYER_FINISH_LOAD_FIRST_PAGE)
			{
				CurrentState = State.Page;
				Camera.main.orthographicSize = CameraOrthographicSize;
				EmitChanges(new FirstPageLoaded());

			}
			else if (action is STORYPLAYER_START_LOAD_PAGE || action is STORYPLAYER_START_LOAD_PAGE_BY_ID)
			{
				int targetPageIndex = -1;

				if (action is STORYPLAYER_START_LOAD_PAGE_BY_ID)
				{
					var pageId = ((STORYPLAYER_START_LOAD_PAGE_BY_ID)action).PageID;
					// A lookup by ID resolves the page and then uses its Index, so both action
					// kinds continue with a single index.
					targetPageIndex = CurrentStory.Pages.Find(page => page.Id.Equals(pageId)).Index;
				}
				else
				{
					targetPageIndex = ((STORYPLAYER_START_LOAD_PAGE)action).PageIndex;
				}


				// The navigation delegate is asked before the range and state checks, so it is
				// also consulted for requests that are then ignored.
				if (StoryPlayContext.Current.NavigationDelegate.WillStartLoadingPage(targetPageIndex) == StoryNavigationDelegateResponse.Stop) return;

				if (!(targetPageIndex >= 0 && targetPageIndex < CurrentStory.NumberOfPages)) return;
				// Requests are accepted only while a page is showing, so a navigation during
				// Loading or before the first page is dropped.
				if (!(CurrentState == State.Page)) return;

				StoryPlayContext.Current.EventHandler.OnPageStartedLoading(targetPageIndex);

				CurrentState = State.Loading;
				// The previous index is recorded before the switch, so FINISH_LOAD_PAGE can
				// compare the two indexes.
				PreviousPageIndex = CurrentPageIndex;
				CurrentPageIndex = targetPageIndex;
				EmitChanges();

			}
			else if (action is STORYPLAYER_FINISH_LOAD_PAGE)
			{
				CurrentState = State.Page;
				Camera.main.orthographicSize = CameraOrthographicSize;
				VisitedPagesBreadcrumb.Add(CurrentPageIndex);

				// Si las paginas son iguales, quiere decir que se llamo GoToPage al valor de la pagina actual, entonces no paso una transicion normal
				if (CurrentPageIndex == PreviousPageIndex)
				{
					EmitChanges(new PageRefreshed { CurrentPageIndex = CurrentPageIndex });
				}
				else
				{
					EmitChanges(new PageChanged { PreviousPageIndex = PreviousPageIndex, CurrentPageIndex = CurrentPageIndex });
				}

			}
			else if(action is STORYPLAYER_EXIT_STORY)
			{
				CurrentState = State.Exit;
				EmitChanges();

			}
			else if (action is STORYPROGRESS_REACHED_MILESTONE_PAGE)
			{
				AddProgressMilestone(((STORYPROGRESS_REACHED_MILESTONE_PAGE)action).Milestone);
			}
		}

		void EmitRefreshNextFrame() => StartCoroutine(EmitRefreshNextFrameRoutine());

		IEnumerator EmitRefreshNextFrameRoutine()
		{
			yield return null;
			EmitChanges();
		}

		/// <summary>
		/// Takes an explicit InitialPageIndex above 0 first, then 0 when the story ignores
		/// milestones, and otherwise the last saved milestone page. For example, with
		/// InitialPageIndex 0, IgnoreLastMilestonePage false and a last milestone on page 4, the
		/// story starts at page 4.
		/// </summary>
		static int ChooseInitialPageIndex(LoadStoryPayload loadStoryPayload)
		{
			if (loadStoryPayload.InitialPageIndex > 0)
			{
				return loadStoryPayload.InitialPageIndex;
			}
			else if (loadStoryPayload.Story.IgnoreLastMilestonePage)
			{
				return 0;
			}
			else
			{
				var lastMilestoneReached = loadStoryPayload.SavedProgress.LastMilestoneReached;
				return lastMilestoneReached.Equals(StoryMilestone.NoMilestone) ? 0 : lastMilestoneReached.PageIndex;
			}
		}

		void AddProgressMilestone(int pageIndex)
		{
			// A milestone that is already in the progress is not added again.
			if (!CurrentProgress.ReachedMilestone(pageIndex))
			{
				CurrentProgress.AddMilestone(pageIndex);
			}
		}
	}
}
