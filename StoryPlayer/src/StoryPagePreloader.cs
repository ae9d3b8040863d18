/*
 * Preloads the pages of the current story in the background once the navigation store reaches the
 * Page state. The component observes the navigation store from Start until it is destroyed. On the
 * first qualifying refresh it starts one coroutine that walks the pages in order. Each page is
 * loaded through the page loader delegate's custom operation, or through a default preload
 * operation, and the operation advances one step per frame. A failed page is logged and the walk
 * moves on to the next page.
 */
using System.Collections;
using FluxUnity;
using UnityEngine;
using PeldaNor.StoryPlayer;

namespace StoryPlayer
{
	public class StoryPagePreloader : FluxBaseRenderer
	{
		//
		// Fields
		//
		public StorySharedFontCache SharedFontCache;

		private bool _Unregistered;
		private IEnumerator currenPreloadRoutine;



		//
		// Methods
		//
		private void Start()
		{
			FluxBaseMonoBehaviourStore<StoryNavigationStore>.Instance.RegisterObserver(this);    
		}

		private void OnDestroy()
		{
			// The flag makes unregistering happen at most once. The InstanceExists check skips the
			// store when it is already gone at teardown.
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
			// The routine field is never cleared, so a story is preloaded at most once for the
			// lifetime of this component.
			if(currenPreloadRoutine == null && FluxBaseMonoBehaviourStore<StoryNavigationStore>.Instance.CurrentStory != null && FluxBaseMonoBehaviourStore<StoryNavigationStore>.Instance.CurrentState == StoryNavigationStore.State.Page)
			{
				currenPreloadRoutine = PreloadEntireStory(FluxBaseMonoBehaviourStore<StoryNavigationStore>.Instance.CurrentStory);
				StartCoroutine(currenPreloadRoutine);
			}
		}

		private IEnumerator PreloadEntireStory(Story story)
		{
			// Starts at index 1, so page 0 is never preloaded.
			for(int pageIndex = 1 ; pageIndex < story.Pages.Length ; pageIndex++)
			{
				IEnumerator pagePreloadRoutine = PreloadPage(story.Pages[pageIndex]);
				// Drives the inner enumerator by hand, yielding one frame per step, so pages load
				// one after another and never in parallel.
				while(pagePreloadRoutine.MoveNext())
				{
					yield return null;
				}
			}
		}

		private IEnumerator PreloadPage(StoryPage page)
		{
			StoryPlayerLogger.LogDebug("Preloading page " + page);

			StoryPageLoadOperation currentOperation = null;

			// The delegate may supply its own operation; otherwise a default one is built with
			// preload set.
			if(!StoryPlayContext.Current.PageLoaderDelegate.UseCustomPagePreloadOperation(page, SharedFontCache, out currentOperation))
			{
				currentOperation = new StoryPageLoadOperation(page, SharedFontCache, preload:true);
			}

			while(currentOperation.MoveNext())
			{
				yield return null;
			}

			if(!currentOperation.Success)
			{
				StoryPlayerLogger.LogError("Failed to preload page " + page);
			}
			else
			{
				StoryPlayerLogger.LogDebug("Finshed preloading page " + page);
			}
		}




	}
}
