/*
 * Loads the page that the navigation store points at, one load operation at a time. Start
 * registers the component as a store observer, and OnDestroy unregisters it. Refresh starts the
 * LoadPage coroutine only in the first-page or loading states. LoadPage takes a custom operation
 * from the play context or builds a default one, and advances it once per frame. On success it
 * dispatches a first-page or ordinary finish event, and on failure it logs an error.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using FluxUnity;
using PeldaNor.StoryPlayer;

namespace StoryPlayer
{
    public class StoryPageLoader : FluxBaseRenderer
    {
        public StorySharedFontCache SharedFontCache;
        
        /// <summary>
        /// Set to the operation that a new LoadPage call is about to replace, so it stays null
        /// until a second load starts.
        /// </summary>
        public StoryPageLoadOperation LastLoadOperation { get; private set; }
        
        // Current operation to load a page
        // Can be custom, or internal (default)
        private StoryPageLoadOperation currentOperation;
        
        private void Start()
        {
            StoryNavigationStore.Instance.RegisterObserver(this);
        }
        
        private bool _Unregistered;
        private void OnDestroy()
        {
            // The flag keeps unregistering to a single run, and the InstanceExists check skips the
            // store when its singleton no longer exists during teardown.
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
            // While a load is unfinished, the notification is dropped, so a state change that
            // arrives mid-load starts no second coroutine.
            if (currentOperation != null && !currentOperation.Finished)
            {
                return;
            }
            
            StoryNavigationStore store = StoryNavigationStore.Instance;

            // Both branches read the page at CurrentPageIndex and differ only in the firstLoad
            // flag, which decides which finish event LoadPage dispatches.
            if (store.CurrentState == StoryNavigationStore.State.WaitingForFirstPageToLoad)
            {
                StoryPage page = store.CurrentStory.Pages[store.CurrentPageIndex];
                StartCoroutine(LoadPage(page, firstLoad: true));                
            }
            else if (store.CurrentState == StoryNavigationStore.State.Loading)
            {
                StoryPage page = store.CurrentStory.Pages[store.CurrentPageIndex];
                StartCoroutine(LoadPage(page));                
            }           
        }

        private IEnumerator LoadPage(StoryPage page, bool firstLoad = false)
        {
            StoryPlayerLogger.LogInfo($"Loading page {page}");

            LastLoadOperation = currentOperation;
            
            // First, check if playercontext is registered and allows custom loaders
            
            if (!StoryPlayContext.Current.PageLoaderDelegate.UseCustomPageLoadOperation(page, SharedFontCache, out currentOperation))
            {
                // Use the Story Player's loader if client code isn't overriding it
                currentOperation = new StoryPageLoadOperation(page, SharedFontCache, false);
            }
            
            // The do-while yields a frame before the first MoveNext and then one frame per step,
            // so the operation advances at most once per frame until MoveNext returns false.
            do
            {
                yield return null;
            }
            while (currentOperation.MoveNext());

            if (currentOperation.Success)
            {
                StoryPlayerLogger.LogInfo($"Finished loading page {page}");

                // Only for debug exports, this logs each page resource whose IsLoaded is false,
                // and the finish event is still dispatched afterwards.
                if (StoryNavigationStore.Instance.CurrentStory.ExportSettings.Debug)
                {
                    AssertThatAllPageResourcesHaveBeenLoaded(page);
                }

                if (firstLoad)
                {
                    SPDispatcher.Instance.Dispatch(new STORYPLAYER_FINISH_LOAD_FIRST_PAGE());
                }
                else
                {
                    SPDispatcher.Instance.Dispatch(new STORYPLAYER_FINISH_LOAD_PAGE());
                }
            }
            else
            {
                // On failure no finish event is dispatched, and currentOperation keeps the failed
                // operation.
                StoryPlayerLogger.LogError($"Failed to load page {page}");
            }            
        }
        
        private void AssertThatAllPageResourcesHaveBeenLoaded(StoryPage page)
        {
            var failedResources = from resource in page.GetAllResources()
                where !resource.IsLoaded
                select resource;

            foreach (StoryResource failedResource in failedResources)
            {
                Debug.LogError($"Resource was marked as not loaded {failedResource}");                
            }
        }
    }
}
