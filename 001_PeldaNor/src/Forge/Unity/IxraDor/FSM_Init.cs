/*
 * Animator state that waits until ApplicationController.GetInstance() returns an object and then
 * fires the default transition. The wait is an iterator stepped by hand: OnStateEnter creates it
 * and each OnStateUpdate advances it one step, so no MonoBehaviour is needed to run it.
 */
using UnityEngine;


namespace Forge.Unity.IxraDor
{
    public class FSM_Init : FSM_Base
    {
        protected override bool IsImplemented { get { return true; } }

        private System.Collections.IEnumerator m_waitCoroutine;


        public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            base.OnStateEnter(animator, stateInfo, layerIndex);
            m_waitCoroutine = WaitForApplicationController_Coroutine();
        }

        public override void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            base.OnStateUpdate(animator, stateInfo, layerIndex);
            // MoveNext returns false once the transition has fired; the field is then nulled so
            // later updates do nothing.
            if (m_waitCoroutine != null && !m_waitCoroutine.MoveNext())
            {
                m_waitCoroutine = null;
            }
        }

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
