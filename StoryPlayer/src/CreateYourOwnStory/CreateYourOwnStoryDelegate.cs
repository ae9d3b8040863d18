/*
 * Adapts the story player to create-your-own stories by answering its delegate callbacks from the
 * shared StoryCustomizationStore and StoryNavigationStore. It can hold back a page render, a page
 * change or a text animation while it shows one of its choice panels under
 * StoryCustomizationRootCanvas. Text choices are dispatched as actions, after which text and
 * images are rewritten from the stored answers. It counts char-by-char text animations as their
 * renderers are added and reveals navigation when the last one ends. It also redirects navigation
 * to a chosen branch or to the story's end, mostly depending on whether StoryPlayContext's
 * perspective is Creating or Playing.
 */
using PeldaNor.StoryPlayer;
namespace StoryPlayer.CreateYourOwnStory {

  using System;
  using System.Collections;
  using System.Collections.Generic;
  using System.Linq;
  using FluxUnity;
  using UnityEngine;
  using UnityEngine.Events;
  using UnityEngine.UI;

  /// <summary>
  /// Execution order -200 runs its Awake before scripts at the default order, so the choice panels
  /// are already hidden when those scripts start.
  /// </summary>
  [DefaultExecutionOrder(-200)]
  public class CreateYourOwnStoryDelegate : MonoBehaviour, IStoryPageRendererDelegate, IStoryImageResourceRendererDelegate, IStoryPlayerPageLoaderDelegate, IStoryPlayerPageUnloaderDelegate, IStoryTextRendererDelegate, IStoryNavigationDelegate, IStoryAnimationEffectRendererDelegate {

    /// <summary>
    /// Scene references set in the inspector; Awake and the render helpers use them without null
    /// checks, so each must be assigned.
    /// </summary>
    public StoryImageChoiceRenderer StoryImageChoiceRenderer;
    public StoryPathBranchChoiceRenderer StoryPathBranchChoiceRenderer;
    public StoryTextChoiceRenderer StoryTextChoiceRenderer;
    public StoryRenderer StoryRenderer;
    public Canvas StoryCustomizationRootCanvas;

    /// <summary>
    /// Optional exit handler; when it is set, WillPerformAction calls it and stops the ExitStory
    /// action instead of letting it run.
    /// </summary>
    public Action OnExitStoryClicked = null;

    private void Awake() {
      this.StoryImageChoiceRenderer.gameObject.SetActive(false);
      this.StoryCustomizationRootCanvas.gameObject.SetActive(false);
      this.StoryPathBranchChoiceRenderer.gameObject.SetActive(false);
      this.StoryTextChoiceRenderer.gameObject.SetActive(false);
    }

    /// <summary>
    /// Tries replacement sources in a fixed order and returns at the first hit: goal-dependent
    /// images, then the user's chosen image (only while creating or reading a created story), then
    /// the path-branch background for this page. A customizable image with no choice yet returns
    /// false at once, without trying the branch background.
    /// </summary>
    public bool ShouldRenderAlternativeImageResource(StoryPage page, StoryImageResource imageResource, out StoryImageResource alternativeImageResource) {
      StoryGoalImage goalWithThisImage;

      if (FluxBaseMonoBehaviourStore<StoryCustomizationStore>.Instance.IsImageDependentOnGoals(imageResource, out goalWithThisImage)) {
        alternativeImageResource = FluxBaseMonoBehaviourStore<StoryCustomizationStore>.Instance.GetImageToReplaceByBasedOnGoals(imageResource, goalWithThisImage);
        return true;
      }

      if (StoryPlayContext.Current.IsReadingCreatedStory() || StoryPlayContext.Current.IsCreatingStory()) {
        StoryCustomizationStore store = FluxBaseMonoBehaviourStore<StoryCustomizationStore>.Instance;

        if (store.IsImageCustomizable(imageResource)) {
          alternativeImageResource = store.GetImageChosenToReplace(imageResource);
          return alternativeImageResource != null;
        }
      }

      if (FluxBaseMonoBehaviourStore<StoryCustomizationStore>.Instance.IsPathBranchPageBackgroundImage(page.Index, imageResource, out alternativeImageResource)) {
        return true;
      }

      alternativeImageResource = null;
      return false;
    }

    /// <summary>
    /// Hides the choice panels first. While creating, if the page shows images that still have
    /// pending direct choices, it shows the image picker and returns false instead of true.
    /// </summary>
    public bool WillRenderPage(StoryPage page) {
      EnsureAllCustomizationStuffIsInactive();
      StoryImageChoice[] imageChoices;

      if (page.IsThereAnyCustomizableImageToBeChosenBeforeRenderingPage(out imageChoices)) {
        RenderImageCustomizationChoices(imageChoices, page);
        return false;
      }

      return true;
    }

