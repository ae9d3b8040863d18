/*
 * Plays the target fish's escape animation. When the view reports a reached state, it hides the
 * fish and picks the next trigger.
 */
using UnityEngine;

namespace Forge.Unity.IxraDor
{
    public class FSM_TargetEscape : FSM_FishBase
    {
        FishView view;

        public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            base.OnStateEnter(animator, stateInfo, layerIndex);

            view = GetModel().GetView();
            view.onStateReached += OnStateReached;
            view.Escape();
        }

        public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            // Unsubscribing on exit stops a later view event from hiding the fish or setting
            // triggers after this state has been left.
            view.onStateReached -= OnStateReached;

            base.OnStateExit(animator, stateInfo, layerIndex);
        }

        void OnStateReached(int state)
        {
            view.SetVisible(false);

            // If the model reports that it is running, or GameManager reports another target
            // engaged, Proceed is sent. Otherwise the Find trigger is sent instead.
            if (GetModel().IsRunning() || GameManager.GetInstance().IsOtherTargetEngaged(GetModel()))
            {
                TriggerDefaultTransition();
                return;
            }

            GetAnimator().SetTrigger(FSM_Constants.TRIGGER_START_FIND);
        }
    }
}
