/*
 * Preloads the rest of a story in the background once it reaches the Page state. Refresh starts
 * PreloadEntireStory only once, because currenPreloadRoutine is never cleared. That routine
 * preloads pages one after another from index 1, skipping page 0, and a failed page is logged
 * while the next one still runs.
 */
using System.Collections;
using Flux;

namespace PeldaNor.StoryPlayer {
	public class StoryPagePreloader : FluxBaseMonoBehaviourWorker {
		public StorySharedFontCache SharedFontCache;

		public override StoreType StoreType {
			get { return StoreType.STORYPLAYER_STORE; }
		}

		private IEnumerator currenPreloadRoutine;

		public override void Refresh(IFluxEvent transition) {
			if (currenPreloadRoutine == null
				&& StoryNavigationStore.Instance.CurrentStory != null
				&& StoryNavigationStore.Instance.CurrentState == StoryNavigationStore.State.Page) {
				currenPreloadRoutine = PreloadEntireStory(StoryNavigationStore.Instance.CurrentStory);
				StartCoroutine(currenPreloadRoutine);
			}
		}

		private IEnumerator PreloadEntireStory(Story story) {
			var pageIndex = 1;
			while (pageIndex < story.Pages.Length) {
				var pagePreloadRoutine = PreloadPage(story.Pages[pageIndex]);
				// Stepping the nested routine by hand keeps the pages strictly sequential, e.g. a
				// 4-page story preloads pages 1, 2 and 3 in that order.
				while (pagePreloadRoutine.MoveNext())
					yield return null;

				++pageIndex;
			}
		}

		private IEnumerator PreloadPage(StoryPage page) {
			StoryPlayerLogger.LogDebug("Preloading page " + page);

			var currentOperation = new StoryPageLoadOperation(page, SharedFontCache, preload: true);
			while (currentOperation.MoveNext()) yield return null;

			if (!currentOperation.Success)
				StoryPlayerLogger.LogError("Failed to preload page " + page);
			else
				StoryPlayerLogger.LogDebug("Finshed preloading page " + page);
		}
	}
}
