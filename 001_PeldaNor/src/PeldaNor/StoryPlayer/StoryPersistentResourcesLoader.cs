/*
 * Loads the resources a story uses across all pages (its persistent images, sounds and font) when
 * the store waits for them, and dispatches STORYPLAYER_FINISH_LOAD_REQ_RES on success.
 * currentOperation holds the running load and stops Refresh from starting a second one until it is
 * cleared at the end.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Flux;
using UnityEngine;

namespace PeldaNor.StoryPlayer {
	public class StoryPersistentResourcesLoader : FluxBaseMonoBehaviourWorker {
		public StorySharedFontCache SharedFontCache;

		public override StoreType StoreType {
			get { return StoreType.STORYPLAYER_STORE; }
		}
		private StoryResourceCollectionLoadOperation currentOperation;

		public override void Refresh(IFluxEvent transition) {
			if (currentOperation != null)
				return;

			StoryNavigationStore Store = StoryNavigationStore.Instance;
			if (Store.CurrentState == StoryNavigationStore.State.WaitingForRequiredResourcesToLoad) {
				StartCoroutine(LoadRequiredResources(Store.CurrentStory));
			}
		}

		private IEnumerator LoadRequiredResources(Story story) {
			currentOperation = new StoryResourceCollectionLoadOperation(
				images: story.GetPersistentImageResources().ToArray(),
				sounds: story.GetPersistentAudioResources().ToArray(),
				fonts: story.GetPersistentFontResources().ToArray(),
				FontCache: SharedFontCache
			);

			while (currentOperation.MoveNext()) yield return null;

			if (currentOperation.Success) {
				FluxDispatcher.Instance.Dispatch(new FluxAction(FluxActionType.STORYPLAYER_FINISH_LOAD_REQ_RES));
			} else {
				// Failure is only logged, and the store is not notified.
				Debug.LogError("Failed to load required resources");
			}

			currentOperation = null;
		}
	}
}
