/*
 * Extension helpers that tell whether a page is a branch exit, which images must be fetched before
 * or while a page is shown, and which perspective the player is in. The preload set is broad and
 * comes from the story's customization data alone. The load set depends on choices already made
 * and on the installed image delegate. IsCreatingStory and IsReadingCreatedStory gate most
 * create-your-own behaviour here and in CreateYourOwnStoryDelegate.
 */
using PeldaNor.StoryPlayer;
namespace StoryPlayer.CreateYourOwnStory {
  using System;
  using System.Collections.Generic;
  using System.Linq;
  using UnityEngine;
  using FluxUnity;

  public static class StoryCustomizationExtensions {

    /// <summary>
    /// Array.IndexOf gives -1 when the page index is not in ChooseBranchWhenLeavingPages, so this
    /// is a membership test.
    /// </summary>
    public static bool ContainsPathBranchChoice(this StoryPage page) {
      return System.Array.IndexOf(page.Story.Customization.StoryPath.ChooseBranchWhenLeavingPages, page.Index) >= 0;
    }

    /// <summary>
    /// Indexing throws when pageIndex is outside the story's pages.
    /// </summary>
    public static StoryImageResource GetPageBackgroundImage(this Story story, int pageIndex) {
      StoryPage page = story.Pages[pageIndex];
      return page.BackgroundImage;
    }

    /// <summary>
    /// Gathers every image a page could need, whatever the user picks: the page's own images, the
    /// full and selection image of each option of choices aimed at its images, all branch
    /// backgrounds on a branch page, the four fixed placeholders, and goal images whose target is
    /// on the page.
    /// </summary>
    public static IEnumerable<StoryImageResource> GetImageCustomizationResourcesToPreload(this StoryPage page) {
      IEnumerable<StoryImageResource> pageImageResources = page.GetImageResources();
      StoryCustomization currentStoryCustomization = page.Story.Customization;

      IEnumerable<StoryImageChoice> customizableImagesToReplaceOnThisPage = currentStoryCustomization.ImageChoices.Where(customizableImage => pageImageResources.Any(resource => resource.Equals(customizableImage.ImageToReplace)));

      IEnumerable<StoryImageResource> pageBranchOptionBackgroundImages = Enumerable.Empty<StoryImageResource>();

      if (page.ContainsPathBranchChoice()) {
        pageBranchOptionBackgroundImages = currentStoryCustomization.StoryPath.BranchPages.Select(option => option.BackgroundImage);
      }

      IEnumerable<StoryImageResource> customizableImageSelectionImages = customizableImagesToReplaceOnThisPage.SelectMany(customizableImage => customizableImage.ChoiceOptions).SelectMany(option => new StoryImageResource[] { option.FullImage, option.SelectionImage });

      IEnumerable<StoryImageResource> customizableGoalImages = currentStoryCustomization.GoalImages.Where(goalImage => pageImageResources.Any(resource => resource.Equals(goalImage.ImageToReplace))).SelectMany(goalImage => goalImage.GetAllImageResources());

      // Empty resources are dropped at the end; duplicates are kept.
      return pageImageResources.Concat(customizableImageSelectionImages).Concat(pageBranchOptionBackgroundImages).Concat(new StoryImageResource[] { currentStoryCustomization.UserAvatarImage.ImageToReplace, currentStoryCustomization.SurpriseImage.ImageToReplace, currentStoryCustomization.LastVisitedBranchBackgroundImagePlaceholder, currentStoryCustomization.UnvisitedBranchBackgroundImagePlaceholder }).Concat(customizableGoalImages).Where(imageResource => !imageResource.IsEmpty);
    }

    /// <summary>
    /// Lazy sequence limited to the current state: branch backgrounds from
    /// GetPathChoiceOptionsToRender, selection thumbnails only for pending direct image choices,
    /// then alternatives with a non-empty URL. The page's plain images are not yielded.
    /// </summary>
    public static IEnumerable<StoryImageResource> GetImageCustomizationResourcesToLoad(this StoryPage page) {
      IEnumerable<StoryImageResource> pageImageResources = page.GetImageResources();
      StoryCustomization currentStoryCustomization = page.Story.Customization;

      if (page.ContainsPathBranchChoice()) {
        IEnumerable<StoryImageResource> storyBranchesImageResources = FluxBaseMonoBehaviourStore<StoryCustomizationStore>.Instance.GetPathChoiceOptionsToRender(currentStoryCustomization.StoryPath).Select(option => option.BackgroundImage);
        foreach (var imageResource in storyBranchesImageResources) {
          yield return imageResource;
        }
      }

      StoryImageChoice[] imageChoices;
      if (page.IsThereAnyCustomizableImageToBeChosenBeforeRenderingPage(out imageChoices)) {
        foreach (var imageChoice in imageChoices) {
          StoryImageChoiceOption[] choiceThumbnails = imageChoice.ChoiceOptions;
          foreach (var thumbnail in choiceThumbnails) {
            yield return thumbnail.SelectionImage;
          }
        }
      }


      foreach (var imageResource in pageImageResources) {
        StoryImageResource alternativeImageResource;
        // Goes through whichever image delegate is installed, so with the default delegate nothing
        // is yielded here.
        if (StoryPlayContext.Current.ImageRendererDelegate.ShouldRenderAlternativeImageResource(page, imageResource, out alternativeImageResource)) {
          if (!string.IsNullOrEmpty(alternativeImageResource.URL)) {
            yield return alternativeImageResource;
          }
          continue;
        }
      }
    }

    /// <summary>
    /// Only StoryType.Normal skips customization resources; every other type adds them.
    /// </summary>
    public static IEnumerable<StoryResource> GetAllResourcesInlcudingCustomizable(this Story story) {
      IEnumerable<StoryResource> defaultResources = story.GetAllResources();
      if (story.Type == StoryType.Normal) {
        return defaultResources;
      } else {
        IEnumerable<StoryResource> customizationResources = story.Customization.GetAllCustomizationResources();
        return defaultResources.Concat(customizationResources);
      }
    }

    public static bool IsThereAnyCustomizableImageToBeChosenBeforeRenderingPage(this StoryPage page, out StoryImageChoice[] imageChoices) {
      StoryPlayContext currentContext = StoryPlayContext.Current;
      // Outside Creating, the out array is null rather than empty.
      if (!currentContext.IsCreatingStory()) {
        imageChoices = null;
        return false;
      }
      Story story = page.Story;
      StoryImageChoice[] allImageChoices = story.Customization.ImageChoices;

      // Choices are narrowed first to those whose target image is on this page, then to those not
      // yet made, then to those the user picks directly.
      var thisPageImageChoices = allImageChoices.Where(customizableImage => page.GetImageResources().Find(resource => resource.Equals(customizableImage.ImageToReplace)) != null);
      var nonSelectedImageChoices = thisPageImageChoices.Filter(customizableImage => !FluxBaseMonoBehaviourStore<StoryCustomizationStore>.Instance.HasImageChoiceBeenMade(customizableImage));

      imageChoices = nonSelectedImageChoices.Filter(choice => choice.DirectChoiceByUser).ToArray();
      return imageChoices.Length > 0;
    }

    /// <summary>
    /// Creating and Playing are checked separately, and None matches neither.
    /// </summary>
    public static bool IsCreatingStory(this StoryPlayContext context) {
      return context.MyOwnStoryContext.CurrentPerspective == MyOwnStoryPerspective.Creating;
    }

    public static bool IsReadingCreatedStory(this StoryPlayContext context) {
      return context.MyOwnStoryContext.CurrentPerspective == MyOwnStoryPerspective.Playing;
    }

  }

}
