/*
 * Builds one story page as UI. It creates a background image, the page's own elements filtered by
 * milestone progress, and the shared navigation buttons; for game pages it also creates a game
 * prefab instantiated on its own. StoryRenderer creates this renderer, calls RenderPage once and
 * later calls Destroy. A static field points at whichever instance was enabled last, so other
 * components can look up element renderers. Game win and loss events, and quiz extra-info events,
 * lead to page navigation or to hiding and showing the navigation buttons through scale tweens.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.Events;
using PeldaNor.StoryPlayer;

namespace StoryPlayer
{

    public class StoryPageRenderer : MonoBehaviour
    {

        /// <summary>
        /// Set in OnEnable and cleared in OnDisable only if it still points here, so disabling an
        /// older page cannot wipe the reference to a newer one.
        /// </summary>
        public static StoryPageRenderer CurrentPageRenderer;

        public StoryPage Page;

        public StoryImageResourceRenderer BackgroundImageRenderer;

        /// <summary>
        /// Holds only page elements that passed shouldRenderElement, in render order; shared
        /// navigation buttons go to pageSharedElementRenderers instead.
        /// </summary>
        private List<StoryElementRenderer> elementRenderers = new List<StoryElementRenderer>();

        public StoryGameReferenceContainer GameReferenceContainer;

        private GameObject currentGameRoot = null;

        private List<StoryElementRenderer> pageSharedElementRenderers = new List<StoryElementRenderer>();

        private RectTransform RectTransform;

        void OnEnable()
        {
            CurrentPageRenderer = this;
        }

        void OnDisable()
        {
            if (CurrentPageRenderer == this)
            {
                CurrentPageRenderer = null;
            }
        }

        void Awake()
        {
            // Cached in Awake, so a RectTransform must already be on the object when this
            // component is added; StoryRenderer adds it first.
            RectTransform = GetComponent<RectTransform>();
        }

        public StoryElementRenderer GetElementRenderer(int elementIndex)
        {
            // The index counts rendered elements only: if page element 1 is skipped by a milestone
            // rule, page element 2 is found at index 1.
            if (elementRenderers.Count > elementIndex)
            {
                return elementRenderers [elementIndex];
            }
            else
            {
                return null;
            }
        }

        public StoryElementRenderer GetElementRenderer(string elementId)
        {
            // Searches page elements by id only, not the shared buttons; Find returns null when
            // nothing matches, and StoryTriggerDetector keeps polling until it gets a result.
            return elementRenderers.Find(elementRenderer => elementRenderer.Element.Id.Equals(elementId));
        }

        private static int IPHONE_X_W = 2436;
        private static int IPHONE_X_H = 1125;
        /// <summary>
        /// Screens wider than this aspect get the fixed 2436 by 1125 background size instead of
        /// StoryPage.Size: 1920x1080 gives 1.78 and takes the normal path, while 2436x1125 gives
        /// about 2.17 and takes the wide one.
        /// </summary>
        private static float IPHONE_NORMAL_ASPECT = 1.8f;

        public void RenderPage(StoryPage page, StorySharedElements sharedElements)
        {
            Page = page;

            GameObject backgroundObj = RectTransform.AddChild("Background");
            StoryImageResourceRenderer imageRenderer = backgroundObj.AddComponent<StoryImageResourceRenderer>();
            if (!page.BackgroundImage.IsEmpty)
            {
                StoryImageResource imageResource = page.BackgroundImage;
                StoryImageResource overrideImageResource;
                if (StoryPlayContext.Current.ImageRendererDelegate.ShouldRenderAlternativeImageResource(page, imageResource, out overrideImageResource))
                {
                    imageResource = overrideImageResource;
                }

                float currentAspect = (float)Screen.width / (float)Screen.height;
                if (currentAspect > IPHONE_NORMAL_ASPECT) {
                    //show for iPhone X, which has an aspect ratio of 19.5:9
                    imageRenderer.RenderImage(imageResource, page.BackgroundImageFit == StoryImageFitMode.Tile);
                    backgroundObj.EnsureComponent<StoryElementSizeRenderer>().RenderSize(new StoryElementSize() {
                        Width = IPHONE_X_W,
                        Height = IPHONE_X_H
                    }, StoryElementPadding.NoPadding);
                } else {
                    //do the normal thing
                    imageRenderer.RenderImage(imageResource, page.BackgroundImageFit == StoryImageFitMode.Tile);
                    backgroundObj.EnsureComponent<StoryElementSizeRenderer>().RenderSize(StoryPage.Size, StoryElementPadding.NoPadding);
                }
            }

            // index only advances for elements actually rendered and carries on into the shared
            // buttons, so child names run Element 0, 1, 2 without gaps.
            int index = 0;
            foreach (StoryElement element in page.Elements)
            {
                if (shouldRenderElement(element))
                {
                    elementRenderers.Add(RenderElement(element, index));
                    index++;
                }
            }

            // Asked once per render: when true, Next and Previous start at scale zero and wait for
            // ShowAllNavigationElements, while the close button is always shown.
            bool shouldHideNavigationButtons = StoryPlayContext.Current.PageRendererDelegate.ShouldPageNavigationButtonsStartHidden(page);
            //RenderSharedElements for navigating between pages
            IEnumerable<StoryElement> sharedElementsForPage = GetSharedElementsForPage(page, sharedElements);
            foreach (StoryElement sharedElement in sharedElementsForPage)
            {
                bool isCloseButtonElement = sharedElement == sharedElements.CloseButtonElement;
                //only hide navigation buttons (until game ends)
                bool shouldHideElement = !isCloseButtonElement && shouldHideNavigationButtons;
                pageSharedElementRenderers.Add(RenderElement(sharedElement, index, shouldHideElement));
                index++;
            }

            // The game is started last, after all elements and buttons exist, so its events can
            // hide or show buttons already in pageSharedElementRenderers.
            if (page.IsGame)
            {
                RenderGame(page.Game);
            }
        }

        /// <summary>
        /// ShowOnlyIfMilestoneReached is tested first, so an element with both flags set follows
        /// only that one; progress is read at render time, so reaching a milestone later does not
        /// change a page already rendered.
        /// </summary>
        private bool shouldRenderElement(StoryElement element)
        {
            //progress-based stuff
            if (element.ShowOnlyIfMilestoneReached)
            {
                StoryProgress currentProgress = StoryNavigationStore.Instance.CurrentProgress;
                int pageIndexWithMilestone = element.MilestonePageToReach.PageIndex;
                return currentProgress.ReachedMilestone(pageIndexWithMilestone);
            }
            else if (element.HideIfMilestoneReached)
            {
                StoryProgress currentProgress = StoryNavigationStore.Instance.CurrentProgress;
                int pageIndexWithMilestone = element.MilestonePageToReach.PageIndex;
                return !currentProgress.ReachedMilestone(pageIndexWithMilestone);
            }
            else
            {
                return true;
            }
        }

    
        public void Destroy()
        {
            if (currentGameRoot != null)
            {
                Destroy(currentGameRoot);
            }

            Destroy(gameObject);
        }


        private void RenderGame(IStoryGame storyGame)
        {
            GameObject gamePrefab = GetGamePrefab(storyGame.GameType);
            GameObject gameInstance = GameObject.Instantiate(gamePrefab);
            currentGameRoot = gameInstance;
            //move game closer to camera
            var gameInstancePos = gameInstance.transform.position;
            gameInstancePos.z = 2;
            gameInstance.transform.position = gameInstancePos;
            // The prefab root must carry an IGameAsset component; it is initialized with the
            // page's parameters, and listeners are attached before StartGame so any win or loss
            // raised from then on reaches this renderer.
            IGameAsset gameAsset = gameInstance.GetComponent<IGameAsset>();
            gameAsset.InitializeGame(storyGame.GameParams);

            SetupGameEvents(gameAsset);

            gameAsset.StartGame();
        }

        private GameObject GetGamePrefab(StoryGameType gameType)
        {
            return GameReferenceContainer.GetGamePrefab(gameType);
        }

        private void SetupGameEvents(IGameAsset gameAsset)
        {
            gameAsset.OnGameWon.AddListener(OnGameWon);
            gameAsset.OnGameLost.AddListener(OnGameLost);
            if(gameAsset is QuizGameAsset)
            {
               SetupQuizEvents((QuizGameAsset) gameAsset);
            }
        }

        private void SetupQuizEvents(QuizGameAsset quizAsset)
        {
            quizAsset.OnExtraInfoStartedShowing.AddListener(OnQuizExtraInfoAppeared);
            quizAsset.OnExtraInfoFinishedShowing.AddListener(OnQuizExtraInfoDisappeared);
        }

        private void OnQuizExtraInfoAppeared()
        {
            pageSharedElementRenderers.ForEach(HideElementRenderer);
        }

        private void OnQuizExtraInfoDisappeared()
        {
            pageSharedElementRenderers.ForEach(ShowElementRenderer);
        }

        public void HideAllNavigationElements()
        {
            pageSharedElementRenderers.ForEach(HideElementRenderer);
        }

        public void ShowAllNavigationElements()
        {
            pageSharedElementRenderers.ForEach(ShowElementRenderer);
        }

        private void HideElementRenderer(StoryElementRenderer elementRenderer)
        {
            // Shrinks to zero over 0.4 seconds with the InBack ease; ShowElementRenderer is the
            // mirror, growing back to full scale with OutBack.
            elementRenderer.transform.DOScale(0, 0.4f).SetEase(Ease.InBack);
        }

        private void ShowElementRenderer(StoryElementRenderer elementRenderer)
        {
            elementRenderer.transform.DOScale(1, 0.4f).SetEase(Ease.OutBack);
        }

        private void OnGameWon()
        {
            // The next page opens 1.5 seconds after a win; a loss, below, runs the action set on
            // the page's game after the same delay.
            StartCoroutine(PerformStoryActionAfter(StoryAction.GoToNextPage, 1.5f));
        }

        private void OnGameLost()
        {
            IStoryGame storyGame = Page.Game;
            StartCoroutine(PerformStoryActionAfter(storyGame.OnGameLost, 1.5f));
        }

        /// <summary>
        /// Runs on this component, so destroying the page before the delay ends cancels the pending
        /// action.
        /// </summary>
        IEnumerator PerformStoryActionAfter(StoryAction action, float delay)
        {
            yield return new WaitForSeconds(delay);
            action.Perform();
        }

        private StoryElementRenderer RenderElement(StoryElement element, int index, bool startHidden = false)
        {
            // Each element gets its own child under the page; the delegate is told only after the
            // element has rendered and, if requested, been collapsed to zero scale.
            GameObject elementGameObject = RectTransform.AddChild("Element " + index);
            StoryElementRenderer renderer = elementGameObject.AddComponent<StoryElementRenderer>();
            renderer.RenderElement(element, Page);

            if (startHidden)
            {
                renderer.transform.localScale = Vector3.zero;
            }

            StoryPlayContext.Current.PageRendererDelegate.DidAddElementRendererToPage(renderer, Page);
            return renderer;
        }

        public void Hide()
        {
        }

        /// <summary>
        /// Yields lazily in the order close, next, previous; Next is left out on the last page and
        /// Previous on the first, either is left out when the shared set lacks it, and close
        /// depends only on the page flag.
        /// </summary>
        private IEnumerable<StoryElement> GetSharedElementsForPage(StoryPage page, StorySharedElements allSharedElements)
        {
            bool showNext = !IsLastPage(page) && page.ShowNextButton && allSharedElements.NextButtonElement != null;
            bool showPrevious = !IsFirstPage(page) && page.ShowPreviousButton && allSharedElements.PreviousButtonElement != null;
            bool showClose = page.ShowCloseButton;
            if (showClose)
            {
                yield return allSharedElements.CloseButtonElement;
            }
            if (showNext)
            {
                yield return allSharedElements.NextButtonElement;
            }
            if (showPrevious)
            {
                yield return allSharedElements.PreviousButtonElement;
            }
        }

        private bool IsFirstPage(StoryPage page)
        {
            return page.Index == 0;
        }

        private bool IsLastPage(StoryPage page)
        {
            // For a story of 5 pages, index 4 is the last page and 0 the first, so a one-page
            // story shows neither Next nor Previous.
            return page.Index == page.Story.Pages.Length - 1;
        }

    }

}
