/*
 * When a BaseFlier enters, it hides the first child and plays a sound; with Boost set, it also
 * clears the flier's vertical velocity and drags it upward.
 */
using UnityEngine;

namespace FlyAngry
{
    public class OnboardingWaypoint : MonoBehaviour
    {
        AudioSource _ASource;
        public bool Boost;
        // Use this for initialization
        void Start()
        {
            _ASource = GetComponent<AudioSource>();
        }

        void OnTriggerEnter(Collider other)
        {
            var f = other.gameObject.GetComponent<BaseFlier>();
            if (f != null)
            {
                // The waypoint needs a child object and an AudioSource.
                transform.GetChild(0).gameObject.SetActive(false);
                _ASource.Play();
                if (Boost)
                {
                    f.MovementHandler.ResetVelocity();
                    f.Drag(Vector3.up * 3000);
                }
            }
        }
    }
}
