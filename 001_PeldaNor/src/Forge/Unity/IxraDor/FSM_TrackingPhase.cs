/*
 * While active, listens for the AR manager's marker recognition and for the AR UI's help, exit and
 * tutorial-close buttons, and removes all four handlers on exit. A recognized marker switches
 * rendering to AR, hides the UI and takes the default transition. Help turns recognition off and
 * shows the tutorial popup, and closing it turns recognition back on. Exit turns recognition off
 * and sets the main menu trigger.
 */
using UnityEngine;

namespace Forge.Unity.IxraDor
{
    public class FSM_TrackingPhase : FSM_Base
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

            // Each += here has a matching -= in OnStateExit; adding one without the other leaves a
            // handler on the singleton across re-entries.
            ARManager.Instance.onKMPackageMarkerRecognized += OnKMPackagingMarkerRecognized;

            ARManager.Instance.uiManager.onHelpButtonClicked += OnHelpButtonClicked;
            ARManager.Instance.uiManager.onExitButtonClicked += OnExitButtonClicked;
            ARManager.Instance.uiManager.onTutorialCloseButtonClicked += OnTutorialCloseButtonClicked;
        }



        public override void OnStateExit(Animator animator, AnimatorStateInfo animatorStateInfo, int layerIndex)
        {
            ARManager.Instance.onKMPackageMarkerRecognized -= OnKMPackagingMarkerRecognized;
            ARManager.Instance.uiManager.onHelpButtonClicked -= OnHelpButtonClicked;
            ARManager.Instance.uiManager.onExitButtonClicked -= OnExitButtonClicked;
            ARManager.Instance.uiManager.onTutorialCloseButtonClicked -= OnTutorialCloseButtonClicked;        }
        #endregion

        #region Callbacks

        private void OnKMPackagingMarkerRecognized()
        {
            ApplicationController.GetInstance().SetGameRenderingMode(GameManager.GameRenderingMode.AR);

            ARManager.Instance.uiManager.Hide();
            TriggerDefaultTransition();
        }

        private void OnHelpButtonClicked()
        {
            // Stays off until OnTutorialCloseButtonClicked sets it back.
            ARManager.Instance.CanRecognize = false;
            ARManager.Instance.uiManager.tutorialPopup.Show();
        }

        private void OnTutorialCloseButtonClicked()
        {
            ARManager.Instance.uiManager.tutorialPopup.Hide();
            ARManager.Instance.CanRecognize = true;
        }

        private void OnExitButtonClicked()
        {
            // Left off, since the state is being left for the main menu.
            ARManager.Instance.CanRecognize = false;

            GetAnimator().SetTrigger(FSM_Constants.TRIGGER_MAIN_MENU);
        }
        #endregion
    }
}
