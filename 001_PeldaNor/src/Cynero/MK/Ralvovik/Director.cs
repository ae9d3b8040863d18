/*
 * Layers three audio sources into a looping idle scene and a short reaction to an open mouth.
 * Start launches PlayEngineSound: _SecondAudioClip, then _CameraClip, then surprise and laugh
 * alternating on _ThirdAudioSource while the mouth is not flagged open. Opening the mouth stops
 * that coroutine and starts PlayOpenSound (clap, then cheer 0.2 s later). Closing stops both
 * coroutines and starts the idle sequence again from its first clip. _PlaySound and
 * _OpenMouthSound hold the running coroutines so OnMouthClose can stop them.
 */
using UnityEngine;
using System.Collections;

namespace Cynero.MK.Ralvovik
{
    public class Director : RalvovikBaseMask
    {
        [Space]
        [SerializeField]
        private AudioClip _SecondAudioClip;
        [SerializeField]
        private AudioClip _CameraClip;

        [SerializeField]
        private AudioSource _SecondAudioSource;
        [SerializeField]
        private AudioClip _LaughClip;
        [SerializeField]
        private AudioClip _SurpriseClip;

        [Space]
        [SerializeField]
        private AudioSource _ThirdAudioSource;
        [SerializeField]
        private AudioClip _CheerClip;
        [SerializeField]
        private AudioClip _ClapClip;

        private bool _HadMouseOpen = false;

        private Coroutine _PlaySound;
        private Coroutine _OpenMouthSound;

        /// <summary>
        /// The idle sequence starts only here and not in OnEnable, so re-enabling the object does
        /// not restart it.
        /// </summary>
        public override void Start()
        {
            base.Start();
            _PlaySound = StartCoroutine(PlayEngineSound());
        }

        /// <summary>
        /// On the first enable UiGameObject is still null, because base Start creates it. Only
        /// later re-enables reach the UI activation.
        /// </summary>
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
                StopCoroutine(_PlaySound);
                _OpenMouthSound = StartCoroutine(PlayOpenSound());
            }
        }

        public override void OnMouthClose()
        {
            base.OnMouthClose();
            // Returns while layer 0 plays the mouth animation, or when no open was handled. Past
            // that check OnMouthOpen has run, so _OpenMouthSound holds a coroutine to stop.
            if (Animator.GetCurrentAnimatorStateInfo(0).IsName("Director_animation_mouth") || !_HadMouseOpen)
                return;
            StopCoroutine(_PlaySound);
            StopCoroutine(_OpenMouthSound);
            _PlaySound = StartCoroutine(PlayEngineSound());
            _HadMouseOpen = false;
        }

        /// <summary>
        /// Clap plays on _SecondAudioSource at once and cheer plays on _ThirdAudioSource 0.2 s
        /// later. Neither waits for a clip to end, so the coroutine finishes after 0.2 s.
        /// </summary>
        private IEnumerator PlayOpenSound()
        {
            _SecondAudioSource.clip = _ClapClip; 
            _SecondAudioSource.Play();
            yield return new WaitForSeconds(0.2f);
            _ThirdAudioSource.clip = _CheerClip;
            _ThirdAudioSource.Play();
        }

        private IEnumerator PlayEngineSound()
        {
            if (AudioSource != null)
            {
                AudioSource.clip = _SecondAudioClip;
                AudioSource.Play();
                yield return new WaitForSeconds(AudioSource.clip.length);
                AudioSource.clip = _CameraClip;
                AudioSource.Play();
                yield return new WaitForSeconds(0.5f);
                // The loop rereads _HadMouseOpen on each pass. Once the mouth opens, it exits
                // after the current surprise-and-laugh pair even if the coroutine is not stopped.
                while (!_HadMouseOpen)
                {
                    _ThirdAudioSource.clip = _SurpriseClip;
                    _ThirdAudioSource.Play();
                    yield return new WaitForSeconds(_ThirdAudioSource.clip.length);
                    _ThirdAudioSource.clip = _LaughClip;
                    _ThirdAudioSource.Play();
                    yield return new WaitForSeconds(_ThirdAudioSource.clip.length);
                }
            }

            yield return null;
        }
    }
}
