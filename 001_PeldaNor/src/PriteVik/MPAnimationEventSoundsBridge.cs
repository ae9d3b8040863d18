/*
 * Animator state behaviour that starts the run sound when its state is entered and stops the run
 * loop on exit, using an MPAnimationEventSounds found on the animator or a parent.
 */
using UnityEngine;

namespace PriteVik
{
    public class MPAnimationEventSoundsBridge : StateMachineBehaviour
    {
        private MPAnimationEventSounds _AnimalSounds;

        public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            // The lookup runs only on the first entry and the result is reused afterwards.
            if (_AnimalSounds == null)
            {
                _AnimalSounds = animator.GetComponentInParent<MPAnimationEventSounds>();
            }
            _AnimalSounds.PlayRun();
        }

        public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            _AnimalSounds.StopRunLoop();
        }
    }
}
