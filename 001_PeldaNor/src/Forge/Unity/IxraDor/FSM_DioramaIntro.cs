using UnityEngine;


namespace Forge.Unity.IxraDor
{
    /// <summary>
    /// This state is used to play the first intro of the diorama.
    /// </summary>
    public class FSM_DioramaIntro : FSM_Base
    {
        #region Fields

        private Coroutine introCoroutine;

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

            // Start the dioramaManager coroutine
            if (AppController.IsAnyNewUnlockedEntry())
            {
                introCoroutine = DioramaManager.Instance.StartNewEntryUnlockCoroutine(OnNewEntryUnlockAnimationCompleted);
            }
            else
            {
                introCoroutine = DioramaManager.Instance.StartFirstIntroCoroutine(OnFirstIntroAnimationEnded);
            }
        }

        public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            // Stopping the coroutine on exit keeps a late callback from firing a trigger after the
            // state has changed.
            if (introCoroutine != null)
            {
                DioramaManager.Instance.StopCoroutine(introCoroutine);
                introCoroutine = null;
            }

            base.OnStateExit(animator, stateInfo, layerIndex);
        }
        
        #endregion

        #region Private methods

        /// <summary>
        /// Occurs when in the dioramaManager the state FirstIntro has ended.
        /// </summary>
        private void OnFirstIntroAnimationEnded()
        {
            // The first intro is seen
            AppController.SetFirstIntroSeen(true);
            AppController.Save();

            TriggerDefaultTransition();
        }

        /// <summary>
        /// Occurs when in the dioramaManager the state NewEntryUnlock has ended.
        /// </summary>
        private void OnNewEntryUnlockAnimationCompleted()
        {
            // The hero must be set before the transition so that the edu-content state knows which
            // fish should talk.
            DioramaManager.Instance.CurrentEduContentHero = AppController.GetFishesTable().GetLatestUnlockedType();
            
            TriggerEduContent();
        }

        /// <summary>
        /// Trigger the Edu Content state
        /// </summary>
        private void TriggerEduContent()
        {
            this.GetAnimator().SetTrigger(FSM_Constants.TRIGGER_EDU_CONTENT);
        }

        #endregion
    }
}
