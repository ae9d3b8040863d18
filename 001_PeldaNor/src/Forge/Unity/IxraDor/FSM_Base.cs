using UnityEngine;

namespace Forge.Unity.IxraDor
{
    /// <summary>
    /// Base for FSM states. States that do not override IsImplemented to return true skip straight
    /// through on Proceed.
    /// </summary>
    public class FSM_Base : StateMachineBehaviour
    {
        Animator animator;

        protected virtual bool IsImplemented
        {
            get
            {
                return false;
            }
        }

        public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            this.animator = animator;
            if (IsImplemented == false)
            {
                TriggerDefaultTransition();
            }
        }

        protected void TriggerDefaultTransition()
        {
            // The animator is captured in OnStateEnter; calling this before entry fails.
            animator.SetTrigger(FSM_Constants.TRIGGER_PROCEED);
        }

        protected Animator GetAnimator()
        {
            return animator;
        }

        /// <summary>
        /// It is used in case we freeze an object that is using fsm. 
        /// So each time we call Time.deltaTime for some reason we need to implement And overwrite this
        /// </summary>
        protected virtual float GetFSMDeltaTime()
        {
            // A disabled animator freezes every timed loop built on this value.
            if (animator.enabled == false)
            {
                return 0f;
            }

            return Time.deltaTime;
        }
    }
}
