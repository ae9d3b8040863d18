/*
 * Renders one text-choice option, either as a plain label or as an input field when its text
 * contains a custom-input code. Render runs the option text through the current text renderer
 * delegate and asks StoryCustomizationStore whether the result holds such a code. SelectOption
 * sends the raw option text to the callback for plain options. UserFinishedInputEdit checks the
 * typed word against the profanity list; if the word passes, it sends the text with the code
 * replaced by that word. A rejected word swaps the field for a notice for three seconds. SetDimmed
 * fades the option's graphics to half or full opacity.
 */
using System;
using System.Collections;
using DG.Tweening;
using StoryPlayer;
using StoryPlayer.CreateYourOwnStory;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using FluxUnity;

namespace StoryPlayer.CreateYourOwnStory
{
	public class StoryTextChoiceOptionRenderer : MonoBehaviour
	{
		public Text OptionDisplayTextRenderer;
		public InputField CustomTextInputField;
		public Image OptionIconImageRenderer;
		public Text OptionIconTextRenderer;
		public Text InputFieldLimitReminder;
		public string InputFieldLimitStringFormat;
		/// <summary>
		/// This is the notice that ShowProfanityInfo displays in place of the input field.
		/// </summary>
		public GameObject ProfanityFilterRemainder;

		private UnityAction<string> _onTextSelectedCallback;

		private StoryTextChoiceOption _currentOption;

		private bool shouldDisplayTextInputField;
		private string customInputStringCode;
		private string currentTextContent;
		private string[] ProfanityFilterStrings;

		public StoryTextChoiceOption Option { get { return _currentOption; } }

		private bool _isDimmed;

		/// <summary>
		/// Returns early when the state is unchanged, so repeated calls do not start new tweens.
		/// _isDimmed starts false, so an initial SetDimmed(false, ...) does nothing. The animated
		/// path uses 0.3-second DOTween fades; the other path sets the alpha at once.
		/// </summary>
		public void SetDimmed(bool isDimmed, bool animated)
		{
			if(_isDimmed == isDimmed)
				return;

			_isDimmed = isDimmed;

			var alpha = isDimmed ? 0.5f : 1f;

			if(animated)
			{
				OptionDisplayTextRenderer.DOFade(alpha, 0.3f);
				OptionIconImageRenderer.DOFade(alpha, 0.3f);
				OptionIconTextRenderer.DOFade(alpha, 0.3f);
				CustomTextInputField.placeholder.DOFade(alpha, 0.3f);
				CustomTextInputField.textComponent.DOFade(alpha, 0.3f);
			}
			else
			{
				setGraphicAlpha(OptionDisplayTextRenderer, alpha);
				setGraphicAlpha(OptionIconImageRenderer, alpha);
				setGraphicAlpha(OptionIconTextRenderer, alpha);
				setGraphicAlpha(CustomTextInputField.placeholder, alpha);
				setGraphicAlpha(CustomTextInputField.textComponent, alpha);
			}
		}

		/// <summary>
		/// Color is a struct, so it is copied, changed and assigned back. Assigning graphic.color.a
		/// directly would not compile.
		/// </summary>
		private void setGraphicAlpha(Graphic graphic, float alpha)
		{
			var newColor = graphic.color;
			newColor.a = alpha;
			graphic.color = newColor;
		}

		public void Render(
			StoryTextChoiceOption Option,
			UnityAction<string> onTextSelectedCallback,
			Sprite OptionIconSprite,
			string OptionIconText,
			String[] ProfanityFilterStrings)
		{
			// Clearing the field first keeps text from an earlier option from carrying over.
			CustomTextInputField.text = null;
			this.ProfanityFilterStrings = ProfanityFilterStrings;

			OptionIconImageRenderer.sprite = OptionIconSprite;
			OptionIconTextRenderer.text = OptionIconText;

			// The delegate's output, not the raw Option.Text, is what gets searched for the input
			// code and displayed.
			currentTextContent = StoryPlayContext.Current.TextRendererDelegate.WillRenderText((string) Option.Text);
			// The out value customInputStringCode is used again for the placeholder and in
			// UserFinishedInputEdit.
			shouldDisplayTextInputField =
				StoryCustomizationStore.Instance.DoesStringContainTextChoiceInput(
					currentTextContent, out customInputStringCode);

			OptionDisplayTextRenderer.gameObject.SetActive(!shouldDisplayTextInputField);
			CustomTextInputField.gameObject.SetActive(shouldDisplayTextInputField);
			ProfanityFilterRemainder.gameObject.SetActive(false);

			if (shouldDisplayTextInputField)
			{
				var placeholderText = ((Text) CustomTextInputField.placeholder);
				// Each occurrence of the code becomes seven spaces in the placeholder. With code
				// X, the text "My X" shows "My" followed by a gap.
				placeholderText.text = currentTextContent.Replace(customInputStringCode, "       ");
				this.InputFieldLimitReminder.gameObject.SetActive(true);
				UpdateInputFieldLimitReminder();
			}
			else
			{
				this.InputFieldLimitReminder.gameObject.SetActive(false);
				OptionDisplayTextRenderer.text = currentTextContent;
			}

			_currentOption = Option;
			_onTextSelectedCallback = onTextSelectedCallback;
		}

