/*
 * Keeps one looping AudioSource, created in Awake and started in Start when a clip is set. Fades
 * move its volume between 0 and 0.5, one coroutine at a time. A fade out stops the source at the
 * end, and a fade in first starts it if it is not playing.
 */
using System.Collections;
using UnityEngine;

namespace EmojiMusic
{
    /// <summary>
    /// The menu's looping music, faded out while the player plays and back in on the menu.
    /// </summary>
    public class EmojiMusic_BackgroundMusic : TaltaZo.Singleton<EmojiMusic_BackgroundMusic>
    {
        const float MAX_VOLUME = 0.5f;

        public AudioClip clip;

        AudioSource audioSource;
        Coroutine fade_routine;

        public void FadeIn(float fadeTime = 1f, float delay = 0f)
        {
            Fade(true, fadeTime, delay);
        }

        public void FadeOut(float fadeTime = 1f, float delay = 0f)
        {
            Fade(false, fadeTime, delay);
        }

        void Fade(bool fadeIn, float fadeTime, float delay)
        {
            // A new fade cancels the running one and starts from whatever volume that one reached.
            if (fade_routine != null)
            {
                StopCoroutine(fade_routine);
            }
            fade_routine = StartCoroutine(Fade_routine(fadeIn, fadeTime, delay));
        }

        IEnumerator Fade_routine(bool fadeIn, float fadeTime, float delay)
        {
            if (delay > 0f)
            {
                yield return new WaitForSeconds(delay);
            }
            if (fadeIn && !audioSource.isPlaying)
            {
                audioSource.Play();
            }

            float start = audioSource.volume;
            float end = fadeIn ? MAX_VOLUME : 0f;
            // Progress grows by the frame's share of fadeTime. With fadeTime 1 at 60 frames a
            // second, the fade takes about 60 frames.
            for (float progress = 0f; progress < 1f; progress += Time.deltaTime / fadeTime)
            {
                audioSource.volume = Mathf.Lerp(start, end, progress);
                yield return null;
            }
            // The loop can end short of 1, so the final volume is set exactly here.
            audioSource.volume = end;

            if (!fadeIn)
            {
                audioSource.Stop();
            }
            fade_routine = null;
        }

        void Awake()
        {
            audioSource = gameObject.AddComponent<AudioSource>();
            audioSource.playOnAwake = false;
            audioSource.loop = true;
            audioSource.volume = MAX_VOLUME;
            audioSource.clip = clip;
        }

        void Start()
        {
            if (clip != null)
            {
                audioSource.Play();
            }
        }
    }
}
