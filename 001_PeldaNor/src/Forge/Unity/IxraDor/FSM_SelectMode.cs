/*
 * Animator state that switches the menu root UI to its select-mode page and keeps it enabled while
 * the state is active, disabling it again on exit. It expects the root UI to be a MainMenuUI and
 * fires no transition itself.
 */
using UnityEngine;


namespace Forge.Unity.IxraDor
{
    public class FSM_SelectMode : FSM_Base
    {
        protected override bool IsImplemented { get { return true; } }

        private MainMenuUI ui;


        public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            base.OnStateEnter(animator, stateInfo, layerIndex);

            var applicationController = ApplicationController.GetInstance();

            ui = applicationController.GetRootUI() as MainMenuUI;

            ui.SetCurrentSection(MainMenuUI.SectionType.SelectMode_Page);
            ui.SetEnabled(true);
        }

        public override void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            base.OnStateUpdate(animator, stateInfo, layerIndex);
        }

        public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            ui.SetEnabled(false);

            base.OnStateExit(animator, stateInfo, layerIndex);
        }
    }
}
