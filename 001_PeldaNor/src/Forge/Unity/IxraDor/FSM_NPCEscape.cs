/*
 * Plays a fish's escape on its view and, when the view reports a reached state, hides the fish and
 * takes the default transition; exit stops path animation and detaches the handler.
 */
using UnityEngine;

namespace Forge.Unity.IxraDor
{
    public class FSM_NPCEscape : FSM_FishBase
    {
        private FishView view;
        private MegaPathFollow splineFollower;

        public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            base.OnStateEnter(animator, stateInfo, layerIndex);
            splineFollower = GetModel().GetComponent<MegaPathFollow>();
            view = GetModel().GetView();
            // Subscribed before Escape so a callback raised during that call is still handled.
            view.onStateReached += OnStateReached;
            view.Escape();
        }

        public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            splineFollower.animate = false;
            view.onStateReached -= OnStateReached;

            base.OnStateExit(animator, stateInfo, layerIndex);
        }
        
        #region Private methods

        /// <summary>
        /// The state value is ignored; any report ends the escape.
        /// </summary>
        private void OnStateReached(int state)
        {
            view.SetVisible(false);
            TriggerDefaultTransition();
        }

        #endregion
    }
}
