/*
 * Runs an idle sequence on the main source and plays one open-mouth clip on its own source.
 * PlayEngineSound plays the current clip (MaskSound from base Start), waits its length, then loops
 * _DogBackClip on the main source and plays _DogBarkSource. OnMouthOpen plays _OpenMouthAudioClip
 * once per open. OnMouthClose stops the sequence, resets the main clip to MaskSound without
 * looping and starts the sequence again.
 */
using UnityEngine;
using System.Collections;

namespace Cynero.MK.Ralvovik
{
    public class Veterinary : RalvovikBaseMask
    {
        [Space]
        [SerializeField] private AudioSource _DogBarkSource;
        [SerializeField] private AudioClip _DogBackClip;
        [Space]
        [SerializeField] private AudioSource _CatSource;
        [SerializeField] private AudioClip _CatClip;
        [SerializeField] private AudioSource _OpenMouthSource;
        [SerializeField] private AudioClip _OpenMouthAudioClip;

        private bool _HadMouseOpen;

        private Coroutine _PlaySound;

        public override void Start()
        {
            base.Start();
            _PlaySound = StartCoroutine(PlayEngineSound());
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
                _OpenMouthSource.clip = _OpenMouthAudioClip;
                _OpenMouthSource.Play();
            }
        }

        public override void OnMouthClose()
        {
            base.OnMouthClose();
            // Returns while layer 0 is in the state named "Soccer_animation_mouth", or when no
            // open has been handled.
            if (Animator.GetCurrentAnimatorStateInfo(0).IsName("Soccer_animation_mouth") || !_HadMouseOpen)
                return;
            AudioSource.Stop();
            StopCoroutine(_PlaySound);
            AudioSource.clip = MaskSound;
            AudioSource.loop = false;
            StopCoroutine(_PlaySound);
            _PlaySound = StartCoroutine(PlayEngineSound());
            _HadMouseOpen = false;
        }

        private IEnumerator PlayEngineSound()
        {
            if (AudioSource != null)
            {
                AudioSource.Play();
                yield return new WaitForSeconds(AudioSource.clip.length);
                AudioSource.clip = _DogBackClip;
                AudioSource.loop = true;
                AudioSource.Play();
                _CatSource.clip = _CatClip;
                // _CatSource only receives its clip; _DogBarkSource plays whatever clip it already
                // holds.
                _DogBarkSource.Play();
            }

            yield return null;
        }
    }
}
