/*
 * Asks GameManager to end the game. Once the callback runs, it resets the game and picks the Win
 * or Lose trigger from the game status. IsImplemented returns true, so nothing moves the state
 * machine on until that callback runs.
 */
using UnityEngine;

namespace Forge.Unity.IxraDor
{
    public class FSM_EndFollowPhase : FSM_Base
    {
        GameManager gameManager;

        protected override bool IsImplemented
        {
            get
            {
                return true;
            }
        }

        public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            base.OnStateEnter(animator, stateInfo, layerIndex);

            gameManager = GameManager.GetInstance();
            gameManager.EndGame(OnGameEnded);
        }

        void OnGameEnded()
        {
            // ResetGame runs before the status is read, so the branch below sees the status as it
            // is after the reset. Any status other than Won or Lost sets no trigger, and the state
            // machine stays in this state.
            gameManager.ResetGame();

            if (gameManager.GetStatus() == GameManager.GameStatus.Won)
            {
                GetAnimator().SetTrigger(FSM_Constants.TRIGGER_WIN);
            }
            else if (gameManager.GetStatus() == GameManager.GameStatus.Lost)
            {
                GetAnimator().SetTrigger(FSM_Constants.TRIGGER_LOSE);
            }
        }

        public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            base.OnStateExit(animator, stateInfo, layerIndex);
        }
    }
}
