/*
 * Builds the home screen from the catalog's home section by filling a fixed pool of island slots
 * under IslandsParent with prefab instances chosen by item type. It also resizes the scroll
 * content and the camera path bounds to the number of islands used. Rendering happens on Start and
 * again on CatalogRefreshed, or on CatalogAvailabilityChanged while home is showing. Each render
 * invokes OnCatalogIslandRenderersUpdated, after RenderSection has already called
 * NewHomeCameraRenderer.IslandRenderersFinishedLoading with the new IslandRenderers. Start may
 * also schedule an app rater prompt or a register prompt, each at most once per run. Coroutines
 * delay either prompt until no gate, lock, other prompt, game or avatar edit is active.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using Flux;
using PeldaNor.Flux;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.Serialization;

namespace PeldaNor
{
    /**
     * Main class for rendering an instance of the home.
     *
     * Instantiates individual IslandRenderers based on the model.
     * Responds to model changes to update the rendering of the home state.
     */
    public class NewHomeCatalogRenderer : MonoBehaviour, IFluxStoreObserver
    {
        /* content island items prefab renderers */
        public CatalogIslandRenderer BrandedGenericContentRendererPrefab;
        public CatalogIslandRenderer BrandedVideoContentRendererPrefab;
        public CatalogIslandRenderer BrandedGamesContentRendererPrefab;
        public CatalogIslandRenderer BrandedStoryContentRendererPrefab;
        
        /* section island items prefab renderers */
        public CatalogIslandRenderer GameSectionItemRendererPrefab;
        public CatalogIslandRenderer DrawingsSectionItemRendererPrefab;
        public CatalogIslandRenderer StoriesSectionItemRendererPrefab;
        public CatalogIslandRenderer PlanetSectionItemRendererPrefab;
        public CatalogIslandRenderer SurpriserySectionItemRendererPrefab;
        public CatalogIslandRenderer VideoSectionItemRendererPrefab;
        
        /* the scroll content parent and the prefab island */
        public Transform IslandsParent;
        
        /* the DoTween path for the camera */
        public DOTweenPath CameraPath;
        public float CameraPathOriginalDuration;
        
        /* references to scripts */
        public NewHomeCameraRenderer NewHomeCameraRenderer;

        /* ugh, editor workarounds */
        public ScrollRect ScrollRect;
        public RectTransform ScrollViewContent;
        [HideInInspector]
        public List<CatalogItem> ItemsBeingRenderered;
        /// <summary>
        /// Content size from the scene, captured before any render shrinks it. Each render then
        /// scales from this original size rather than compounding on the previous result.
        /// </summary>
        private Vector2 initialScrollerSize;

        /* UI events */
        public UnityEvent OnCatalogIslandRenderersUpdated;
        
        /// <summary>
        /// Holds only the instances from the latest render, in slot order. Items whose prefab is
        /// null are left out.
        /// </summary>
        public CatalogIslandRenderer[] IslandRenderers;

        /// <summary>
        /// RenderSection calls GetChild(i) on IslandsParent for every i below this value, so the
        /// scene must hold at least this many slots.
        /// </summary>
        public int MaximumNumberOfIslands = 18;

        /// <summary>
        /// Awake runs before Start, so both captured values predate the first render.
        /// </summary>
        private void Awake()
        {
            initialScrollerSize = ScrollViewContent.sizeDelta;
            CameraPathOriginalDuration = CameraPath.duration;
        }
        
        // Use this for initialization
        void Start()
        {

            CatalogStore.Instance.RegisterObserver(this);
            
            
            // Unlike Refresh, this assumes the catalog is already loaded.
            RenderSection(CatalogStore.Instance.catalog.homeSection);
            OnCatalogIslandRenderersUpdated.Invoke();

            if (CanOpenAppRater())
            {
                RandomHelper.SetRandomSeed();
                // CanOpenRTR is evaluated first and consumes its flag before the 60% roll. If the
                // roll fails, the rater shows and no register prompt can appear for the rest of
                // this run.
                if (CanOpenRTR() && UnityEngine.Random.Range(0f, 1f) <= 0.6f)
                {
                    StartCoroutine(ShowReasonRegister(6.0f));
                }
                else
                {
                    StartCoroutine(OpenAppRater(7.0f));
                }
            } else if (CanOpenRTR())
            {
                StartCoroutine(ShowReasonRegister(6.0f));
            }
        }

        /// <summary>
        /// Static, so each prompt is attempted at most once per run across instances. The flag is
        /// consumed only when its check passes.
        /// </summary>
        private static bool _RaterFirstTime = true;
        private static bool _RTRFirstTime = true;

        private bool CanOpenAppRater()
        {
            // The rater is refused if it was already tried this run, if it was accepted or
            // dismissed before, if there have been two or fewer sessions, or if the country code
            // is "us".
            if (!_RaterFirstTime || UserManagerStore.Instance.AppRaterAcceptedOrDismissed 
                || UserManagerStore.Instance.NumberOfSessions <= 2 || UserManagerStore.Instance.CurrentUser.Locale.CountryCode.ToLower().Equals("us"))
            {
                return false;
            }

            _RaterFirstTime = false;

            return true;
        }
        
        private bool CanOpenRTR()
        {
            // Requires a guest user with at least three sessions.
            if (!_RTRFirstTime || !UserManagerStore.Instance.CurrentUser.IsGuest ||
                UserManagerStore.Instance.NumberOfSessions < 3)
            {
                return false;
            }

            _RTRFirstTime = false;

            return true;
        }

        private IEnumerator OpenAppRater(float delay)
        {
            // Waits until an AppRaterRenderer instance exists before the delay starts.
            var result = this.StartCoroutine<AppRaterRenderer>(AppRaterRenderer.WaitForInstance());
            yield return result.coroutine;
            
            yield return new WaitForSeconds(delay);
            // Re-checks every five seconds while a parent gate, an active screen lock, the
            // register frame, a non-idle bubble game or avatar editing is present.
            while (ParentGate.Instance != null ||
                   (ScreenlockHelper.Instance != null && ScreenlockHelper.Instance.Active) ||
                   ReasonRegisterFrame.Active() ||
                   WakaBubbleStore.Instance.GameState != WakaBubbleStore.WAKA_GAME_IDLE ||
                   UserManagerStore.Instance.RenderState == UserManagerRenderState.CatalogAvatarEdit)
            {
                yield return new WaitForSeconds(5.0f);
            }

            yield return result.coroutine;
            
            AppRaterRenderer.Instance.Show();
        }

        private IEnumerator ShowReasonRegister(float delay)
        {
            yield return this.StartCoroutine<ReasonRegisterFrame>(ReasonRegisterFrame.WaitForInstance()).coroutine;
            yield return new WaitForSeconds(delay);
            // Mirrors the rater's wait but checks AppRaterRenderer.Active instead, so the two
            // prompts never overlap.
            while (ParentGate.Instance != null || 
                    (ScreenlockHelper.Instance != null && ScreenlockHelper.Instance.Active) || 
                    AppRaterRenderer.Active() || 
                    WakaBubbleStore.Instance.GameState != WakaBubbleStore.WAKA_GAME_IDLE || 
                    UserManagerStore.Instance.RenderState == UserManagerRenderState.CatalogAvatarEdit)
            {
                yield return new WaitForSeconds(5.0f);
            }

            ReasonRegisterFrame.Instance.Show();
        }
        
        void OnDestroy()
        {
            CatalogStore.Instance.UnregisterObserver(this);
        }

        void Update()
        {
            // Escape acts only in the Catalog navigation state: it quits on home and otherwise
            // dispatches a return to the previous section.
            if (Input.GetKeyDown(KeyCode.Escape))
            {
                if (AppNavigationStore.Instance.CurrentNavigationState ==
                    AppNavigationStore.AppNavigationState.Catalog)
                {
                    if (CatalogStore.Instance.currentSection.isHomeSection)
                    {
                        Application.Quit();
                    }
                    else
                    {
                        FluxDispatcher.Instance.Dispatch(new FluxAction(FluxActionType.RETURN_TO_PREVIOUS_CATALOG_SECTION));
                    }
                }
            }
        }
        
        public void Refresh(IFluxEvent refreshEvent)
        {
            
            if (CatalogStore.Instance.catalog == null)
            {
                return;
            }

            // Availability changes re-render only while home is the current section.
            if (refreshEvent is CatalogRefreshed || (refreshEvent is CatalogAvailabilityChanged
                    && CatalogStore.Instance.currentSection.isHomeSection))
            {
                RenderSection(CatalogStore.Instance.catalog.homeSection);
                OnCatalogIslandRenderersUpdated.Invoke();
            }

        }
        
        private void RenderSection(CatalogSection section)
        {
            List<CatalogItem> items = section.items;
            ItemsBeingRenderered = items;

            // With 10 items and the default 18 slots, 10 are rendered; with 25 items, 18 are
            // rendered.
            int numberOfItemsToRender = Mathf.Min(MaximumNumberOfIslands, items.Count);
            
            /*
             * In order to have an infinite scroller we need to have at least 2 renderers on the scene, 
             * to do this we know we are always reducing the islands to only render 16, however we do not
             * want to spend CPU rendering 16 textures that are not desired on the UI, this modifies the scroll's path
             * so that although there are 16 islands in the scene, the bounds are as if the elements were the amount of the catalog Islands. 
             **/
            var tweenUtils = CameraPath.GetComponent<TweenUtils>();
            // With 10 items: (10 - 1) / 18 = 0.5, so the path and content stop halfway. With 18
            // items the result is 17/18.
            tweenUtils.MaxProgress = (float)(numberOfItemsToRender - 1) / (float)MaximumNumberOfIslands;

            // adjust the rect transform of the content to accommodate the extra space
            Vector2 originalScrollerSize = initialScrollerSize;
            // With a MaxProgress of 0.5, content that is 3600 wide in the scene becomes 1800 wide.
            originalScrollerSize.x *= tweenUtils.MaxProgress;
            ScrollViewContent.sizeDelta = originalScrollerSize;
          
            List<CatalogIslandRenderer> islandRendererList = new List<CatalogIslandRenderer>();
            // for 0 to the maximumNumberOfIslands, if we have more items in the catalog to render, activate and populate the renderer at
            // that index, otherwise just destroy whatever is there and disprove it
            for (int i = 0; i < MaximumNumberOfIslands; i++)
            {
                // A container with more than two children holds an instance from an earlier render
                // at index 0 (see SetAsFirstSibling), which is destroyed before the new one is
                // added.
                Transform islandContainer = IslandsParent.GetChild(i).GetChild(0);
                if (islandContainer.childCount > 2)
                {
                    // destroy last child (previously instantiated if any futue)
                    Destroy(islandContainer.GetChild(0).gameObject);
                }
                
                if (i < numberOfItemsToRender)
                {
                    islandContainer.gameObject.SetActive(true);
                    CatalogItem item = items[i];

                    CatalogIslandRenderer islandRendererPrefab = prefabForCatalogItem(item);
                    if (islandRendererPrefab == null)
                    {
                        // A null prefab leaves the slot active but empty, with no entry in
                        // IslandRenderers.
                        continue;
                    }

                    // These values are written onto the prefab before Instantiate so the clone
                    // carries them, whereas Item is set on the clone afterwards.
                    islandRendererPrefab.NewHomeCameraRenderer = NewHomeCameraRenderer;
                    // With 10 items, i = 3 gives 3/9 ≈ 0.333 and the last item gives 1.0. The
                    // camera tweens to these values to center each island.
                    islandRendererPrefab.InSectionScrollProgress = i / (numberOfItemsToRender - 1.0f);
                    islandRendererPrefab.itemIndex = i;
                    
                    // instantiate new island renderer and all the data it has
                    var islandRendererInstance = Instantiate(islandRendererPrefab.gameObject);
                    islandRendererInstance.GetComponent<CatalogIslandRenderer>().Item = item;
                    islandRendererList.Add(islandRendererInstance.GetComponent<CatalogIslandRenderer>());

                    var clickPassThrough = islandRendererInstance.AddComponent<ClickPassThrough>();
                    clickPassThrough.PassThrough = ScrollRect.gameObject;

                    islandRendererInstance.transform.SetParent(islandContainer, false);
                    // Placed first so that the next render finds and destroys it at child index 0.
                    islandRendererInstance.transform.SetAsFirstSibling();
                    
                }
                else
                {
                    islandContainer.gameObject.SetActive(false);
                }
            }

            IslandRenderers = islandRendererList.ToArray();
            // Called after IslandRenderers is assigned, because the camera's lookup reads that
            // array.
            NewHomeCameraRenderer.IslandRenderersFinishedLoading();
        }

        /* get the proper prefab that will be rendered based on the object type */
        private CatalogIslandRenderer prefabForCatalogItem(CatalogItem item) 
        {
            // Section references are checked before subtype, so an item flagged as both gets the
            // section prefab. Anything unmatched, including thematic channel references, gets the
            // generic prefab.
            if (item.isReferenceToGamesSection)
            {
                return GameSectionItemRendererPrefab;
            } else if (item.isReferenceToDrawingsSection)
            {
                return DrawingsSectionItemRendererPrefab;
            } else if (item.isReferenceToVideosSection)
            {
                return VideoSectionItemRendererPrefab;
            } else if (item.isReferenceToPlanetSection)
            {
                return PlanetSectionItemRendererPrefab;
            } else if (item.isReferenceToSurpriserySection)
            {
                return SurpriserySectionItemRendererPrefab;
            } else if (item.isReferenceToStoriesSection)
            {
                return StoriesSectionItemRendererPrefab;
            } else if (item.itemSubType == CatalogItem.ItemSubType.Game)
            {
                return BrandedGamesContentRendererPrefab;
            } else if (item.itemSubType == CatalogItem.ItemSubType.Video)
            {
                return BrandedVideoContentRendererPrefab;
            } else if (item.itemSubType == CatalogItem.ItemSubType.Story)
            {
                return BrandedStoryContentRendererPrefab;
            }
            else
            {
                return BrandedGenericContentRendererPrefab;
            }
        }
    }
}
