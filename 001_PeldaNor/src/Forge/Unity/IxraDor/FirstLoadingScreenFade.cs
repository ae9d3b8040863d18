/*
 * Fades a CanvasGroup's alpha linearly between 0 and 1 over a given time inside a coroutine, then
 * raises onPanelFaded. Starting a new fade stops the running one, and the stopped fade never
 * raises its event.
 */
using System;
using System.Collections;
using UnityEngine;

namespace Forge.Unity.IxraDor
{
    /// <summary>
    /// Full-screen panel of the first loading screen; fades its CanvasGroup and tells when done.
    /// Fade_Out covers the screen (alpha to 1), Fade_In uncovers it (alpha to 0).
    /// </summary>
    [RequireComponent(typeof(CanvasGroup))]
    public class FirstLoadingScreenFade : MonoBehaviour
    {
        public enum FadeType
        {
            Fade_In,
            Fade_Out
        }

        public event Action onPanelFaded;

        private Coroutine fadeCoroutine;

        public void StartFade(float fadeTime, FadeType fadeType)
        {
            if (fadeCoroutine != null)
            {
                StopCoroutine(fadeCoroutine);
            }

            fadeCoroutine = StartCoroutine(Fade_Coroutine(fadeTime, fadeType));
        }

        private IEnumerator Fade_Coroutine(float fadeTime, FadeType fadeType)
        {
            CanvasGroup canvasGroup = GetComponent<CanvasGroup>();
            if (canvasGroup == null)
            {
                canvasGroup = gameObject.AddComponent<CanvasGroup>();
            }

            // Only the start value depends on the type, and the end value is always its opposite.
            float startAlpha = fadeType == FadeType.Fade_Out ? 0f : 1f;
            float endAlpha = 1f - startAlpha;
            float time = 0f;

            // With a fadeTime of 0 or less, the loop is skipped and alpha jumps to the end value.
            // Otherwise, for example, a fade of 0.5 with 0.1 s frames sets 0, 0.2, 0.4, 0.6 and
            // 0.8, and 1 is set after the loop.
            while (time < fadeTime)
            {
                canvasGroup.alpha = Mathf.Lerp(startAlpha, endAlpha, time / fadeTime);
                time += Time.deltaTime;
                yield return null;
            }

            canvasGroup.alpha = endAlpha;
            fadeCoroutine = null;
            onPanelFaded?.Invoke();
        }
    }
}
