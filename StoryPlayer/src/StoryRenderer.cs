/*
 * Watches the story navigation store and turns its state into screens: a loading screen while
 * loading, then a newly built StoryPageRenderer for each page, plus story or page background
 * music. The store calls Refresh after registration in Start. Refresh reacts only when the page
 * index or state changed, and it restarts a single render coroutine. That coroutine waits for the
 * loading screen to be fully visible before swapping pages behind it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using FluxUnity;
using UnityEngine;
using PeldaNor.StoryPlayer;

namespace StoryPlayer
{

    public class StoryRenderer : FluxBaseRenderer
    {

        public int CurrentPageIndexBeingRendered
        {
            get
            {
                if (currentPageRenderer == null)
                {
                    // Returns -1 while no page renderer exists, including the frame between
                    // destroying the old page and creating the new one.
                    return -1;
                }
                else
                {
                    return currentPageRenderer.Page.Index;
                }
            }
        }

        public StoryPageLoadingRenderer LoadingRenderer;

        public RectTransform PageRendererContainer;

        public StoryAudioResourcePlayer BackgroundMusicPlayer;

        public StoryGameReferenceContainer GameReferenceContainer;

        public StorySharedElements SharedElements;

        private int currentPageIndex = -1;

        private IEnumerator currentStateRenderRoutine;

        private StoryPageRenderer currentPageRenderer;

        private StoryNavigationStore.State currentState;

        private bool _Unregistered = false;

        void Awake()
        {
        }


        void Start()
        {
            StoryNavigationStore.Instance.RegisterObserver(this);
        }

        void OnDestroy()
        {
            // The flag limits unregistration to one call, and the existence check avoids touching
            // the store once it is gone.
            if (!_Unregistered)
            {
                _Unregistered = true;
                if (StoryNavigationStore.InstanceExists)
                {
                    StoryNavigationStore.Instance.UnregisterObserver(this);
                }
            }
        }

        public override void Refresh(IFluxEvent transition)
        {
            if (currentPageIndex != StoryNavigationStore.Instance.CurrentPageIndex || currentState != StoryNavigationStore.Instance.CurrentState)
            {
                currentPageIndex = StoryNavigationStore.Instance.CurrentPageIndex;
                currentState = StoryNavigationStore.Instance.CurrentState;

                // Only the state routine is stopped; a RenderPage coroutine it already started
                // keeps running on its own.
                if (currentStateRenderRoutine != null)
                {
                    StopCoroutine(currentStateRenderRoutine);
                    currentStateRenderRoutine = null;
                }
                StartCoroutine(currentStateRenderRoutine = RenderNewState());
            }
        }

        private IEnumerator RenderNewState()
        {
            if (currentState == StoryNavigationStore.State.WaitingForFirstPageToLoad)
            {
                // Shared navigation buttons are built once per story, in the first state, and
                // reused by every page render.
                CreateReusableStorySharedElements(StoryNavigationStore.Instance.CurrentStory);
                PlayStoryBackgroundMusic();
            }

            if (currentState == StoryNavigationStore.State.Loading)
            {
                LoadingRenderer.RenderLoading(StoryNavigationStore.Instance.CurrentStory);
            }
            else if (currentState == StoryNavigationStore.State.Page)
            {
                // Polls every frame until the loading screen is fully visible before the page swap
                // starts; the loading screen is hidden right after the page render begins.
                while (!LoadingRenderer.IsFullyVisible)
                    yield return null;
                StartCoroutine(RenderPage(StoryNavigationStore.Instance.CurrentPage));
                LoadingRenderer.Hide();
            }
        }

        private void CreateReusableStorySharedElements(Story story)
        {
            SharedElements = new StorySharedElements(story);
        }

        private void PlayStoryBackgroundMusic()
        {
            Story story = StoryNavigationStore.Instance.CurrentStory;
            if (!story.BackgroundMusic.IsEmpty)
            {
                BackgroundMusicPlayer.FadeTo(story.BackgroundMusic);
            }
        }

        private void PlayPageBackgroundMusic(StoryPage page)
        {
            BackgroundMusicPlayer.FadeTo(page.BackgroundMusic);
        }

        private IEnumerator RenderPage(StoryPage page)
        {
            DestroyCurrentPageRenderer();
            // Object.Destroy takes effect at the end of the frame, so waiting one frame lets the
            // old page leave the hierarchy before the new one is added.
            yield return null;
            GameObject pageGO = new GameObject("Page " + page.Index);
            // The RectTransform must be added before StoryPageRenderer, whose Awake looks it up as
            // soon as the component is added.
            RectTransform pageRectTransform = pageGO.AddComponent<RectTransform>();
            pageRectTransform.SetParent(PageRendererContainer, false);
            pageRectTransform.FitParent();

            currentPageRenderer = pageGO.AddComponent<StoryPageRenderer>();
            currentPageRenderer.GameReferenceContainer = GameReferenceContainer;

            if (!page.BackgroundMusic.IsEmpty)
            {
                PlayPageBackgroundMusic(page);
            }
            else
            {
                //if current page has no background music, use the OLD background music instead. 
                //It will only change when a page with another background music appears
                PlayStoryBackgroundMusic();
            }

            // Page is set even when the delegate vetoes rendering, so
            // CurrentPageIndexBeingRendered still reports this page.
            currentPageRenderer.Page = page;

            if (StoryPlayContext.Current.PageRendererDelegate.WillRenderPage(page))
            {
                currentPageRenderer.RenderPage(page, SharedElements);
            }
        }

        private void DestroyCurrentPageRenderer()
        {
            if (currentPageRenderer != null)
            {
                currentPageRenderer.Destroy();
                currentPageRenderer = null;
            }
        }

        void Update()
        {
            if (Input.GetKeyDown(KeyCode.Escape))
            {
                StoryAction.ExitStory.Perform();
            }
        }

    }
}
