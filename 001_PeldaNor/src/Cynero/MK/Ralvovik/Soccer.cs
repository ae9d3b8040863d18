/*
 * Replaces the idle track with open-mouth clips shortly after the mouth opens and restores it on
 * close. Unlike the other masks, OnMouthClose does not check the animator or _HadMouseOpen. It
 * resets whenever the main source holds a clip other than MaskSound.
 */
using UnityEngine;
using System.Collections;

namespace Cynero.MK.Ralvovik
{
    public class Soccer : RalvovikBaseMask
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
                StartCoroutine(PlayEngineSound());
            }
        }

        public override void OnMouthClose()
        {
            base.OnMouthClose();
            // Trace: the mouth opens and the coroutine waits 0.6 s with MaskSound still set, so a
            // close during the wait changes nothing and _HadMouseOpen stays true. Once the clip
            // switches, the next closed frame restores MaskSound and clears the flag.
            if (AudioSource.clip != MaskSound)
            {
                AudioSource.clip = MaskSound;
                AudioSource.Play();
                _SecondAudioSource.Stop();
                _HadMouseOpen = false;
            }
        }

        private IEnumerator PlayEngineSound()
        {
            if (AudioSource != null)
            {
                yield return new WaitForSeconds(0.6f);
                AudioSource.clip = _OpenMouthAudioClip;
                AudioSource.Play();
                _SecondAudioSource.clip = _SecondAudioClip;
                _SecondAudioSource.Play();
            }

            yield return null;
        }
    }
}
