/*
 * Silences ambient music, then waits for the AR manager's tracking-ready event. The first time
 * through, it shows the tutorial popup and waits for its close button, which marks the tutorial
 * seen and saves; otherwise it takes the default transition at once. Exit removes both handlers
 * and then starts AR tracking, so tracking begins only as the state is left.
 */
using UnityEngine;

namespace Forge.Unity.IxraDor
{
    public class FSM_StartTracking : FSM_Base
    {
        #region Fields

        private ARUI arUI;

        #endregion

        #region Propeties

        protected override bool IsImplemented
        {
            get { return true; }
        }

        private ApplicationController AppController
        {
            get { return ApplicationController.GetInstance(); }
        }

        #endregion

        #region FSM Methods

        public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            base.OnStateEnter(animator, stateInfo, layerIndex);

            // The root UI must be an ARUI here, because both tutorial handlers use arUI.
            arUI = AppController.GetRootUI() as ARUI;

            AudioManager.Instance.SetMusicChannelVolume(AudioManager.MusicChannelTypeEnum.Ambient, 0);

            ARManager.Instance.RegisterToTrackinReadyEvent(OnTrackingReady);            
        }

        public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {            
            // Removing a handler that was never added leaves the event as it was, so this holds on
            // both paths.
            arUI.onTutorialCloseButtonClicked -= this.OnTutorialCloseButtonClicked;

            ARManager.Instance.UnregisterToTrackinReadyEvent(OnTrackingReady);
            ARManager.Instance.StartTracking();

            base.OnStateExit(animator, stateInfo, layerIndex);
        }

        #endregion

        #region Private methods

        private void OnTrackingReady()
        {
            if (!AppController.GetARTutorialSeen())
            {
                arUI.onTutorialCloseButtonClicked += this.OnTutorialCloseButtonClicked;
                arUI.tutorialPopup.Show();
                return;
            }

            TriggerDefaultTransition ();
        }

        private void OnTutorialCloseButtonClicked()
        {
            arUI.tutorialPopup.Hide();

            // Writes and saves only when the flag actually changes.
            if (!AppController.GetARTutorialSeen())
            {
                AppController.SetARTutorialSeen(true);
                AppController.Save();
            }

            TriggerDefaultTransition();
        }

        #endregion
    }
}
