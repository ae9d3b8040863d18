/*
 * Supplies pass-through answers for every story player delegate interface. Pages render at once,
 * navigation and actions proceed, and animations run. No alternative images or custom load
 * operations are offered, and unloading covers only the page's own resources.
 */
using PeldaNor.StoryPlayer;
namespace StoryPlayer.CreateYourOwnStory {
  using System.Collections;
  using System.Collections.Generic;
  using FluxUnity;
  using UnityEngine;
  using UnityEngine.Events;
  using UnityEngine.UI;

  /// <summary>
  /// Execution order -201 places it one step before CreateYourOwnStoryDelegate at -200 in Unity's
  /// script ordering.
  /// </summary>
  [DefaultExecutionOrder(-201)]
  public class StoryPlayerDefaultDelegate : MonoBehaviour, IStoryPageRendererDelegate, IStoryImageResourceRendererDelegate, IStoryPlayerPageLoaderDelegate, IStoryPlayerPageUnloaderDelegate, IStoryTextRendererDelegate, IStoryNavigationDelegate, IStoryAnimationEffectRendererDelegate {

    public bool WillRenderPage(StoryPage page) {
      return true;
    }

    public bool ShouldPageNavigationButtonsStartHidden(StoryPage page) {
      return false;
    }

    /// <summary>
    /// Counts nothing, since navigation buttons never start hidden under this delegate.
    /// </summary>
    public void DidAddElementRendererToPage(StoryElementRenderer elementRenderer, StoryPage page) {

    }

    public bool ShouldRenderAlternativeImageResource(StoryPage page, StoryImageResource imageResource, out StoryImageResource alternativeImageResource) {
      alternativeImageResource = null;
      return false;
    }

    public bool UseCustomPageLoadOperation(StoryPage page, StorySharedFontCache fontCache, out StoryPageLoadOperation customLoadOperation) {
      customLoadOperation = null;
      return false;
    }

    public bool UseCustomPagePreloadOperation(StoryPage page, StorySharedFontCache fontCache, out StoryPageLoadOperation customLoadOperation) {
      customLoadOperation = null;
      return false;
    }

    public string WillRenderText(string originalText) {
      return null;
    }

    public IEnumerable<StoryResource> GetPageResourcesToUnload(StoryPage page) {
      return page.GetAllResources();
    }

    public StoryNavigationDelegateResponse WillStartLoadingPage(int pageIndex) {
      return StoryNavigationDelegateResponse.Proceed;
    }

    public StoryNavigationDelegateResponse WillPerformAction(StoryAction action) {
      return StoryNavigationDelegateResponse.Proceed;
    }

    public bool WillPerformAnimationEffect(StoryAnimationEffectRenderer animationEffectRenderer, StoryAnimationEffect effect, UnityAction performCallback) {
      return true;
    }

  }

}
