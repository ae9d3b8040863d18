/*
 * Plays an idle pair of tracks and layers open-mouth clips over them. Start plays the main
 * source's MaskSound and _SecondAudioClip on _SecondAudioSource. Opening the mouth runs
 * PlayEngineSound, which puts open-mouth clips on the second and third sources. Closing, after the
 * mouth animation ends, returns the second source to _SecondAudioClip and stops the third. The
 * main source keeps playing throughout.
 */
using UnityEngine;
using System.Collections;

namespace Cynero.MK.Ralvovik
{
    public class Scientist : RalvovikBaseMask
    {
        [Space]
        [SerializeField] private AudioSource _SecondAudioSource;
        [Space]
        [SerializeField] private AudioSource _ThirdAudioSource;

        [SerializeField] private AudioClip _SecondAudioClip;
        [SerializeField] private AudioClip _OpenMouthAudioClip;
        [SerializeField] private AudioClip _SecondOpenMouthAudioClip;

        private bool _HadMouseOpen = false;

        public override void Start()
        {
            base.Start();
            AudioSource.Play();
            _SecondAudioSource.clip = _SecondAudioClip;
            _SecondAudioSource.Play();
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
                // The coroutine is not stored, so a close inside the 1.2 s wait does not cancel it
                // and its second step still runs.
                StartCoroutine(PlayEngineSound());
            }
        }

        public override void OnMouthClose()
        {
            base.OnMouthClose();
            if (Animator.GetCurrentAnimatorStateInfo(0).IsName("Scientist_animation_mouth") || !_HadMouseOpen)
                return;
            _SecondAudioSource.Stop();
            _SecondAudioSource.clip = _SecondAudioClip;
            _SecondAudioSource.Play();
            _ThirdAudioSource.Stop();
            _HadMouseOpen = false;
        }

        /// <summary>
        /// Timeline: _OpenMouthAudioClip plays once on the third source and
        /// _SecondOpenMouthAudioClip plays on the second, both at once. 1.2 s later the third
        /// source also plays _SecondOpenMouthAudioClip and the second source is set to loop.
        /// </summary>
        private IEnumerator PlayEngineSound()
        {
            if (AudioSource != null)
            {
                _ThirdAudioSource.clip = _OpenMouthAudioClip;
                _ThirdAudioSource.Play();
                _ThirdAudioSource.loop = false;
                _SecondAudioSource.clip = _SecondOpenMouthAudioClip;
                _SecondAudioSource.Play();
                yield return new WaitForSeconds(1.2f);
                _ThirdAudioSource.clip = _SecondOpenMouthAudioClip;
                _ThirdAudioSource.Play();
                // OnMouthClose does not reset this flag, so _SecondAudioSource keeps looping
                // _SecondAudioClip after the mouth closes.
                _SecondAudioSource.loop = true;
            }

            yield return null;
        }
    }
}
