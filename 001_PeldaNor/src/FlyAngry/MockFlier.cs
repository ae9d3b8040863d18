/*
 * Plays a celebration on a model with no flight logic. Celebrate fires the Idle and celebration
 * triggers and plays the victory clip on the AudioSource found in Start. The clip is skipped when
 * that source is already playing.
 */
using UnityEngine;

namespace FlyAngry
{
    public class MockFlier : MonoBehaviour
    {
        public Animator ModelAnimator;
        public AudioClip VictorySound;
        AudioSource _VoiceSource;

        private void Start()
        {
            _VoiceSource = GetComponent<AudioSource>();
        }

        public void Celebrate()
        {
            ModelAnimator.SetTrigger("Idle");
            ModelAnimator.SetTrigger("celebration");
            Play(VictorySound);
        }

        protected void Play(AudioClip aClip)
        {
            if (aClip == null) return;
            if (_VoiceSource == null) return;
            if (_VoiceSource.isPlaying) return;
            _VoiceSource.clip = aClip;
            _VoiceSource.Play();
        }
    }
}
