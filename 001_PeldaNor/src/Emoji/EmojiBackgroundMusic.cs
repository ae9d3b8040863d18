/*
 * Observes the EmojiStore singleton and plays the main clip at start. It switches to the
 * celebration clip on UnlockSuccessEvent and back to the main clip on NavigateToEmoji; other
 * events leave the music as it is.
 */
using FluxUnity;
using UnityEngine;

namespace Emoji {
    public class EmojiBackgroundMusic : FluxBaseRenderer {
        public AudioSource BackgroundSource;
        public AudioClip MainClip;
        public AudioClip CelebrationClip;
        private EmojiStore _Store;
        /// <summary>
        /// Guards OnDestroy so the observer is removed at most once.
        /// </summary>
        private bool _Unregistered;
        private void Start() {
            _Store = FluxBaseMonoBehaviourStore<EmojiStore>.Instance;
            _Store.RegisterObserver(this);

            PlayClip(MainClip);
        }
        private void OnDestroy() {
            if (!_Unregistered) {
                _Unregistered = true;

                if (_Store != null) {
                    _Store.UnregisterObserver(this);
                }
            }
        }
        public override void Refresh(IFluxEvent refreshEvent) {
            if (refreshEvent is UnlockSuccessEvent) {
                PlayClip(CelebrationClip);
            } else if (refreshEvent is NavigateToEmoji) {
                PlayClip(MainClip);
            }
        }

        private void PlayClip(AudioClip clip) {
            // Skip when the same clip is already playing, so repeated events don't restart it from
            // the beginning.
            if (BackgroundSource.isPlaying && BackgroundSource.clip == clip) {
                return;
            }
            BackgroundSource.clip = clip;
            BackgroundSource.Play();
        }
    }
}