		public void SelectOption()
		{
			// The reminder is active only for input-field options, so a tap on one of them does
			// nothing here. Those options report through UserFinishedInputEdit instead.
			if (InputFieldLimitReminder.gameObject.activeSelf)
			{
				return;
			}

			// Sends the unrendered option text, not currentTextContent.
			_onTextSelectedCallback((string) _currentOption.Text);
		}

		private bool ValidateProfanityWords(string text)
		{
			if (HasProfanityWords(text))
			{
				StartCoroutine(ShowProfanityInfo());
				return false;
			}

			return true;
		}

		/// <summary>
		/// Runs as a coroutine on this component. It hides the input, shows the notice for three
		/// seconds, then swaps them back.
		/// </summary>
		private IEnumerator ShowProfanityInfo()
		{
			CustomTextInputField.gameObject.SetActive(false);
			ProfanityFilterRemainder.gameObject.SetActive(true);
			yield return new WaitForSeconds(3f);
			CustomTextInputField.gameObject.SetActive(true);
			ProfanityFilterRemainder.gameObject.SetActive(false);
		}

		/// <summary>
		/// Checks each space-separated word. A list entry starting with * matches anywhere in a
		/// word, one ending with * matches at the word's start, others must match the whole word;
		/// all ignore case. The * itself is not part of the search text.
		/// </summary>
		private bool HasProfanityWords(string text)
		{
			// Splits only on single spaces, so punctuation stays attached to words. "word," fails
			// a whole-word match against the entry "word" but matches the entry "*word".
			var splittedTexts = text.Split(' ');
			var profanityFilterStrings = ProfanityFilterStrings;

			var itLenght = profanityFilterStrings.Length;
			for (var it = 0; it < itLenght; it++)
			{
				for (var splittedIndex = 0; splittedIndex < splittedTexts.Length; splittedIndex++)
				{
					var splitted = splittedTexts[splittedIndex];
					var word = profanityFilterStrings[it];
					// The leading-star test runs first, so "*abc*" acts as a contains match; Trim
					// removes the stars at both ends. The entry "abc*" matches "ABCdef", because
					// the text is found at index 0, but not "xabc".
					if (word.StartsWith("*"))
					{
						if (splitted.IndexOf(word.Trim('*'), StringComparison.OrdinalIgnoreCase) >= 0)
						{
							return true;
						}
					}
					else if (word.EndsWith("*"))
					{
						if (splitted.IndexOf(word.TrimEnd('*'), StringComparison.OrdinalIgnoreCase) == 0)
						{
							return true;
						}
					}
					else
					{
						if (splitted.Equals(word, StringComparison.OrdinalIgnoreCase))
						{
							return true;
						}
					}
				}
			}

			return false;
		}

		public void UserFinishedInputEdit()
		{
			// The count is refreshed before validation, so it shows the final text even when the
			// word is rejected.
			UpdateInputFieldLimitReminder();

			var choiceWord = CustomTextInputField.text;

			if (ValidateProfanityWords(choiceWord))
			{
				// Replace swaps every occurrence of the code in the rendered text for the typed
				// word.
				var stringToReplace = currentTextContent.Replace(customInputStringCode, choiceWord);
				_onTextSelectedCallback(stringToReplace);
			}
		}

		void UpdateInputFieldLimitReminder()
		{
			// A null or empty field counts as 0. InputFieldLimitStringFormat receives the
			// character count as argument 0.
			var length = string.IsNullOrEmpty(CustomTextInputField.text) ? 0 : CustomTextInputField.text.Length;
			InputFieldLimitReminder.text = string.Format(InputFieldLimitStringFormat, length);
		}
	}
}
