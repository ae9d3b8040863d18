/*
 * Passes the end of the find phase to GameManager.EndFindPhase and sends Proceed when its callback
 * runs. On leaving the state, it sets the target fish's view back to idle.
 */
using UnityEngine;

namespace Forge.Unity.IxraDor
{
    public class FSM_EndFindPhase : FSM_Base
    {
        GameManager gameManager;

        protected override bool IsImplemented
        {
            get
            {
                return true;
            }
        }

        public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            base.OnStateEnter(animator, stateInfo, layerIndex);

            gameManager = GameManager.GetInstance();
            // Proceed is held back until this callback runs, so the state lasts as long as
            // GameManager takes to finish the phase.
            gameManager.EndFindPhase(OnFindEnded);
        }

        void OnFindEnded()
        {
            TriggerDefaultTransition();
        }

        public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            // This uses the gameManager cached on entry and expects the target fish transform to
            // carry a Fish component.
            gameManager.GetTargetFishTransform().GetComponent<Fish>().GetView().ToIdle();

            base.OnStateExit(animator, stateInfo, layerIndex);
        }
    }
}
