/*
 * Loads a story's persistent image, audio and font resources before playback. When the navigation
 * store is waiting for required resources, the fetcher's global resource version is set from the
 * story's export settings. Then one collection load operation is stepped once per frame. Success
 * dispatches STORYPLAYER_FINISH_LOAD_REQ_RES, and failure only logs an error.
 */
using System.Collections;
using System.Linq;
using FluxUnity;
using UnityEngine;
using PeldaNor.StoryPlayer;

namespace StoryPlayer
{
	public class StoryPersistentResourcesLoader : FluxBaseRenderer
	{
		//
		// Fields
		//
		public StorySharedFontCache SharedFontCache;
		public StoryPlayerResourceFetcher ResourceFetcher;

		private StoryResourceCollectionLoadOperation currentOperation;
		private bool _Unregistered;



		//
		// Methods
		//
		private void Start()
		{
			FluxBaseMonoBehaviourStore<StoryNavigationStore>.Instance.RegisterObserver(this);    
		}

		private void OnDestroy()
		{
			if(!_Unregistered)
			{
				_Unregistered = true;

				if(FluxBaseMonoBehaviourStore<StoryNavigationStore>.InstanceExists)
				{
					FluxBaseMonoBehaviourStore<StoryNavigationStore>.Instance.UnregisterObserver(this);  
				}
			}
		}

		public override void Refresh(IFluxEvent transition)
		{
			// The operation is assigned when the coroutine first runs, which StartCoroutine does
			// before it returns. Later refreshes are therefore ignored while a load is in flight.
			if(currentOperation != null)
				return;

			var navigationStore = FluxBaseMonoBehaviourStore<StoryNavigationStore>.Instance;

			if(navigationStore.CurrentState == StoryNavigationStore.State.WaitingForRequiredResourcesToLoad)
			{
				PrepareBeforeFirstLoad();
				StartCoroutine(LoadRequiredResources(navigationStore.CurrentStory));
			}
		}

		private void PrepareBeforeFirstLoad()
		{
			ResourceFetcher.GlobalResourceVersion = FluxBaseMonoBehaviourStore<StoryNavigationStore>.Instance.CurrentStory.ExportSettings.Version;
		}

		private IEnumerator LoadRequiredResources(Story story)
		{
			currentOperation = new StoryResourceCollectionLoadOperation(story.GetPersistentImageResources().ToArray(),
				                                                        story.GetPersistentAudioResources().ToArray(),
				                                                        story.GetPersistentFontResources().ToArray(),
				                                                        SharedFontCache,
				                                                        false);

			while(currentOperation.MoveNext())
			{
				yield return null;
			}

			if(currentOperation.Success)
			{
				SPDispatcher.Instance.Dispatch(new STORYPLAYER_FINISH_LOAD_REQ_RES());
			}
			else
			{
				Debug.LogError("Failed to load required resources");
			}

			// Clearing the field lets a later refresh in the same waiting state start the load
			// again, for example after a failure.
			currentOperation = null;
		}
	}
}
