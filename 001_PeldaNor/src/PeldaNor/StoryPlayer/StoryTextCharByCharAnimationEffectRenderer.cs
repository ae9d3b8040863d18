/*
 * Reveals the text of a child Text component one character at a time, fading each new character in
 * over 0.1 seconds. PrepareAnimation must run first to find the components and reset the count.
 * PerformAnimation then starts a chain in which each fade's completion shows the next letter.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using AdvancedInspector;

namespace PeldaNor.StoryPlayer
{
	public class StoryTextCharByCharAnimationEffectRenderer : MonoBehaviour 
	{
		public float DelayBetweenLetters = 0.1f;

		
		Text textRenderer;
		string desiredText;
		int numberOfLettersBeingShown;

		CharLimiter charLimiter;
		CharAlpha charAlpha;


		[Inspect]
		public void PrepareAnimation()
		{
			textRenderer = GetComponentInChildren<Text>();

			if (textRenderer == null)
			{
				Debug.LogError("Missing required text renderer in component or children");
				return;
			}

			//We need these to achieve our effect
			charLimiter = textRenderer.gameObject.EnsureComponent<CharLimiter>();
			charAlpha = textRenderer.gameObject.EnsureComponent<CharAlpha>();

			desiredText = textRenderer.text;
			numberOfLettersBeingShown = 0;
		}

		[Inspect]
		public void PerformAnimation()
		{
			ShowNextLetter();
		}

		void ShowNextLetter()
		{
			
			charLimiter.NumberOfLetters = numberOfLettersBeingShown;
			// The first step uses count 0 and index -1. For "Hi" the counts are 0, 1 and 2, and
			// the chain stops when the count equals the length.
			int letterIndex = numberOfLettersBeingShown - 1;

			charAlpha.SetCharAlpha(letterIndex, 0);
			DOTween.To(() => 0, (int x) => { charAlpha.SetCharAlpha(letterIndex, (byte)x); }, 0xFF, 0.1f)
				.SetEase(Ease.Linear)
				.OnComplete(() => 
				{
					if (!HasNextLetterToShow)
						return;
					numberOfLettersBeingShown++;
					ShowNextLetter();
				});
		}

		bool HasNextLetterToShow
		{
			get { return this.numberOfLettersBeingShown < desiredText.Length; }
		}
	}
}
