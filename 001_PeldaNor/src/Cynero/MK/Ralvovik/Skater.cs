/*
 * Swaps the main track and chains two clips on a second source while the mouth is open. Start
 * plays MaskSound on the main source. OnMouthOpen runs PlayEngineSound and keeps its handle in
 * _PlaySound. OnMouthClose, after the mouth animation ends, stops that coroutine and restores
 * MaskSound on the main source.
 */
using UnityEngine;
using System.Collections;

namespace Cynero.MK.Ralvovik
{
    public class Skater : RalvovikBaseMask
    {
        [Space]
        [SerializeField]
        private AudioClip _SecondAudioClip;
        [Space]
        [SerializeField]
        private AudioClip _ThirdAudioClip;

        [SerializeField]
        private AudioSource _OpenMouthAudioSource;
        [SerializeField]
        private AudioClip _OpenMouthAudioClip;
        [SerializeField]
        private AudioClip _SecondOpenMouthAudioClip;

        private Coroutine _PlaySound;
        private bool _HadMouseOpen;

        public override void Start()
        {
            base.Start();
            AudioSource.Play();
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
                _PlaySound = StartCoroutine(PlayEngineSound());
            }
        }

        public override void OnMouthClose()
        {
            base.OnMouthClose();
            if (Animator.GetCurrentAnimatorStateInfo(0).IsName("Skater_animation_mouth") || !_HadMouseOpen)
                return;
            // Past the _HadMouseOpen check, OnMouthOpen has stored _PlaySound. Only the main
            // source is reset; whatever _OpenMouthAudioSource is playing runs on.
            StopCoroutine(_PlaySound);
            AudioSource.Stop();
            AudioSource.clip = MaskSound;
            AudioSource.Play();
            _HadMouseOpen = false;
        }

        /// <summary>
        /// The main source switches to _SecondAudioClip while _OpenMouthAudioSource plays
        /// _OpenMouthAudioClip. When that clip's length has passed, _ThirdAudioClip follows on the
        /// same source.
        /// </summary>
        private IEnumerator PlayEngineSound()
        {
            if (AudioSource != null)
            {
                AudioSource.clip = _SecondAudioClip;
                AudioSource.Play();
                _OpenMouthAudioSource.clip = _OpenMouthAudioClip;
                _OpenMouthAudioSource.Play();
                yield return new WaitForSeconds(_OpenMouthAudioSource.clip.length);
                _OpenMouthAudioSource.clip = _ThirdAudioClip;
                _OpenMouthAudioSource.Play();
            }

            yield return null;
        }
    }
}
