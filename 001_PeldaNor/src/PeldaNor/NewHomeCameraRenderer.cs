/*
 * Drives the home camera by tweening a horizontal ScrollRect's normalized position and firing
 * animator triggers for the intro, zoom, island focus and bubble game modes. Refresh observes four
 * flux stores. It locks or unlocks scrolling around the bubble game, and it unfocuses an island
 * once the home section is current, no download is running and navigation is outside Content. Each
 * frame, Update maps the scroll position onto the catalog renderer's item list and dispatches
 * ISLAND_FOCUS_CHANGE when the item under the camera changes. The static lastItemFocused outlives
 * this component, so after a later NewHomeCatalogRenderer rebuild calls
 * IslandRenderersFinishedLoading, the camera snaps back to that island.
 */
using UnityEngine;
using DG.Tweening;
using Flux;
using PeldaNor.Flux;
using UnityEngine.UI;
using UnityEngine.Events;

namespace PeldaNor
{
    /**
     * Handles the animation and scrolling of the camera.
     */
    public class NewHomeCameraRenderer : MonoBehaviour, IFluxStoreObserver
    {
        
        /* references to animators for all elements affected by the camera zoom in/zoom out */
        public Animator SecondLevelCloudsAnimator;
        public Animator MainCameraAnimator;
        public Animator UIButtonsAnimator;
        public Animator AvatarIslandAnimator;
        
        /* the DoTween path for the camera */
        public DOTweenPath CameraPath;
        
        /* the percentage of how far the bar can be scrolled before it is considered on limits for the focused state */
        public float ZoomOutMinScrollPercentage = 0.2f;
        public float ZoomOutMaxScrollPercentage = 0.8f;
        
        /* references to scripts */
        public NewHomeCatalogRenderer NewHomeCatalogRenderer;
        public ScrollRect CameraScroller;
        
        /* state flags */
        public bool IsIslandBeingFocused = false;
        public CatalogItem currentlyFocusedItem = null;
        
        /// <summary>
        /// Reads the same value as the private ScrollPercentage: 0 at the left end of the scroll
        /// content and 1 at the right end.
        /// </summary>
        public float CurrentScrollProgress
        {
            get {
                return CameraScroller.horizontalNormalizedPosition;
            }
        }

        /// <summary>
        /// Records the island's item as lastItemFocused and tweens the scroll to the island's
        /// InSectionScrollProgress over one second. The zoom triggers fire right away, alongside
        /// the tween rather than after it.
        /// </summary>
        public void FocusIsland(CatalogIslandRenderer islandRenderer)
        {
            lastItemFocused = islandRenderer.Item;
            IsIslandBeingFocused = true;
            DOTween.To(() => CameraScroller.horizontalNormalizedPosition,
                       val => CameraScroller.horizontalNormalizedPosition = val,
                       islandRenderer.InSectionScrollProgress, 1f).OnComplete(() => {
                // If UnFocusIsland ran during the one-second tween, the flag is already false and
                // scrolling stays enabled. Otherwise the scroller is disabled so the user cannot
                // drag away from the focused island.
                if (IsIslandBeingFocused)
                {
                    CameraScroller.enabled = false;
                }
            });
            FocusIsland();
        }

        /// <summary>
        /// Position saved when zooming out and restored when zooming back in.
        /// </summary>
        private float beforeZoomScrollPercentage;

        public bool ZoomedOut = false;

        public CatalogIslandRenderer FocusedIslandRenderer;

        /// <summary>
        /// Both directions fire the same two triggers, so the animator state must alternate in step
        /// with ZoomedOut.
        /// </summary>
        public void ToggleZoom(CatalogIslandRenderer recenterOnIsland = null)
        {
            MainCameraAnimator.SetTrigger("Home_zoom");
            UIButtonsAnimator.SetTrigger("Hidden_UI");

            ZoomedOut = !ZoomedOut;
            
            if (ZoomedOut)
            {
                float scrollPercentage = ScrollPercentage;
                beforeZoomScrollPercentage = scrollPercentage;
                // With the default limits, a saved position of 0.95 is centered at 0.8 and 0.1 is
                // centered at 0.2, while 0.5 stays as it is. The unclamped 0.95 is what gets
                // restored on zooming back in.
                scrollPercentage = Mathf.Clamp(scrollPercentage, ZoomOutMinScrollPercentage, ZoomOutMaxScrollPercentage);
                
                CenterInScrollPercentage(scrollPercentage);
            } else
            {
                if (recenterOnIsland != null)
                {
                    // Zooming in with an island replaces the saved position with that island's
                    // position.
                    beforeZoomScrollPercentage = recenterOnIsland.InSectionScrollProgress;
                }
                CenterInScrollPercentage(beforeZoomScrollPercentage);
            }
        }

