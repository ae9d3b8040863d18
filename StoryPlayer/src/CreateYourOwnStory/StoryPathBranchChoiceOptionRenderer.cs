/*
 * Shows one branch option's background image and localized title, and passes taps on to the owning
 * StoryPathBranchChoiceRenderer. Render must run before SelectOption, because Render stores that
 * owner.
 */
using FluxUnity;
using UnityEngine;
using UnityEngine.UI;
using PeldaNor.StoryPlayer;

namespace StoryPlayer.CreateYourOwnStory
{
	public class StoryPathBranchChoiceOptionRenderer : MonoBehaviour
	{
		public Text TitleRenderer;
		public Image OptionImageRenderer;

		private StoryPathBranchChoiceOption _currentOption;
		private StoryImageResource _pageBackgroundImage;
		private StoryPathBranchChoiceRenderer _choiceRenderer;


		public void Render(StoryPathBranchChoiceOption Option, StoryPathBranchChoiceRenderer ChoiceRenderer)
		{
			_currentOption = Option;
			_pageBackgroundImage = Option.BackgroundImage;

			OptionImageRenderer.sprite = _pageBackgroundImage.MainSprite;
			TitleRenderer.text = Option.DisplayTitle.ValueForCurrentContext;
			_choiceRenderer = ChoiceRenderer;
		}

		public void Unload()
		{
			if (_currentOption == null)
				return;


			// Only the sprite is cleared. _currentOption and _choiceRenderer stay set, so
			// SelectOption still forwards the last option.
			OptionImageRenderer.sprite = null;
		}

		public void SelectOption()
		{
			_choiceRenderer.SelectOption(_currentOption);
		}
	}
}
