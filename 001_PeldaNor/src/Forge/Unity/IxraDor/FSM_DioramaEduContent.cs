/*
 * Plays the current hero's talk through the diorama manager and, when it ends, records the unlock
 * as seen, saves, and picks the next state. The root UI is captured on enter only when it is a
 * MainMenuUI, and on completion it is used to show the main popup. Coming from a game result, the
 * animator goes to the video trigger when the final video is unseen and every creature is
 * unlocked, and to the game trigger otherwise. In all other cases the default transition is taken.
 */
using UnityEngine;


namespace Forge.Unity.IxraDor
{
    /// <summary>
    /// This state is used to play the dialogues of the unlocked fish of the dioram.
    /// </summary>
    public class FSM_DioramaEduContent : FSM_Base
    {
        #region Fields

        private MainMenuUI mainMenuUI;

        #endregion

        #region Properties
        private ApplicationController AppController
        {
            get { return ApplicationController.GetInstance(); }
        }

        protected override bool IsImplemented
        {
            get { return true; }
        }

        #endregion

        #region Events handling

        public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            base.OnStateEnter(animator, stateInfo, layerIndex);


            // The as cast yields null when the root UI is another type, and OnContentEnded then
            // skips the popup.
            this.mainMenuUI = AppController.GetRootUI() as MainMenuUI;

            // Start the dioramaManager coroutine
            DioramaManager.Instance.StartCurrentHeroTalk(OnContentEnded);
        }

        public override void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            base.OnStateUpdate(animator, stateInfo, layerIndex);
        }

        public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            if (this.mainMenuUI != null)
            {
                this.mainMenuUI = null;
            }

            base.OnStateExit(animator, stateInfo, layerIndex);
        }
        
        #endregion

        #region Private methods

        /// <summary>
        /// Occurs when in the dioramaManager the state EduContent has ended.
        /// </summary>
        private void OnContentEnded()
        {
            // Set unicity exist
            AppController.SetUnlockAlreadySeen(true);
            // The flag is set before Save so the written data already holds it.
            AppController.Save();

            // Start to play the video if needed
            if (AppController.IsComingFromGameResult)
            {
                // Both conditions must hold; for example, an unseen final video with one creature
                // still locked goes to the game trigger.
                if (!AppController.GetFinalVideoSeen() && AppController.AreAllCreaturesUnlocked())
                {

                    GetAnimator().SetTrigger(FSM_Constants.TRIGGER_VIDEO);
                }
                else
                {
                    GetAnimator().SetTrigger(FSM_Constants.TRIGGER_GAME);
                }
            }
            else
            {
                if (this.mainMenuUI != null)
                {
                    this.mainMenuUI.ShowMainPopup();
                }

                TriggerDefaultTransition();
            }            
        }

        #endregion
    }
}
