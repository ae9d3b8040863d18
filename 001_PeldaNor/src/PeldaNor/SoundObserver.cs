/*
 * Plays looping background music from Start and, when the game ends, fades it out and plays an
 * end-game sound after a one-second delay. Volume fades change by 0.05 every 0.1 seconds in
 * coroutines.
 */
using DG.Tweening;
using FluxUnity;
using System.Collections;
using UnityEngine;

namespace PeldaNor
{
    public class SoundObserver : FluxBaseRenderer
    {
        public AudioSource BackgroundMusicSource;
        public AudioSource SecondarySource;

        /// <summary>
        /// Each setting supplies the clip, volume and pitch applied to its source.
        /// </summary>
        public AudioClipSetting BackMusic;
        public AudioClipSetting EndGameSound;

        private BubblezorStore m_Store;
        private bool m_Uregistered;

        private void Start()
        {
            m_Store = FluxBaseMonoBehaviourStore<BubblezorStore>.Instance;
            m_Store.RegisterObserver(this);

            BackgroundMusicSource.volume = 0;

            BackgroundMusicSource.clip = BackMusic.Clip;
            BackgroundMusicSource.pitch = BackMusic.Pitch;
            BackgroundMusicSource.volume = BackMusic.Volume;
            BackgroundMusicSource.loop = true;
            BackgroundMusicSource.Play();

            StartCoroutine(IncreaseSound(BackgroundMusicSource, BackMusic.Volume));
        }

        /// <summary>
        /// As renderer, this function is called whenever something needs to be refreshed.
        /// </summary>
        /// <param name="refreshEvent">If NULL, it's a request to refresh all; otherwise it's a specific event sent by the associated store.</param>
        public override void Refresh(IFluxEvent refreshEvent)
        {
            if (refreshEvent is BubbleGameEndEvent)
            {
                // The fade and the delayed end sound run together, so the end sound starts while
                // the music is still fading.
                StartCoroutine(DecreaseSound(BackgroundMusicSource));

                SecondarySource.clip = EndGameSound.Clip;
                SecondarySource.volume = EndGameSound.Volume;
                SecondarySource.pitch = EndGameSound.Pitch;

                StartCoroutine(DelayedPlay(1.0f));
            }
        }

        /// <summary>
        /// A source with no clip is left alone; otherwise at least one step runs, and from 0.5 it
        /// takes 10 steps, about 1 second, to reach 0.
        /// </summary>
        private IEnumerator DecreaseSound(AudioSource source)
        {
            if (source.clip == null)
                yield break;

            do
            {
                source.volume -= 0.05f;
                yield return new WaitForSeconds(0.1f);
            } while (source.volume > 0);
        }

        /// <summary>
        /// Raises volume in the same steps until it reaches max; a missing clip stops it before any
        /// change.
        /// </summary>
        private IEnumerator IncreaseSound(AudioSource source, float max)
        {
            if (source.clip == null)
                yield break;

            do
            {
                source.volume += 0.05f;
                yield return new WaitForSeconds(0.1f);
            } while (source.volume < max);
        }

        /// <summary>
        /// The end-game clip is set on SecondarySource before this starts, so only playback is
        /// delayed.
        /// </summary>
        private IEnumerator DelayedPlay(float time)
        {
            yield return new WaitForSeconds(time);

            SecondarySource.Play();
        }

        /// <summary>
        /// Called by Unity when the game object is destroyed.
        /// </summary>
        private void OnDestroy()
        {
            // The flag makes unregistering happen at most once.
            if (!m_Uregistered)
            {
                m_Uregistered = true;
                if (m_Store != null)
                {
                    m_Store.UnregisterObserver(this);
                }
            }
        }
    }
}
