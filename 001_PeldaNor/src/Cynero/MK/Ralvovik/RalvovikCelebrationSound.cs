/*
 * Plays three clips in sequence on one source each time the object is enabled. The first plays at
 * once, the second a fixed 2 s later, and the third once the second clip's length has passed.
 */
using System.Collections;
using UnityEngine;

namespace Cynero.MK.Ralvovik
{
    public class RalvovikCelebrationSound : MonoBehaviour
    {
        [SerializeField]
        private AudioSource _AudioSource;

        [SerializeField]
        private AudioClip _FirstSound;
        [SerializeField]
        private AudioClip _SecondSound;
        [SerializeField]
        private AudioClip _ThirdSound;

        private void OnEnable()
        {
            StartCoroutine(PlaySound());
        }

        IEnumerator PlaySound()
        {
            _AudioSource.clip = _FirstSound;
            _AudioSource.Play();
            // The 2 s wait is fixed, so a first clip longer than 2 s is cut off when the second
            // starts.
            yield return new WaitForSeconds(2);
            _AudioSource.clip = _SecondSound;
            _AudioSource.Play();
            yield return new WaitForSeconds(_AudioSource.clip.length);
            _AudioSource.clip = _ThirdSound;
            _AudioSource.Play();
        }
    }
}
