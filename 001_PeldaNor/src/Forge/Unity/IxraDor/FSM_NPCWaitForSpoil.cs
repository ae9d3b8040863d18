/*
 * Holds an NPC fish for the wait time in its spoil parameters, then sends Proceed. The wait runs
 * as a coroutine on GameManager and counts FSM delta time, so it does not advance while the
 * animator is disabled. Leaving the state early stops the coroutine.
 */
using System.Collections;
using UnityEngine;

namespace Forge.Unity.IxraDor
{
    public class FSM_NPCWaitForSpoil : FSM_FishBase
    {
        Coroutine waitCoroutine;

        public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            base.OnStateEnter(animator, stateInfo, layerIndex);

            waitCoroutine = GameManager.GetInstance().StartCoroutine(WaitForSpoil_Coroutine(GetModel().GetSpoilParameters().waitTime));
        }

        IEnumerator WaitForSpoil_Coroutine(float waitTime)
        {
            float time = 0f;

            // A wait time of zero or less skips the loop, so Proceed is sent during StartCoroutine
            // itself, while OnStateEnter is still running.
            while (time < waitTime)
            {
                time += GetFSMDeltaTime();
                yield return null;
            }

            // Cleared before Proceed so that OnStateExit does not stop a coroutine that has
            // already finished.
            waitCoroutine = null;
            TriggerDefaultTransition();
        }

        public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            if (waitCoroutine != null)
            {
                GameManager.GetInstance().StopCoroutine(waitCoroutine);
                waitCoroutine = null;
            }

            base.OnStateExit(animator, stateInfo, layerIndex);
        }
    }
}
