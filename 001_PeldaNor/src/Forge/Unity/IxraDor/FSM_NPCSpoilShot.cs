/*
 * Holds the fish in this state for its spoil time, counted in FSM delta time by a coroutine on the
 * GameManager instance, then takes the default transition; exit stops that coroutine if one is
 * stored.
 */
using System.Collections;
using UnityEngine;

namespace Forge.Unity.IxraDor
{
    public class FSM_NPCSpoilShot : FSM_FishBase
    {
        private Coroutine spoilShotCoroutine;

        public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            base.OnStateEnter(animator, stateInfo, layerIndex);            
            float spoilTime = GetModel().GetSpoilParameters().spoilTime;
            spoilShotCoroutine = GameManager.GetInstance().StartCoroutine(SpoilShot_Coroutine(spoilTime));
        }

        /// <summary>
        /// A spoilTime of 0 or less skips the loop, so the transition fires inside StartCoroutine
        /// during OnStateEnter.
        /// </summary>
        IEnumerator SpoilShot_Coroutine(float animationTime)
        {
            float time = 0;
            while (time < animationTime)
            {
                time += GetFSMDeltaTime();                
                yield return null;
            }
            
            TriggerDefaultTransition();
        }

        public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            if (spoilShotCoroutine != null)
            {
                GameManager.GetInstance().StopCoroutine(spoilShotCoroutine);
            }
            base.OnStateExit(animator, stateInfo, layerIndex);
        }
    }
}
