/*
 * A trigger zone that, when a BaseFlier enters, clears its vertical velocity and applies this
 * zone's gravity, height-stabilising, horizontal-limit and swipe settings. It can also dispatch an
 * onboarding activation.
 */
using UnityEngine;

namespace FlyAngry
{
    public class OnboardingTrigger : MonoBehaviour
    {
        public bool Gravity;
        public bool HorizontalMovementLimited;
        public bool SwipeDownDisabled;
        /// <summary>
        /// Copied to the bird's MovementHandler; 0 there turns height stabilising off.
        /// </summary>
        public float StableHeight = 200;
        public float StablezingSpeed = 100;
        public OnboardingType OType;
        public bool TriggerOnboarding;

        void OnTriggerEnter(Collider other)
        {
            BaseFlier bird = other.gameObject.GetComponent<BaseFlier>();
            if (bird != null)
            {
                bird.MovementHandler.ResetVelocity();
                bird.MovementHandler.UseGravity = Gravity;
                bird.MovementHandler.StableHeight = StableHeight;
                bird.MovementHandler.StablezingSpeed = StablezingSpeed;
                bird.MovementHandler.HorizonalMovementLimited = HorizontalMovementLimited;
                bird.SwipeDownDisabled = SwipeDownDisabled;
                if (TriggerOnboarding)
                    ABDispatcher.Instance.Dispatch(new ActivateGameOnboarding() { Type = OType });
            }
        }
    }
}
