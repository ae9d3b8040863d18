/*
 * Waits for a random spawn delay, drawn from the fish's spawnTimeRange and scaled by the level's
 * spawnTimeMultiplier, then sends Proceed. The wait runs on GameManager and counts FSM delta time,
 * so it pauses while the animator is disabled.
 */
using System.Collections;
using UnityEngine;

namespace Forge.Unity.IxraDor
{
    public class FSM_TargetPrepareToSpawn : FSM_FishBase
    {
        Coroutine waitForSpawn;

        public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            base.OnStateEnter(animator, stateInfo, layerIndex);

            Vector2 spawnTimeRange = GetModel().GetData().spawnTimeRange;
            // Example: spawnTimeRange 2..6 picking 5, with a multiplier of 0.8, gives 4 s, and
            // that value is logged.
            float randomSpawnTime = Random.Range(spawnTimeRange.x, spawnTimeRange.y);
            randomSpawnTime *= GameManager.GetInstance().GetLevelParameters().spawnTimeMultiplier;
            CustomLog.Log("Fish spawnTime = " + randomSpawnTime);
            waitForSpawn = GameManager.GetInstance().StartCoroutine(WaitForSpawnTime_Coroutine(randomSpawnTime));
        }

        IEnumerator WaitForSpawnTime_Coroutine(float spawnTime)
        {
            float time = 0f;
            while (time < spawnTime)
            {
                time += GetFSMDeltaTime();
                yield return null;
            }

            // Cleared before Proceed so that OnStateExit does not stop a coroutine that has
            // already finished.
            waitForSpawn = null;
            TriggerDefaultTransition();
        }

        public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            // Stops a wait that is still running, so that no Proceed is sent after the state has
            // been left.
            if(waitForSpawn != null)
            {
                GameManager.GetInstance().StopCoroutine(waitForSpawn);
                waitForSpawn = null;
            }
        }
    }
}
