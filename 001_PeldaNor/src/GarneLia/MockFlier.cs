/*
 * Character that plays a celebration animation and a victory sound on request. The sound is
 * skipped when its audio source is missing or already busy.
 */
using UnityEngine;
namespace GarneLia
{
	public class MockFlier : MonoBehaviour
    {
        public Animator ModelAnimator;
        public AudioClip VictorySound;

        private AudioSource _VoiceSource;
        /// <summary>
        /// The voice source is fetched here, so calling Celebrate before Start plays no sound.
        /// </summary>
        void Start()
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
            if (aClip == null)
            {
                return;
            }

            if (_VoiceSource == null)
            {
                return;
            }

            if (_VoiceSource.isPlaying)
            {
                return;
            }

            _VoiceSource.clip = aClip;
            _VoiceSource.Play();
        }
    }
}
