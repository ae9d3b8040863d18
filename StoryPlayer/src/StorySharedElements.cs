/*
 * Builds the next, previous and close button elements for a story from the story's button images.
 * The constructor runs the three generators once and stores each result in a public field. A
 * generator returns null when its image is empty, so the matching field is null for a story
 * without that button. Each button gets the story's click sound on its touch-down default
 * animation plus the plain touch-up default, and a corner transform offset by a 20-unit margin
 * plus half the image width.
 */
using UnityEngine;
using System.Linq;
using PeldaNor.StoryPlayer;

namespace StoryPlayer
{
  /// <summary>
  /// Creates a Story Shared Elements instance that takes a story.
  /// </summary>
  public class StorySharedElements
  {
    /// <summary>
    /// Null when the story's next button image is empty; the two fields below follow the same rule
    /// for their own images.
    /// </summary>
    public StoryElement NextButtonElement;
    public StoryElement PreviousButtonElement;
    public StoryElement CloseButtonElement;

    /// <summary>
    /// Initializes a new instance of the <see cref="StorySharedElements"/> class.
    /// </summary>
    /// <param name="story">Story.</param>
    public StorySharedElements (Story story)
    {
      // Each generator reads only the story passed in, so the three calls can run in any order.
      NextButtonElement = GenerateNextButtonElement (story);
      PreviousButtonElement = GeneratePreviousButtonElement (story);
      CloseButtonElement = GenerateCloseButtonElement (story);
    }
    
    /// <summary>
    /// Generates the next button element from story.
    /// </summary>
    /// <returns>The next button element.</returns>
    /// <param name="story">Story.</param>
    private StoryElement GenerateNextButtonElement (Story story)
    {
      
      if (!story.NextButton.IsEmpty) {
        
        // Starts from the empty element and then sets the image, the corner transform, the tap
        // action and the two animations.
        StoryElement nextButtonElement = StoryElement.Empty;
        nextButtonElement.BackgroundImage = story.NextButton;
        // The corner offset is a 20-unit margin plus half the image width, e.g. a 100-wide image
        // gives 20 + 50 = 70.
        nextButtonElement.Transform = StoryElementTransform.BottomRight (20 + StorySizeUtils.GetSize (story.NextButton).Width / 2);
        nextButtonElement.OnTapAction = StoryAction.GoToNextPage;
        
        // Only the touch-down animation carries the story's click sound; the touch-up default is
        // added unchanged.
        StoryAnimationEffect nextButtonAction = StoryAnimationEffect.OnTouchDownDefaultAnimation;
        nextButtonAction.Sound = story.ButtonClickSound;
        
        nextButtonElement.AddAnimationToList (nextButtonAction, StoryTriggerType.OnTouchDown);
        nextButtonElement.AddAnimationToList (StoryAnimationEffect.OnTouchUpDefaultAnimation, StoryTriggerType.OnTouchUp);
        return nextButtonElement;
      } else {
        // Callers and the NextButtonElement field get null when the story has no next button
        // image.
        return null;
      }
    }
    
    /// <summary>
    /// Generates the previous button element from story.
    /// </summary>
    /// <returns>The previous button element.</returns>
    /// <param name="story">Story.</param>
    private StoryElement GeneratePreviousButtonElement (Story story)
    {
      
      if (!story.PreviousButton.IsEmpty) {
      

        StoryElement previousButtonElement = StoryElement.Empty;
        previousButtonElement.BackgroundImage = story.PreviousButton;
        // Same layout rule as the next button, but anchored bottom-left and moving to the previous
        // page on tap.
        previousButtonElement.Transform = StoryElementTransform.BottomLeft (20 + StorySizeUtils.GetSize (story.PreviousButton).Width / 2);
        previousButtonElement.OnTapAction = StoryAction.GoToPreviousPage;
        
        StoryAnimationEffect previousButtonAction = StoryAnimationEffect.OnTouchDownDefaultAnimation;
        previousButtonAction.Sound = story.ButtonClickSound;
        
        previousButtonElement.AddAnimationToList (previousButtonAction, StoryTriggerType.OnTouchDown);
        previousButtonElement.AddAnimationToList (StoryAnimationEffect.OnTouchUpDefaultAnimation, StoryTriggerType.OnTouchUp);
        
        return previousButtonElement;
      } else {
        return null;
      }
    }

    /// <summary>
    /// Generates the close button element from story.
    /// </summary>
    /// <returns>The close button element.</returns>
    /// <param name="story">Story.</param>
    private StoryElement GenerateCloseButtonElement (Story story)
    {
      
      if (!story.CloseButton.IsEmpty) {
      

        StoryElement closeButtonElement = StoryElement.Empty;
        closeButtonElement.BackgroundImage = story.CloseButton;
        // Top-right corner with the same margin rule; tapping leaves the story.
        closeButtonElement.Transform = StoryElementTransform.TopRight (20 + StorySizeUtils.GetSize (story.CloseButton).Width / 2);
        closeButtonElement.OnTapAction = StoryAction.ExitStory;
        
        StoryAnimationEffect closeButtonAction = StoryAnimationEffect.OnTouchDownDefaultAnimation;
        closeButtonAction.Sound = story.ButtonClickSound;
        
        closeButtonElement.AddAnimationToList (closeButtonAction, StoryTriggerType.OnTouchDown);
        closeButtonElement.AddAnimationToList (StoryAnimationEffect.OnTouchUpDefaultAnimation, StoryTriggerType.OnTouchUp);
        return closeButtonElement;
      } else {
        return null;
      }
    }
  }
}
