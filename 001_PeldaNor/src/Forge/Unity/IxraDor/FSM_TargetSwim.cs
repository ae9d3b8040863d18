/*
 * Moves the target fish in a straight line from where it is to its configured waypoint, easing in
 * and out at a random speed while the view plays its swim animation. When the time is up, it sends
 * Proceed. The start and end points are read once when the coroutine starts, so a waypoint that
 * moves later is not followed. On exit the coroutine is stopped if it is still registered.
 */
using System.Collections;
using UnityEngine;

namespace Forge.Unity.IxraDor
{
    public class FSM_TargetSwim : FSM_FishBase
    {
        FishView view;
        GameManager gameManager;
        Coroutine swimCoroutine;

        public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            base.OnStateEnter(animator, stateInfo, layerIndex);

            gameManager = GameManager.GetInstance();
            LevelsTable.LevelParameters levelParameters = gameManager.GetLevelParameters();

            view = GetModel().GetView();
            FishesTable.FishData data = GetModel().GetData();
            // Example: speedRange 1..3 picking 2, with a level multiplier of 1.5, gives 3 units
            // per second, so a waypoint 6 units away takes 2 s.
            float randomSpeed = Random.Range(data.speedRange.x, data.speedRange.y);
            randomSpeed *= levelParameters.speedMultiplier;
            view.Swim();
            swimCoroutine = gameManager.StartCoroutine(Swim_Coroutine(randomSpeed));
        }

        IEnumerator Swim_Coroutine(float speed)
        {
            float time = 0f;
            Transform dstTransform = null;

            dstTransform = GetModel().GetConfiguration().wayPoint.transform;

            float distance = (dstTransform.position - GetModel().transform.position).magnitude;
            // A fish already at its waypoint gets a zero time, so the loop is skipped and Proceed
            // is sent on the coroutine's first step.
            float totalTime = distance / speed;
            Vector3 srcPosition = GetModel().transform.position;
            Vector3 dstPosition = dstTransform.position;
            GeneralSettings generalSettings = ApplicationController.GetInstance().GetGeneralSettings();

            while (time < totalTime)
            {
                time += GetFSMDeltaTime();
                // Progress can pass 1 on the last frame, but Vector3.Lerp clamps its factor to
                // 0..1. The time counts FSM delta time, so the move pauses while the animator is
                // disabled.
                float value = generalSettings.GetEaseInOutCurrentValue(time / totalTime);

                GetModel().transform.position = Vector3.Lerp(srcPosition, dstPosition, value);
                yield return null;
            }

            TriggerDefaultTransition();
        }

        public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            base.OnStateExit(animator, stateInfo, layerIndex);
            // The coroutine is stopped after the base exit runs, so a move still in progress sends
            // no late Proceed.
            if (swimCoroutine != null)
            {
                gameManager.StopCoroutine(swimCoroutine);
                swimCoroutine = null;
            }
        }
    }
}