    /// <summary>
    /// Buttons start hidden when a create-your-own page has non-empty text with a char-by-char
    /// animation. DidAddElementRendererToPage counts those same elements and shows navigation again
    /// when their last animation ends. Otherwise, while creating, buttons stay hidden as long as
    /// the page has an unanswered text choice.
    /// </summary>
    public bool ShouldPageNavigationButtonsStartHidden(StoryPage page) {

      if (page.Story.Type == StoryType.CreateYourOwn) {
        bool containsAnimatedElements = page.Elements.Any(element => !element.Text.IsEmpty && element.Animations.Any(elementAnimation => elementAnimation.Animation.Type == StoryAnimationEffectType.CharByChar));

        if (containsAnimatedElements) {
          return true;
        }
      }

      if (page.Story.Type == StoryType.CreateYourOwn && StoryPlayContext.Current.MyOwnStoryContext.CurrentPerspective == MyOwnStoryPerspective.Creating) {
        bool pageContainsCyoUnansweredTextChoice = FluxBaseMonoBehaviourStore<StoryCustomizationStore>.Instance.DoesPageContainAnyUnsansweredTextChoice(
          page);
        return pageContainsCyoUnansweredTextChoice;
      }

      return false;
    }

    /// <summary>
    /// Counts animated text elements still running on the current page, raised here and lowered in
    /// OnAnimatedTextRendererLastAnimationFinished. Example: two such elements give 2; the first
    /// finish leaves 1, and the second reaches 0 and shows navigation.
    /// </summary>
    private int numberOfTextRenderersWaitingToComplete = 0;
    /// <summary>
    /// Uses the same test as ShouldPageNavigationButtonsStartHidden, so a page that started with
    /// hidden buttons has a handler that will reveal them.
    /// </summary>
    public void DidAddElementRendererToPage(StoryElementRenderer elementRenderer, StoryPage page) {
      StoryElement element = elementRenderer.Element;
      if (!element.Text.IsEmpty && element.Animations.Any(elementAnimation => elementAnimation.Animation.Type == StoryAnimationEffectType.CharByChar)) {
        numberOfTextRenderersWaitingToComplete++;
        elementRenderer.OnLastAnimationFinished += OnAnimatedTextRendererLastAnimationFinished;
      }
    }

    private void OnAnimatedTextRendererLastAnimationFinished() {
      numberOfTextRenderersWaitingToComplete--;

      if (numberOfTextRenderersWaitingToComplete == 0) {
        StoryPageRenderer.CurrentPageRenderer.ShowAllNavigationElements();
      }
    }

    /// <summary>
    /// Turns on the shared root canvas and the image picker, then passes it the pending choices and
    /// the renderer's shared elements.
    /// </summary>
    private void RenderImageCustomizationChoices(StoryImageChoice[] imageChoices, StoryPage page) {
      this.StoryCustomizationRootCanvas.gameObject.SetActive(true);
      this.StoryImageChoiceRenderer.gameObject.SetActive(true);
      this.StoryImageChoiceRenderer.Render(imageChoices, page, this.StoryRenderer.SharedElements);
    }

    private void RenderPathBranchChoice(StoryPath path, StoryPage page) {
      this.StoryCustomizationRootCanvas.gameObject.SetActive(true);
      this.StoryPathBranchChoiceRenderer.gameObject.SetActive(true);
      this.StoryPathBranchChoiceRenderer.Render(path, this.StoryRenderer.SharedElements, page);
    }

    /// <summary>
    /// Leaves the text choice panel as it is; that panel hides itself in its own completion
    /// callback.
    /// </summary>
    private void EnsureAllCustomizationStuffIsInactive() {
      this.StoryCustomizationRootCanvas.gameObject.SetActive(false);
      this.StoryImageChoiceRenderer.gameObject.SetActive(false);
      this.StoryPathBranchChoiceRenderer.gameObject.SetActive(false);
    }

    /// <summary>
    /// Every create-your-own page gets a StoryCustomizablePageLoadOperation, whatever the
    /// perspective. The last flag is false here and true in the preload variant. Other story types
    /// return false with a null operation.
    /// </summary>
    public bool UseCustomPageLoadOperation(StoryPage page, StorySharedFontCache fontCache, out StoryPageLoadOperation customLoadOperation) {
      if (page.Story.Type == StoryType.CreateYourOwn) {

        if (StoryPlayContext.Current.IsCreatingStory()) {
          customLoadOperation = new StoryCustomizablePageLoadOperation(page, fontCache, false);
          return true;
        } else {
          customLoadOperation = new StoryCustomizablePageLoadOperation(page, fontCache, false);
          return true;
        }
      }

      customLoadOperation = null;
      return false;
    }

