/*
 * Swaps the idle mask sound for a second clip shortly after the mouth opens. OnMouthOpen flags the
 * open once and starts PlayEngineSound, which after 1 s stops the main source and plays
 * _OpenMouthAudioClip on _SecondAudioSource. OnMouthClose resumes the main source once the mouth
 * animation has ended.
 */
using UnityEngine;
using System.Collections;

namespace Cynero.MK.Ralvovik
{
    public class Painter : RalvovikBaseMask
    {
        [Space]
        [SerializeField]
        private AudioSource _SecondAudioSource;

        [SerializeField]
        private AudioClip _OpenMouthAudioClip;

        private bool _HadMouseOpen = false;

        public override void Start()
        {
            base.Start();
        }

        public override void OnEnable()
        {
            gameObject.SetActive(true);
            if (UiGameObject != null)
            {
                UiGameObject.SetActive(true);
            }
        }

        public override void OnMouthOpen()
        {
            base.OnMouthOpen();
            if (AudioSource != null && !_HadMouseOpen)
            {
                _HadMouseOpen = true;
                // The coroutine handle is not kept, so a close inside the 1 s wait does not cancel
                // it. The main source restarts, then is stopped when the wait ends.
                StartCoroutine(PlayEngineSound());
            }
        }

        public override void OnMouthClose()
        {
            base.OnMouthClose();
            if (Animator.GetCurrentAnimatorStateInfo(0).IsName("Painter_animation_mouth") || !_HadMouseOpen)
                return;
            // Play restarts whatever clip the main source holds, which base Start set to
            // MaskSound. _SecondAudioSource is left playing.
            AudioSource.Play();
            _HadMouseOpen = false;
        }

        private IEnumerator PlayEngineSound()
        {
            if (AudioSource != null)
            {
                yield return new WaitForSeconds(1);
                AudioSource.Stop();
                _SecondAudioSource.clip = _OpenMouthAudioClip;
                _SecondAudioSource.Play();
            }

            yield return null;
        }
    }
}
