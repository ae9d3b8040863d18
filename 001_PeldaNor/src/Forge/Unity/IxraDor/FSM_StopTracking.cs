/*
 * Passes straight through: on entry it only sets the game trigger on its animator, leaving the
 * move to whatever state that trigger leads to.
 */
using UnityEngine;

namespace Forge.Unity.IxraDor
{
    public class FSM_StopTracking : FSM_Base
    {
        #region Properties

        protected override bool IsImplemented
        {
            get { return true; }
        }

        #endregion

        #region FSM Methods
        public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            base.OnStateEnter(animator, stateInfo, layerIndex);

            GetAnimator().SetTrigger(FSM_Constants.TRIGGER_GAME);
        }
        #endregion
    }
}
