/*
 * Shows a text choice as up to three option renderers, cloning the template option as needed, and
 * slides the container in. Selecting an option stores its index and value, dims the other options
 * and enables the Done button. Pressing Done passes the choice code and the selected value to the
 * callback given to Render. Render resets the selected index and disables Done until an option is
 * chosen.
 */
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace StoryPlayer.CreateYourOwnStory
{
	public class StoryTextChoiceRenderer : MonoBehaviour
	{
		public StoryTextChoiceOptionRenderer BaseOptionRendererer;
		public Sprite[] OptionIconSprites;
		public string[] OptionIconTexts;
		public Button DoneButton;
		public RectTransform Container;

		public string[] ProfanityFilterStrings;

		/// <summary>
		/// -1 means no option is selected.
		/// </summary>
		int selectedOptionIndex = -1;

		List<StoryTextChoiceOptionRenderer> optionRenderers;

		System.Action<StoryTextChoiceResult> callback;
		StoryTextChoice currentChoice;
		string selectionOptionValue;

		void Awake ()
		{
			DoneButton.onClick.AddListener (OnDoneButtonClicked);
		}

		void OnDoneButtonClicked ()
		{
			callback (new StoryTextChoiceResult
			{
				ChoiceCode = currentChoice.Code,
				ChoiceResult = selectionOptionValue,
			});
		}

		void OnChoiceSelected (int optionIndex, string optionValue)
		{
			selectedOptionIndex = optionIndex;
			selectionOptionValue = optionValue;
			DimAllOptionsExcept(optionIndex);
			setDoneButtonEnabled(true);
		}

		void DimAllOptionsExcept (int optionIndex)
		{
			var index = 0;
			foreach (StoryTextChoiceOptionRenderer renderer in optionRenderers)
			{
				renderer.SetDimmed(index != optionIndex, true);
				index++;
			}
		}

		void setDoneButtonEnabled (bool doneButtonEnabled)
		{
			// When disabled, Done and its label fade to 0.2 alpha over 0.3 seconds, and the button
			// component is disabled so clicks are ignored.
			float alpha = doneButtonEnabled ? 1 : 0.2f;
			DoneButton.targetGraphic.DOFade(alpha, .3f);
			DoneButton.GetComponentInChildren<Text>().DOFade(alpha, .3f);
			DoneButton.enabled = doneButtonEnabled;
		}

		void UndimAllOptions (bool animated)
		{
			foreach (StoryTextChoiceOptionRenderer renderer in optionRenderers)
			{
				renderer.SetDimmed(false, animated);
			}
		}

		public void Render (StoryTextChoice choice, System.Action<StoryTextChoiceResult> onChoiceMadeCallback)
		{
			selectedOptionIndex = -1;
			currentChoice = choice;
			callback = onChoiceMadeCallback;

			setDoneButtonEnabled(false);

			Transform optionsParent = BaseOptionRendererer.transform.parent;
			optionRenderers = new List<StoryTextChoiceOptionRenderer>(optionsParent.GetComponentsInChildren<StoryTextChoiceOptionRenderer>());

			// Clones the template under the same parent until there are at least as many renderers
			// as options.
			while (optionRenderers.Count < choice.Options.Length)
			{
				StoryTextChoiceOptionRenderer newRenderer = Object
					.Instantiate(BaseOptionRendererer.gameObject, optionsParent, false)
					.GetComponent<StoryTextChoiceOptionRenderer>();
				optionRenderers.Add(newRenderer);
			}

			var i = 0;
			// Only the first three options are shown; five options show three and hide the rest.
			// The icon sprite and icon text arrays are indexed by position, so each needs at least
			// as many entries as the options shown.
			for (i = 0; i < Mathf.Min(3, choice.Options.Length); i++)
			{
				// Copied on each pass so each selection callback captures its own index rather
				// than the shared loop variable.
				var optionIndex = i;

				optionRenderers[i].gameObject.SetActive(true);
				optionRenderers[i].Render(choice.Options[i], selectedOption => { OnChoiceSelected(optionIndex, selectedOption); }, OptionIconSprites[i], OptionIconTexts[i], ProfanityFilterStrings);
			}

			// Hides every remaining renderer, both spare clones and those beyond the third option.
			for (; i < optionRenderers.Count; i++)
			{
				optionRenderers[i].gameObject.SetActive(false);
			}

			UndimAllOptions(false);
			ShowMoveInAnimation();
		}

		void ShowMoveInAnimation ()
		{
			// The pivot is put at the top and then tweened to the bottom over half a second, which
			// slides the container relative to its position.
			Container.pivot = new Vector2(.5f, 1);

			Container.DOPivotY(0, .5f).SetEase(Ease.OutQuad);
		}
	}
}
