/*
 * Plays a clip on pointer down or pointer up, chosen by trigger. It plays through the shared
 * AudioSource with PlayOneShot, so quick touches can overlap their sounds.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace PeldaNor
{
    [RequireComponent(typeof(AudioSource))]
    public class TouchSoundFeedback : MonoBehaviour, IPointerDownHandler, IPointerUpHandler
    {
        public AudioClip clip;

        public Trigger trigger;

        public enum Trigger
        {
            TouchDown,
            TouchUp
        }

        public void OnPointerDown(PointerEventData eventData)
        {
            if (this.trigger == Trigger.TouchDown)
            {
                // SharedAudioSource.Instance creates the shared object on first use if none
                // exists.
                SharedAudioSource.Instance.GetComponent<AudioSource>().PlayOneShot(this.clip);
            }
        }

        public void OnPointerUp(PointerEventData eventData)
        {
            if (trigger == Trigger.TouchUp)
            {
                SharedAudioSource.Instance.GetComponent<AudioSource>().PlayOneShot(this.clip);
            }
        }
    }
}
