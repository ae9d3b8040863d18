/*
 * Animator state that branches at once on the asset type. With AssetsBundle it sets the MKA video
 * trigger; otherwise it fires the default transition. The whole choice happens in OnStateEnter.
 */
using UnityEngine;


namespace Forge.Unity.IxraDor
{
    public class FSM_VideoSelector : FSM_Base
    {
        protected override bool IsImplemented { get { return true; } }

        public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            base.OnStateEnter(animator, stateInfo, layerIndex);

            var app = ApplicationController.GetInstance();
            if (app.GetAssetsType() == ApplicationController.AssetsType.AssetsBundle)
            {
                GetAnimator().SetTrigger(FSM_Constants.TRIGGER_MKA_VIDEO);
            }
            else
            {
                TriggerDefaultTransition();
            }
        }
    }
}
