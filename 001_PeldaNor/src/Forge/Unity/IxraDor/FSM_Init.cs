using UnityEngine;


namespace Forge.Unity.IxraDor
{
    /// <summary>
    /// Start-up state that hands off to the next state through the default transition.
    /// </summary>
    public class FSM_Init : FSM_Base
    {
        protected override bool IsImplemented { get { return true; } }


        public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            base.OnStateEnter(animator, stateInfo, layerIndex);
        }

        /// <summary>
        /// Polls once per frame until the application controller exists, then leaves through the
        /// default transition.
        /// </summary>
        private System.Collections.IEnumerator WaitForApplicationController_Coroutine()
        {
            while (ApplicationController.GetInstance() == null)
            {
                yield return null;
            }

            TriggerDefaultTransition();
        }
    }
}
