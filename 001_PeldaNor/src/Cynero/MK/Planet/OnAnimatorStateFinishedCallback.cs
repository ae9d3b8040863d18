/*
 * Once per entry into an animator state, tells an AnimatorStateDispatcher on the animator's
 * GameObject when that state reaches 95% of its normalized time.
 */
using UnityEngine;

namespace Cynero.MK.Planet
{
    public class OnAnimatorStateFinishedCallback : StateMachineBehaviour
    {
        private bool _NotifiedReceivers;

        public override void OnStateEnter(Animator animator, AnimatorStateInfo animatorStateInfo, int layerIndex)
        {
            _NotifiedReceivers = false;
        }

        public override void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            if (_NotifiedReceivers || stateInfo.normalizedTime < 0.95f) return;
            AnimatorStateDispatcher dispatcher = animator.gameObject.GetComponent<AnimatorStateDispatcher>();
            if (dispatcher != null) {
                dispatcher.DispatchStateFinished(stateInfo);
            }
            // Set even when no dispatcher was found, so nothing is sent again until the state is
            // re-entered.
            _NotifiedReceivers = true;
        }
    }
}