        /// <summary>
        /// Tweens over one second. Earlier tweens are not killed, so an overlapping call leaves two
        /// tweens writing the same position.
        /// </summary>
        public void CenterInScrollPercentage(float percentage, UnityAction onComplete = null)
        {
            DOTween.To(() => CameraScroller.horizontalNormalizedPosition,
                      val => CameraScroller.horizontalNormalizedPosition = val, percentage, 1f).OnComplete(() => {
                if (onComplete != null) {
                    onComplete();
                }
            });
        }

        private float ScrollPercentage
        {
            get
            {
                return CameraScroller.horizontalNormalizedPosition;
            }
        }
        
        /// <summary>
        /// NewHomeCatalogRenderer calls this at the end of each RenderSection. It does nothing
        /// after UnFocusIsland has cleared lastItemFocused.
        /// </summary>
        public void IslandRenderersFinishedLoading()
        {
            if (lastItemFocused != null)
            {
                CenterIslandForCatalogItem(lastItemFocused);
                // Preset so that Update dispatches no change when the index under the camera maps
                // to this same item.
                currentlyFocusedItem = lastItemFocused;
            }
        }

        /// <summary>
        /// Jumps without a tween. Only references to the games, stories, videos or thematic channel
        /// sections re-enter focus mode; other items are just centered. No matching renderer means
        /// no move at all.
        /// </summary>
        private void CenterIslandForCatalogItem(CatalogItem item)
        {
            CatalogIslandRenderer islandRenderer = GetIslandRendererForItem(item);
            if (islandRenderer != null) {
                CenterIslandImmediately(islandRenderer);
                if (item.isReferenceToGamesSection || item.isReferenceToStoriesSection || item.isReferenceToVideosSection
                    || item.isReferenceToThematicChannel)
                {
                    FocusIsland(islandRenderer);
                }
            }
            
        }


        /*********************************************************
         * Editor Specifics to allow user to center from catalog.
         *********************************************************/
        public void CenterIslandImmediately(CatalogIslandRenderer islandRenderer)
        {
            CameraScroller.horizontalNormalizedPosition = islandRenderer.InSectionScrollProgress;
        }

        private CatalogIslandRenderer GetIslandRendererForItem(CatalogItem item)
        {
            CatalogIslandRenderer[] islandRenderers = NewHomeCatalogRenderer.IslandRenderers;
            // Matches by id rather than by reference, so an item from a rebuilt catalog with the
            // same id still finds its renderer.
            return islandRenderers.Find(islandRenderer => islandRenderer.Item.id == item.id);
        }
        
        
        
        private static CatalogItem lastItemFocused = null;

        /// <summary>
        /// Static, so the intro plays once per run, however many times this component is recreated.
        /// </summary>
        private static bool introShown = false;

        // Use this for initialization
        void Start()
        {
            if (ShouldDisplayIntro())
            {
                ShowIntro();
            }

            CatalogStore.Instance.RegisterObserver(this);
            DownloadStore.Instance.RegisterObserver(this);
            AppNavigationStore.Instance.RegisterObserver(this);
            WakaBubbleStore.Instance.RegisterObserver(this);

        }
        
        void OnDestroy()
        {
            CatalogStore.Instance.UnregisterObserver(this);
            DownloadStore.Instance.UnregisterObserver(this);
            AppNavigationStore.Instance.UnregisterObserver(this);
            // Only WakaBubbleStore is checked for existence before unregistering; the other three
            // stores are accessed directly.
            if (WakaBubbleStore.InstanceExists)
            {
                WakaBubbleStore.Instance.UnregisterObserver(this);
            }
        }

        private bool ShouldDisplayIntro()
        {
            return !introShown;
        }

        public void ShowIntro()
        {
            introShown = true;

            SecondLevelCloudsAnimator.SetTrigger("Intro");
            MainCameraAnimator.SetTrigger("Intro");
            UIButtonsAnimator.SetTrigger("Intro");
            AvatarIslandAnimator.SetTrigger("Intro");
        }
        
