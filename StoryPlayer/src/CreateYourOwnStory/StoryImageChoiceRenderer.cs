/*
 * Shows one image choice as a pager. Render resets to the first option, and the next and previous
 * methods move an index. After each step the image is redrawn and the arrow buttons are shown or
 * hidden. ChooseCurrentImage plays the story's click sound if one is set, dispatches the choice
 * with the selected index, then reloads the page. Unload clears the sprite and forgets the choice.
 */
using FluxUnity;
using UnityEngine;
using UnityEngine.UI;
using PeldaNor.StoryPlayer;

namespace StoryPlayer.CreateYourOwnStory
{
	public class StoryImageChoiceRenderer : MonoBehaviour
	{
		public Button NextImageButton;
		public Button PreviousImageButton;
		public Image CurrentImage;
		public Text Title;
		public Button SelectImageButton;

		public RectTransform Root;

		private int _currentChoiceImageIndex = 0;
		private StoryImageChoice CurrentChoice;

		private void Awake()
		{
		}

		/// <summary>
		/// Only choices[0] is displayed, so the array needs at least one element. A close button is
		/// also added under Root.
		/// </summary>
		public void Render(StoryImageChoice[] choices, StoryPage page, StorySharedElements storySharedElements)
		{
			Render(choices[0], storySharedElements);
			RenderCloseButton(Root, storySharedElements.CloseButtonElement, page);
		}

		private void RenderCloseButton(RectTransform root, StoryElement element, StoryPage page)
		{
			// A new child named "Close button" is created on every call.
			var childGameObject = root.AddChild("Close button");
			StoryElementRenderer storyElementRenderer = childGameObject.AddComponent<StoryElementRenderer>();
			storyElementRenderer.RenderElement(element, page);
		}

		public void Unload()
		{
			if (CurrentChoice == null)
				return;

			CurrentImage.sprite = null;
			CurrentChoice = null;
		}

		public void Render(StoryImageChoice choice, StorySharedElements storySharedElements)
		{
			// The index is reset before UpdateImage, so a new choice always opens on its first
			// option.
			_currentChoiceImageIndex = 0;

			CurrentChoice = choice;
			UpdateImage();
			UpdateNavigationButtonsState();
		}

		/// <summary>
		/// There is no bounds check here. The method depends on UpdateNavigationButtonsState hiding
		/// the Next button at the last option; GoToPreviousImage likewise depends on Previous being
		/// hidden at index 0.
		/// </summary>
		public void GoToNextImage()
		{
			_currentChoiceImageIndex++;
			UpdateImage();
			UpdateNavigationButtonsState();
		}

		public void GoToPreviousImage()
		{
			_currentChoiceImageIndex--;
			UpdateImage();
			UpdateNavigationButtonsState();
		}

		private void UpdateImage()
		{
			// Shows SelectionImage and falls back to FullImage when SelectionImage IsEmpty.
			StoryImageChoiceOption activeOption = CurrentChoice.ChoiceOptions[_currentChoiceImageIndex];
			var imageResource = activeOption.SelectionImage;

			if (imageResource.IsEmpty)
			{
				imageResource = activeOption.FullImage;
			}

			CurrentImage.sprite = imageResource.MainSprite;
		}

		private void UpdateNavigationButtonsState()
		{
			// With three options, index 0 shows only Next, index 1 shows both, and index 2 shows
			// only Previous. A single option hides both.
			PreviousImageButton.gameObject.SetActive(_currentChoiceImageIndex > 0);
			NextImageButton.gameObject.SetActive(_currentChoiceImageIndex < CurrentChoice.ChoiceOptions.Length - 1);
		}

		public void ChooseCurrentImage()
		{
			var currentStory = StoryNavigationStore.Instance.CurrentStory;

			if (!currentStory.ButtonClickSound.IsEmpty)
			{
				StoryPersistentAudioResourcePlayer.PlayOneshot(currentStory.ButtonClickSound);
			}

			// The result is dispatched before the page reload, so the choice is sent before the
			// page renders again.
			SPDispatcher.Instance.Dispatch(new STORYPLAYER_CYOS_CHOOSE_IMAGE
			{
				Image = new ChooseImagePayload(CurrentChoice,
					new StoryImageChoiceResult(CurrentChoice.UniqueIdentifier, _currentChoiceImageIndex))
			});

			StoryAction.ReloadPage.Perform(false);
		}
	}
}
