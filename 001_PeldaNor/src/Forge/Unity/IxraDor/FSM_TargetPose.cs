/*
 * Runs the target fish through a random number of pose cycles. Each cycle is a neutral-pose wait
 * followed by a right-pose window, and the model's status and the view's collider type change at
 * each step. The number of cycles and all their durations are drawn before the first cycle, from
 * the fish data and the level multiplier. After the last cycle, if the game status is still Game,
 * it sends Follow when the model's waypoints have elapsed; otherwise it tells the model that the
 * follow has finished.
 */
using System.Collections;
using UnityEngine;

namespace Forge.Unity.IxraDor
{
    public class FSM_TargetPose : FSM_FishBase
    {
        FishView view;
        GameManager gameManager;
        Coroutine poseCoroutine;    

        public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            base.OnStateEnter(animator, stateInfo, layerIndex);

            gameManager = GameManager.GetInstance();

            view = GetModel().GetView();

            FishesTable.FishData data = GetModel().GetData();
            // Example: numberOfRightPoseRange 2..4 picking 3.4, with a multiplier of 1.5, gives
            // 5.1, which rounds to 5 cycles. A result below 0.5 rounds to 0, and the coroutine
            // goes straight to the end checks.
            float randomValue = Random.Range(data.numberOfRightPoseRange.x, data.numberOfRightPoseRange.y);
            randomValue *= gameManager.GetLevelParameters().numberOfRightPoseMultiplier;

            // The coroutine's first step runs inside StartCoroutine and switches the collider to
            // Default whenever there is at least one cycle.
            view.SetColliderType(FishView.ColliderType.Pose);

            poseCoroutine = gameManager.StartCoroutine(Pose_Coroutine(Mathf.RoundToInt(randomValue)));
        }

        IEnumerator Pose_Coroutine(int totalNumberOfRightPose)
        {
            int numberOfRightPose = 0;
            float[] timeToWait = new float[totalNumberOfRightPose];
            float[] rightPoseTime = new float[totalNumberOfRightPose];
            FishesTable.FishData data = GetModel().GetData();

            for (int i = 0; i < totalNumberOfRightPose; i++)
            {
                timeToWait[i] = Random.Range(data.waitPoseTimeRange.x, data.waitPoseTimeRange.y);
                rightPoseTime[i] = Random.Range(data.rightPoseTimeRange.x, data.rightPoseTimeRange.y);
            }

            while (numberOfRightPose < totalNumberOfRightPose)
            {
                float time = 0f;    
                GetModel().SetStatus(Fish.FishGameStatus.NormalPose);
                // The model receives both durations of this cycle before the neutral wait starts.
                GetModel().OnPoseStarted(timeToWait[numberOfRightPose], rightPoseTime[numberOfRightPose]);

                view.NeutralPose();
                view.SetColliderType(FishView.ColliderType.Default);


                while (time < timeToWait[numberOfRightPose])
                {
                    time += GetFSMDeltaTime();
                    yield return null;
                }

                // The status is RightPose, and the collider is Pose, only during this window.
                time = 0f;
                view.RightPose();
                view.SetColliderType(FishView.ColliderType.Pose);
                GetModel().SetStatus(Fish.FishGameStatus.RightPose);

                while (time < rightPoseTime[numberOfRightPose])
                {
                    time += GetFSMDeltaTime();
                    yield return null;
                }

                // The extra yield keeps the fish in Dont_Care for one frame before the next cycle
                // sets NormalPose.
                GetModel().SetStatus(Fish.FishGameStatus.Dont_Care);
                numberOfRightPose++;
                yield return null;
            }

            // If the game has left the Game status, the coroutine ends without setting any
            // trigger.
            if (gameManager.GetStatus() != GameManager.GameStatus.Game)
            {
                poseCoroutine = null;
                yield break;
            }

            if (GetModel().HasWaypointsElapsed())
            {
                GetAnimator().SetTrigger(FSM_Constants.TRIGGER_START_FOLLOW);
            }
            else
            {
                // No trigger is set on this path; the model's OnFollowFinished is the only
                // response.
                GetModel().OnFollowFinished();
                CustomLog.Log("Fish escaped....");  
            }
        }

        public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            if(poseCoroutine != null)
            {
                gameManager.StopCoroutine(poseCoroutine);
                poseCoroutine = null;
            }

            // Whatever cycle was running, the collider is set back to Default on exit.
            view.SetColliderType(FishView.ColliderType.Default);
            base.OnStateExit(animator, stateInfo, layerIndex);
        }
    }
}