        /// <summary>
        /// Shares its triggers with UnFocusIsland, so the "Zoom" and "Level_change" states toggle
        /// on each call, with no check of the current state.
        /// </summary>
        public void FocusIsland()
        {
            SecondLevelCloudsAnimator.SetTrigger("Zoom");
            MainCameraAnimator.SetTrigger("Zoom");
            UIButtonsAnimator.SetTrigger("Level_change");
        }

        public void UnFocusIsland()
        {
            // Cleared so that a later IslandRenderersFinishedLoading does not re-center and
            // refocus this island.
            lastItemFocused = null;
            CameraScroller.enabled = true;
            IsIslandBeingFocused = false;
            SecondLevelCloudsAnimator.SetTrigger("Zoom");
            MainCameraAnimator.SetTrigger("Zoom");
            UIButtonsAnimator.SetTrigger("Level_change");
        }

        public void Refresh(IFluxEvent refreshEvent)
        {

            // Game start and end toggle scrolling before the catalog null check, so this happens
            // even with no catalog loaded.
            if (refreshEvent is WakaGameStartEvent)
            {
                CameraScroller.enabled = false;
            }
            else if (refreshEvent is WakaGameEndEvent)
            {
                CameraScroller.enabled = true;
            }

            if (CatalogStore.Instance.catalog == null)
            {
                return;
            }

            if (refreshEvent is AppNavigationStateChanged)
            {
                AppNavigationStateChanged navigationStateChanged = (AppNavigationStateChanged) refreshEvent;
                if (navigationStateChanged.CurrentState == AppNavigationStore.AppNavigationState.WakaGame)
                {
                    EnterWakaGameMode();
                } else if (navigationStateChanged.CurrentState == AppNavigationStore.AppNavigationState.Catalog && 
                           navigationStateChanged.PreviousState == AppNavigationStore.AppNavigationState.WakaGame)
                {
                    ExitWakaGameMode();
                }
            }
            
            // Any event that arrives while all four conditions hold unfocuses the island, whatever
            // kind of event it is.
            if (CatalogStore.Instance.currentSection.isHomeSection && IsIslandBeingFocused && !DownloadStore.Instance.IsDownloadInProgress && AppNavigationStore.Instance.CurrentNavigationState != AppNavigationStore.AppNavigationState.Content)
            {
                UnFocusIsland();
            }
        }

        /// <summary>
        /// Enter and exit fire identical triggers, so the animator toggles between states on each
        /// call.
        /// </summary>
        private void EnterWakaGameMode()
        {
            MainCameraAnimator.SetTrigger("Home_game");
            UIButtonsAnimator.SetTrigger("Hidden_UI");
        }

        private void ExitWakaGameMode()
        {
            MainCameraAnimator.SetTrigger("Home_game");
            UIButtonsAnimator.SetTrigger("Hidden_UI");
        }

        private void Update()
        {
            
            // detect when scrolling, and dispatch currently focused item change
            var items = NewHomeCatalogRenderer.ItemsBeingRenderered;
            if (items == null)
            {
                return;   
            }
            
            float scrollPercentage = CameraScroller.horizontalNormalizedPosition;
            // Each item gets an equal 1/Count slice of the scroll. With 5 items, 0.5 gives index
            // 2. At exactly 1.0 the index is 5, which is out of range, so the method returns and
            // the previously focused item stays.
            int scrollIndex = (int) (scrollPercentage * items.Count);

            if (scrollIndex < 0 || scrollIndex >= items.Count)
            {
                return;
            }
            
            CatalogItem focusedItem = currentlyFocusedItem;

            currentlyFocusedItem = items[scrollIndex];
            
            
            if (focusedItem != currentlyFocusedItem)
            {
                // Dispatched only when the item under the camera changes, not on every frame.
                FluxDispatcher.Instance.Dispatch(new FluxAction(FluxActionType.ISLAND_FOCUS_CHANGE, currentlyFocusedItem));
            }
        }

        /// <summary>
        /// Compares by reference, unlike the id match used when re-centering.
        /// </summary>
        public bool IsCurrentlyFocusedIslandRenderer(CatalogIslandRenderer islandRenderer)
        {
            return islandRenderer.Item == currentlyFocusedItem;
        }
    }
}
