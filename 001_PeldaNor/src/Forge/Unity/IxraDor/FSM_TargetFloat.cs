/*
 * Keeps the target fish floating for a random time with its status set to Float. It leaves by one
 * of two triggers: Proceed as soon as GameManager reports the fish engaged, or Find if the time
 * runs out first. On exit it stops the coroutine if it is still running and sets the status to
 * Dont_Care.
 */
using System.Collections;
using UnityEngine;

namespace Forge.Unity.IxraDor
{
    public class FSM_TargetFloat : FSM_FishBase
    {
        GameManager gameManager;
        Coroutine waitForEndOfFloat;

        public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            base.OnStateEnter(animator, stateInfo, layerIndex);

            gameManager = GameManager.GetInstance();

            FishesTable.FishData data = GetModel().GetData();
            // Example: floatTimeRange 4..8 picking 6, with a level multiplier of 0.5, gives a 3 s
            // float.
            float randomValue = Random.Range(data.floatTimeRange.x, data.floatTimeRange.y);
            randomValue *= gameManager.GetLevelParameters().floatTimeMultiplier;

            waitForEndOfFloat = gameManager.StartCoroutine(WaitForEndOfFloat_Coroutine(randomValue));

            // The coroutine's first step has already run inside StartCoroutine, so its first
            // engagement check happens before the status becomes Float.
            GetModel().SetStatus(Fish.FishGameStatus.Float);
        }

        IEnumerator WaitForEndOfFloat_Coroutine(float waitTime)
        {
            float time = 0f;
            while (time < waitTime)
            {
                time += GetFSMDeltaTime();
                // Engagement is checked after time is added on every frame, so an engagement in
                // the last frame still leads to Proceed rather than Find.
                if (gameManager.IsFishEngaged(GetModel()))
                {
                    waitForEndOfFloat = null;
                    TriggerDefaultTransition();
                    yield break;
                }

                yield return null;
            }
            

            waitForEndOfFloat = null;
            GetAnimator().SetTrigger(FSM_Constants.TRIGGER_START_FIND);
        }

        public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            if (waitForEndOfFloat != null)
            {
                GameManager.GetInstance().StopCoroutine(waitForEndOfFloat);
                waitForEndOfFloat = null;
            }
            
            GetModel().SetStatus(Fish.FishGameStatus.Dont_Care);
            base.OnStateExit(animator, stateInfo, layerIndex);
        }
    }
}
