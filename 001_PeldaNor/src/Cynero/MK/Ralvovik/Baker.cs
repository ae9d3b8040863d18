/*
 * Drives one mask's sounds from the mouth state reported by the base class. The main source plays
 * MaskSound. Opening the mouth starts a coroutine that silences it, then plays a one-shot powder
 * clip alongside two clips chained on OpenMouthAudioSource. Closing the mouth stops that coroutine
 * and the second source and puts MaskSound back on a loop. _HadMouseOpen keeps the open sequence
 * from restarting on the repeated per-frame calls until a close has been handled.
 */
using UnityEngine;
using System.Collections;

namespace Cynero.MK.Ralvovik
{
    public class Baker : RalvovikBaseMask
    {
        [Space]
        public AudioSource OpenMouthAudioSource;
        public AudioClip OpenMouthAudioClip;
        public AudioClip AfterMouthOpenClip;

        [SerializeField]
        private AudioClip _PowderClip;

        private bool _HadMouseOpen = false;

        private Coroutine _PlaySound;

        /// <summary>
        /// Unity calls OnEnable before Start, so on the first enable UiGameObject is still null and
        /// nothing plays. MaskSound is only replayed here on later re-enables.
        /// </summary>
        public override void OnEnable()
        {
            gameObject.SetActive(true);
            if (UiGameObject != null)
            {
                UiGameObject.SetActive(true);

                AudioSource.clip = MaskSound;
                AudioSource.Play();
                print("playing sound");
            }
        }

        public override void OnMouthOpen()
        {
            base.OnMouthOpen();
            // Also skips while OpenMouthAudioSource is still playing, so a sequence still sounding
            // from an earlier open blocks a new one.
            if (OpenMouthAudioSource != null && !OpenMouthAudioSource.isPlaying && OpenMouthAudioClip != null && !_HadMouseOpen)
            {
                _HadMouseOpen = true;
                _PlaySound = StartCoroutine(PlayEngineSound());
            }
        }

        public override void OnMouthClose()
        {
            base.OnMouthClose();
            // Called on every tracked frame with the mouth shut. It returns while layer 0 is still
            // in the mouth animation state, so the reset waits for that animation to end.
            if (Animator.GetCurrentAnimatorStateInfo(0).IsName("Baker_animation_mouth") || !_HadMouseOpen)
                return;
            print("hi");
            StopCoroutine(_PlaySound);
            OpenMouthAudioSource.Stop();
            OpenMouthAudioSource.clip = null;
            AudioSource.clip = MaskSound;
            AudioSource.loop = true;
            AudioSource.Play();
            _HadMouseOpen = false;
        }

        /// <summary>
        /// Timeline: stop the main source and wait 0.2 s. Then the powder clip plays once on the
        /// main source while OpenMouthAudioClip plays on the second. When that clip's length has
        /// passed, AfterMouthOpenClip follows on the second source.
        /// </summary>
        private IEnumerator PlayEngineSound()
        {
            AudioSource.Stop();
            yield return new WaitForSeconds(0.2f);
            AudioSource.clip = _PowderClip;
            AudioSource.loop = false;
            AudioSource.Play();
            OpenMouthAudioSource.clip = OpenMouthAudioClip;
            OpenMouthAudioSource.Play();
            yield return new WaitForSeconds(OpenMouthAudioSource.clip.length);
            OpenMouthAudioSource.clip = AfterMouthOpenClip;
            OpenMouthAudioSource.Play();
            yield return new WaitForSeconds(OpenMouthAudioSource.clip.length);
            OpenMouthAudioSource.clip = null;
        }
    }
}
