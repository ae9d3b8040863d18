/*
 * Redraws the story player when the navigation store refreshes. It shows the loading screen while
 * a page loads, builds a fresh page renderer once the page is ready, and manages background music.
 * Refresh reacts only when the page index or phase differs from the last values it saw. Each
 * change runs a coroutine that may wait for the loading screen before it builds the page.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Flux;
using System.Collections;
using PeldaNor.StoryPlayer;

namespace PeldaNor.StoryPlayer
{
	public class StoryRenderer : FluxBaseMonoBehaviourRenderer 
	{
		public StoryPageLoadingRenderer LoadingRenderer;
		public RectTransform PageRendererContainer;
		public StoryAudioResourcePlayer BackgroundMusicPlayer;

		StoryLinearPageRenderer currentPageRenderer;
		/// <summary>
		/// Starts at -1, which never matches a real page index, so the first refresh always counts
		/// as a change.
		/// </summary>
		private int currentPageIndex = -1;
		private StoryNavigationStore.State currentState;

		public override void Refresh (IFluxEvent transition)
		{
			//Page change requires new rendering
			if (currentPageIndex != StoryNavigationStore.Instance.CurrentPageIndex || currentState != StoryNavigationStore.Instance.CurrentState)
			{
				currentPageIndex = StoryNavigationStore.Instance.CurrentPageIndex;
				currentState = StoryNavigationStore.Instance.CurrentState;
				// Each change starts its own coroutine, and earlier ones keep running.
				StartCoroutine (RenderNewState ());
			}
		}

		IEnumerator RenderNewState()
		{
			//We need to start the music when the first page is rendered
			if (currentState == StoryNavigationStore.State.WaitingForFirstPageToLoad)
				PlayStoryBackgroundMusic ();

			if (currentState == StoryNavigationStore.State.Loading)
				LoadingRenderer.RenderLoading (StoryNavigationStore.Instance.CurrentStory);

			else if (currentState == StoryNavigationStore.State.Page)
			{
				//Delayed rendering to wait for loading animation to end
				while (LoadingRenderer.IsFullyVisible == false)
					yield return null;

				// The page is built only after the loading screen fully covers the container, so
				// the old page is swapped out of view. The loading screen is hidden afterwards.
				RenderPage (StoryNavigationStore.Instance.CurrentPage);
				LoadingRenderer.Hide ();
			}
		}

		void PlayStoryBackgroundMusic()
		{
			//Play story background music if the story has one
			Story s = StoryNavigationStore.Instance.CurrentStory;

			if (s.BackgroundMusic.IsEmpty == false)
				BackgroundMusicPlayer.FadeTo (s.BackgroundMusic);
		}

		void PlayPageBackgroundMusic(StoryPage page)
		{
			BackgroundMusicPlayer.FadeTo (page.BackgroundMusic);
		}
			
		void RenderPage (StoryPage page)
		{
			DestroyCurrentPageRenderer ();

			//Create new and fresh page renderer
			GameObject obj = new GameObject ("Page " + page.Index);
			RectTransform objTransform = obj.AddComponent<RectTransform> ();
			// Passing false keeps the local layout values rather than the world position, so the
			// page sits inside the container.
			objTransform.SetParent (PageRendererContainer, false);
			objTransform.FitParent ();

			currentPageRenderer = obj.AddComponent<StoryLinearPageRenderer> ();
			currentPageRenderer.RenderPage (page);

			// A page's own music takes priority. A page without music falls back to the story
			// music.
			if (page.BackgroundMusic.IsEmpty == false)
				PlayPageBackgroundMusic (page);
			else
				PlayStoryBackgroundMusic ();
		}

		void DestroyCurrentPageRenderer ()
		{
			if (currentPageRenderer != null)
			{
				GameObject.Destroy (currentPageRenderer.gameObject);
				currentPageRenderer = null;
			}
		}
			
		void Update ()
		{
		}
			
		public override StoreType StoreType 
		{
			get
			{
				return StoreType.STORYPLAYER_STORE;
			}
		}
	}
}