    public bool UseCustomPagePreloadOperation(StoryPage page, StorySharedFontCache fontCache, out StoryPageLoadOperation customLoadOperation) {
      if (page.Story.Type == StoryType.CreateYourOwn) {

        if (StoryPlayContext.Current.IsCreatingStory()) {
          customLoadOperation = new StoryCustomizablePageLoadOperation(page, fontCache, true);
          return true;
        } else {
          customLoadOperation = new StoryCustomizablePageLoadOperation(page, fontCache, true);
          return true;
        }
      }

      customLoadOperation = null;
      return false;
    }

    /// <summary>
    /// Outside the creating and playing perspectives, text is returned unchanged. Otherwise
    /// substitutions run in order: goal text, then the text choice placeholder, then avatar and
    /// surprise names, so a goal string may itself carry placeholders.
    /// </summary>
    public string WillRenderText(string originalText) {
      StoryPlayContext context = StoryPlayContext.Current;
      if (!context.IsReadingCreatedStory() && !context.IsCreatingStory()) {
        return originalText;
      }

      StoryGoalText goalText;
      if (FluxBaseMonoBehaviourStore<StoryCustomizationStore>.Instance.IsStringDependentOnGoals(originalText, out goalText)) {
        originalText = FluxBaseMonoBehaviourStore<StoryCustomizationStore>.Instance.GetStringBasedOnGoals(originalText, goalText);
      }

      StoryTextChoice textChoice;
      if (FluxBaseMonoBehaviourStore<StoryCustomizationStore>.Instance.DoesStringContainTextChoice(originalText, out textChoice)) {
        StoryTextChoiceResult result;
        if (FluxBaseMonoBehaviourStore<StoryCustomizationStore>.Instance.HasTextChoiceBeenMade(textChoice, FluxBaseMonoBehaviourStore<StoryNavigationStore>.Instance.CurrentPageIndex, out result)) {
          // A placeholder is the choice code in braces. Only the first text choice found is
          // considered, and only once it is answered for the current page. Example: code NAME with
          // result Fox turns "Hi {NAME}" into "Hi Fox".
          originalText = originalText.Replace("{" + textChoice.Code + "}", result.ChoiceResult);
        }
      }

      StoryCustomization customization = FluxBaseMonoBehaviourStore<StoryNavigationStore>.Instance.CurrentStory.Customization;

      // An empty code skips the replacement, and a null avatar leaves the placeholder in the text.
      if (!string.IsNullOrEmpty(customization.AvatarName.CodeToReplace)) {
        MyOwnStoryAvatar avatar = FluxBaseMonoBehaviourStore<StoryCustomizationStore>.Instance.CurrentAvatar;

        if (avatar != null) {
          originalText = originalText.Replace("{" + customization.AvatarName.CodeToReplace + "}", avatar.Name);
        }
      }

      if (!string.IsNullOrEmpty(customization.SurpriseName.CodeToReplace)) {
        MyOwnStorySurprise surprise = FluxBaseMonoBehaviourStore<StoryCustomizationStore>.Instance.CurrentSurprise;

        if (surprise != null) {
          originalText = originalText.Replace("{" + customization.SurpriseName.CodeToReplace + "}", surprise.Name);
        }
      }

      return originalText;
    }

    /// <summary>
    /// Adds the customization images to the page's own resources so choice thumbnails and
    /// alternatives are released along with the page.
    /// </summary>
    public IEnumerable<StoryResource> GetPageResourcesToUnload(StoryPage page) {
      return page.GetAllResources().Concat(page.GetImageCustomizationResourcesToLoad().Cast<StoryResource>());
    }

    /// <summary>
    /// List.Find returns the first goal whose ReachPage matches, or null when none does.
    /// </summary>
    private bool HasGoalBeenCompletedByReachingPage(int pageIndex, out StoryGoal goalReached) {
      goalReached = FluxBaseMonoBehaviourStore<StoryNavigationStore>.Instance.CurrentStory.Customization.StoryGoals.Find(goal => goal.ReachPage == pageIndex);
      return goalReached != null;
    }

