/*
 * Keeps two tracks playing together while the mouth is shut and swaps them for a single clip while
 * it is open. PlayEngineSound starts MaskSound on the main source and _SecondAudioClip on
 * _SecondAudioSource in the same frame, then ends after one yield. OnMouthOpen stops both and
 * plays _OpenMouthAudioClip on the main source. OnMouthClose restarts both tracks once the mouth
 * animation has left its state.
 */
using UnityEngine;
using System.Collections;

namespace Cynero.MK.Ralvovik
{
    public class Dj : RalvovikBaseMask
    {
        [Space]
        [SerializeField] private AudioSource _SecondAudioSource;
        [SerializeField] private AudioClip _SecondAudioClip;

        [SerializeField]
        private AudioClip _OpenMouthAudioClip;

        private bool _HadMouseOpen;

        public override void Start()
        {
            base.Start();
            StartCoroutine(PlayEngineSound());
        }

        public override void OnEnable()
        {
            gameObject.SetActive(true);
            if (UiGameObject != null)
            {
                UiGameObject.SetActive(true);
                // Start plays the tracks on the first enable. This call replays them on later
                // re-enables, when UiGameObject already exists.
                StartCoroutine(PlayEngineSound());
            }
        }

        public override void OnMouthOpen()
        {
            base.OnMouthOpen();
            if (AudioSource != null && _OpenMouthAudioClip != null && !_HadMouseOpen)
            {
                _HadMouseOpen = true;
                AudioSource.Stop();
                _SecondAudioSource.Stop();
                AudioSource.clip = _OpenMouthAudioClip;
                AudioSource.Play();
            }
        }

        public override void OnMouthClose()
        {
            base.OnMouthClose();
            if (Animator.GetCurrentAnimatorStateInfo(0).IsName("Music_animation_mouth") || !_HadMouseOpen)
                return;
            StartCoroutine(PlayEngineSound());
            _HadMouseOpen = false;
        }

        private IEnumerator PlayEngineSound()
        {
            // Both sources must be assigned. If either is missing, nothing plays and the coroutine
            // just yields once.
            if (AudioSource != null && _SecondAudioSource != null)
            {
                AudioSource.clip = MaskSound;
                AudioSource.Play();
                _SecondAudioSource.clip = _SecondAudioClip; 
                _SecondAudioSource.Play();
            }

            yield return null;
        }
    }
}
