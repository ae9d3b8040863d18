/*
 * Loads the current story page when the story navigation store enters a loading state, then
 * reports completion through Flux. Refresh runs on store changes and starts LoadPage only when no
 * load is running. LoadPage steps a StoryPageLoadOperation once per frame and clears
 * currentOperation at the end, so a later Refresh can start another load.
 */
using System.Collections;
using Flux;
using UnityEngine;

namespace PeldaNor.StoryPlayer {
	public class StoryPageLoader : FluxBaseMonoBehaviourWorker {
		public StorySharedFontCache SharedFontCache;
		
		public override StoreType StoreType {
			get { return StoreType.STORYPLAYER_STORE; }
		}

		private StoryPageLoadOperation currentOperation;

		public override void Refresh(IFluxEvent transition) {
			// One load at a time; Refresh calls made during a load are ignored.
			if (currentOperation != null)
				return;

			StoryNavigationStore Store = StoryNavigationStore.Instance;
			if (Store.CurrentState == StoryNavigationStore.State.WaitingForFirstPageToLoad) {
				var page = Store.CurrentStory.Pages[Store.CurrentPageIndex];

				StartCoroutine(LoadPage(page, firstLoad: true));				
			} else if (Store.CurrentState == StoryNavigationStore.State.Loading) {
				var page = Store.CurrentStory.Pages[Store.CurrentPageIndex];
				StartCoroutine(LoadPage(page));				
			}
		}

		private IEnumerator LoadPage(StoryPage page, bool firstLoad = false) {
			StoryPlayerLogger.LogInfo("Loading page " + page);
			currentOperation = new StoryPageLoadOperation(page, SharedFontCache);

			// The do-while yields before the first MoveNext, so the operation starts on the next
			// frame and each step runs on its own frame.
			do {
				yield return null;
			} while (currentOperation.MoveNext());

			if (currentOperation.Success) {
				StoryPlayerLogger.LogInfo("Finished loading page " + page);
				FluxDispatcher.Instance.Dispatch(new FluxAction(
					firstLoad ? FluxActionType.STORYPLAYER_FINISH_LOAD_FIRST_PAGE
							  : FluxActionType.STORYPLAYER_FINISH_LOAD_PAGE, null));
			} else {
				// Failure is only logged; no finish action is dispatched.
				StoryPlayerLogger.LogError("Failed to load page " + page);
			}

			currentOperation = null;
		}
	}
}