    /// <summary>
    /// Decides whether navigation to pageIndex may go on; anything other than Proceed stops it.
    /// Only pages listed as branch exits are intercepted. When the branch is answered, a target
    /// other than the chosen page is replaced by a GoToPage to the choice. When it is unanswered
    /// and every page in CanGoToPages has been visited, the user is sent to EndStory; otherwise the
    /// branch picker is shown. Example: CanGoToPages {4, 7} both visited, EndStory 9, request 5:
    /// GoToPage(9) runs and this call returns Stop.
    /// </summary>
    public StoryNavigationDelegateResponse WillStartLoadingPage(int pageIndex) {
      StoryPage currentPage = FluxBaseMonoBehaviourStore<StoryNavigationStore>.Instance.CurrentPage;

      StoryNavigationDelegateResponse delegateResponse = StoryNavigationDelegateResponse.Stop;

      if (currentPage.ContainsPathBranchChoice()) {
        int choice;
        bool pathBranchHasBeenAnswered = FluxBaseMonoBehaviourStore<StoryCustomizationStore>.Instance.HasPathBranchChoiceBeenMade(currentPage.Index, out choice);
        if (pathBranchHasBeenAnswered) {
          if (choice == pageIndex) {
            delegateResponse = StoryNavigationDelegateResponse.Proceed;
          } else {
            StoryAction.GoToPage(choice).Perform(false);
          }
        } else {
          StoryPath path = FluxBaseMonoBehaviourStore<StoryNavigationStore>.Instance.CurrentStory.Customization.StoryPath;
          int[] remainingPaths = path.CanGoToPages.Where(pi => !FluxBaseMonoBehaviourStore<StoryNavigationStore>.Instance.WasPageVisited(pi)).ToArray();
          if (remainingPaths.Length == 0) {
            if (pageIndex != path.EndStory) {
              StoryAction.GoToPage(path.EndStory).Perform(false);
            } else {
              delegateResponse = StoryNavigationDelegateResponse.Proceed;
            }
          } else {
            RenderPathBranchChoice(FluxBaseMonoBehaviourStore<StoryNavigationStore>.Instance.CurrentStory.Customization.StoryPath, currentPage);
          }
        }
      } else {
        delegateResponse = StoryNavigationDelegateResponse.Proceed;
      }

      // Goals are dispatched only for navigation that proceeds, so a redirected request never
      // reports a goal for its original page.
      if (delegateResponse == StoryNavigationDelegateResponse.Proceed) {
        StoryGoal goalReached;
        if (this.HasGoalBeenCompletedByReachingPage(pageIndex, out goalReached)) {
          FluxDispatcher<SPDispatcher>.Instance.Dispatch(new STORYPLAYER_CYOS_REACHED_GOAL { Goal = goalReached });
        }
      }


      return delegateResponse;
    }


    /// <summary>
    /// ExitStory with no handler set proceeds normally.
    /// </summary>
    public StoryNavigationDelegateResponse WillPerformAction(StoryAction action) {
      if (action.Type == StoryActionType.ExitStory && this.OnExitStoryClicked != null) {
        this.OnExitStoryClicked();
        return StoryNavigationDelegateResponse.Stop;
      }
      return StoryNavigationDelegateResponse.Proceed;
    }

    /// <summary>
    /// While creating, holds back a char-by-char effect whose text contains an unanswered text
    /// choice: it shows the text picker and returns false. The picker's callback dispatches the
    /// result and refreshes the text so WillRenderText can substitute it. It then runs
    /// performCallback to start the held effect. Answered choices and every other case return true.
    /// </summary>
    public bool WillPerformAnimationEffect(StoryAnimationEffectRenderer animationEffectRenderer, StoryAnimationEffect effect, UnityAction performCallback) {

      if (StoryPlayContext.Current.IsCreatingStory()) {
        if (effect.Type == StoryAnimationEffectType.CharByChar) {
          StoryTextRenderer textRenderer = animationEffectRenderer.GetComponentInChildren<StoryTextRenderer>();
          if (textRenderer != null) {
            string elementText = textRenderer.Text;

            StoryTextChoice textChoice;
            if (FluxBaseMonoBehaviourStore<StoryCustomizationStore>.Instance.DoesStringContainTextChoice(elementText, out textChoice)) {
              StoryTextChoiceResult result;

              if (FluxBaseMonoBehaviourStore<StoryCustomizationStore>.Instance.HasTextChoiceBeenMade(textChoice, FluxBaseMonoBehaviourStore<StoryNavigationStore>.Instance.CurrentPageIndex, out result)) {
                return true;
              } else {
                this.StoryCustomizationRootCanvas.gameObject.SetActive(true);
                this.StoryTextChoiceRenderer.gameObject.SetActive(true);
                this.StoryTextChoiceRenderer.Render(textChoice, (StoryTextChoiceResult choiceResult) => {
                  FluxDispatcher<SPDispatcher>.Instance.Dispatch(new STORYPLAYER_CYOS_CHOOSE_TEXT { Result = choiceResult });
                  textRenderer.ForceTextContentRefresh();
                  performCallback();
                  this.StoryTextChoiceRenderer.gameObject.SetActive(false);
                });
                return false;
              }
            }
          }
        }
      }

      return true;
    }

  }

}
