/*
 * Reveals a UI Text one character at a time by tweening a float from 0 to the text length. The
 * float sets how many characters are visible and the alpha of the character being faded in.
 * PrepareAnimation must run first: it finds the Text, adds the CharLimiter and CharAlpha helpers
 * and starts with zero characters shown.
 */
using UnityEngine;
using UnityEngine.UI;
namespace StoryPlayer
{
   public class StoryTextCharByCharAnimationEffectRenderer : MonoBehaviour
   {
      public float DelayBetweenLetters = 0.1f;
      private Text textRenderer;

      private string desiredText;
      private int numberOfLettersBeingShown;

      CharLimiter charLimiter;

      CharAlpha charAlpha;

      private float lastInterpolateFactor = 0;

      [DummyAdvancedInspectorAttributes.Inspect]
      public void PrepareAnimation()
      {
         textRenderer = GetComponentInChildren<Text>();
         if(textRenderer == null)
         {
            Debug.LogError("Missing required text renderer in component or children");
            return;
         }
         charLimiter = textRenderer.gameObject.EnsureComponent<CharLimiter>();
         charAlpha = textRenderer.gameObject.EnsureComponent<CharAlpha>();
         
         charLimiter.NumberOfLetters = numberOfLettersBeingShown = 0;
      }

      [DummyAdvancedInspectorAttributes.Inspect]
      public DG.Tweening.Tween PerformAnimationWithSpeed(float letterPerSecond)
      {
         desiredText = textRenderer.text;
         //how many letters
         int totalLetters = desiredText.Length;
         // For example, 20 letters at 10 letters per second gives a 2 second tween.
         float timeToShowAll = totalLetters / letterPerSecond;
         return PerformAnimationWithDuration(timeToShowAll);
      }

      [DummyAdvancedInspectorAttributes.Inspect]
      public DG.Tweening.Tween PerformAnimationWithDuration(float totalDuration)
      {
         desiredText = textRenderer.text;
         int numberOfLetters = desiredText.Length;
         return StartAnimation(numberOfLetters, totalDuration);
      }

      private DG.Tweening.Tween StartAnimation(int totalNumberOfLetters, float totalDuration)
      {
         // Reset so the first update of a new run does not compare against the end of a previous
         // run.
         lastInterpolateFactor = 0;
         return DG.Tweening.DOVirtual.Float(0, 
            totalNumberOfLetters, 
            totalDuration,
            SetInterpolateFactor);
      }

      private void SetInterpolateFactor(float t)
      {
         // With t = 3.4, letters 0 to 2 are complete, the limiter allows 4 characters and
         // character 3 gets alpha (byte)(0.4 * 255) = 102; if the previous update was 2.9,
         // character 2 is then forced to 255 because the whole part moved from 2 to 3.
         int totalLetters = Mathf.FloorToInt(t);
         float charAlphaFactor = t - totalLetters;

         int charToShow = totalLetters;
         
         charLimiter.NumberOfLetters = charToShow + 1;

         int charIndexToAffect = totalLetters;
         byte alpha = (byte) (charAlphaFactor * byte.MaxValue);
         charAlpha.SetCharAlpha(charIndexToAffect, alpha);
         
         //make sure the previous char is fully visible
         int lastCharIndexToAffect = Mathf.FloorToInt(lastInterpolateFactor);
         bool incremented = totalLetters > lastCharIndexToAffect;
         if(incremented)
         {
            charAlpha.SetCharAlpha(lastCharIndexToAffect, 255);
         }

         lastInterpolateFactor = t;
      }

      private bool HasNextLetterToShow
      {
         get
         {
            return (numberOfLettersBeingShown < desiredText.Length);
         }
      }


   }
}
