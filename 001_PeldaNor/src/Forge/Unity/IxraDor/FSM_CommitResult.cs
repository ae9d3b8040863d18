/*
 * Commits the round's result through ApplicationController and saves it, then waits for a
 * star-points panel animation before sending Proceed. Stars are earned only in Endless mode. In
 * any other mode, or when the rounded revenue is zero, no panel is shown and Proceed is sent at
 * once. IsImplemented returns true, so FSM_Base does not send Proceed on entry.
 */
using UnityEngine;

namespace Forge.Unity.IxraDor
{
    public class FSM_CommitResult : FSM_Base
    {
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

            GameManager gameManager = GameManager.GetInstance();
            LevelsTable.LevelParameters levelParameters = gameManager.GetLevelParameters();
            GeneralSettings generalSettings = ApplicationController.GetInstance().GetGeneralSettings();
            int starsRevenue = 0;

            if (gameManager.GetGameMode() == GameManager.GameMode.Endless)
            {
                // Example: a multiplier of 1.5 and a stars magnitude of 10 give RoundToInt(15) =
                // 15 stars. A product below 0.5 rounds to 0, and the panel is skipped.
                starsRevenue = Mathf.RoundToInt(levelParameters.starsRevenueMultiplier * generalSettings.GetStarsMagnitude());
            }
            // The commit and save run before any animation, so the result is stored whether or not
            // the panel is shown.
            ApplicationController.GetInstance().CommitResult(starsRevenue);
            ApplicationController.GetInstance().Save();
            if (starsRevenue > 0)
            {
                GameUI gameUI = ApplicationController.GetInstance().GetRootUI() as GameUI;
                // The panel is given the star count reported by MKExternalInterface together with
                // this round's revenue.
                gameUI.StarPointsPanel.Init(MKExternal.MKExternalInterface.Instance.GetStars(), starsRevenue);
                // Proceed is sent only from this callback, so the state machine stays in this
                // state until the panel reports that its animation has ended.
                gameUI.StarPointsPanel.StartAnimation(OnStarPointsAnimationEnded);
            }
            else
            {
                TriggerDefaultTransition();
            }
        }

        void OnStarPointsAnimationEnded()
        {
            TriggerDefaultTransition();
        }

        public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            base.OnStateExit(animator, stateInfo, layerIndex);
        }
    }
}
