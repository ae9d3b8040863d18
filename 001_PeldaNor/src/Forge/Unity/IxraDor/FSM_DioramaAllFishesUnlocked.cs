/*
 * Runs a diorama manager coroutine while this Animator state is active and takes the default
 * transition when that coroutine calls back. On enter, the coroutine is started through
 * DioramaManager and its handle is stored. On exit, that handle stops the coroutine, so leaving
 * the state early keeps a late callback from firing a transition after the state is gone.
 */
using UnityEngine;


namespace Forge.Unity.IxraDor
{
    /// <summary>
    /// This state is used to runa all fishes unlocked coroutine
    /// </summary>
    public class FSM_DioramaAllFishesUnlocked : FSM_Base
    {
        #region Fields

        /// <summary>
        /// Handle returned by the diorama manager, kept so OnStateExit can stop the same coroutine;
        /// reset to null once stopped.
        /// </summary>
        private Coroutine allFishesUnlockedCoroutine;
        private DioramaManager dioramaManager;

        #endregion

        private ApplicationController AppController
        {
            get { return ApplicationController.GetInstance(); }
        }

        protected override bool IsImplemented
        {
            get { return true; }
        }

        #region Events handling

        public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            base.OnStateEnter(animator, stateInfo, layerIndex);

            this.dioramaManager = DioramaManager.Instance;
            // The coroutine decides when OnAllFishesUnlocked runs; this state only reacts to it.
            allFishesUnlockedCoroutine = dioramaManager.StartAllFishesUnlockedCoroutine(OnAllFishesUnlocked);
        }        

        public override void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
           
        }

        public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            if (allFishesUnlockedCoroutine != null)
            {
                DioramaManager.Instance.StopCoroutine(allFishesUnlockedCoroutine);
                allFishesUnlockedCoroutine = null;
            }

            base.OnStateExit(animator, stateInfo, layerIndex);
        }

        #endregion

        #region Private methods

        private void OnAllFishesUnlocked()
        {
            TriggerDefaultTransition();
        }

        #endregion
    }
}
