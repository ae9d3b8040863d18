/*
 * Moves a spoiling fish away from its spoil direction while the escape animation plays slowed by
 * the spoil time scale, then waits for the view to report a reached state before taking the
 * default transition. A coroutine hosted on the GameManager instance does the movement and shares
 * the isEscaped flag with OnStateReached. Exit stops that coroutine, hides the view, restores
 * animation speed and re-enables the path follower.
 */
using System.Collections;
using UnityEngine;

namespace Forge.Unity.IxraDor
{
    public class FSM_NPCSpoilEscape : FSM_FishBase
    {
        #region Fields

        private Coroutine escapeCoroutine;
        private FishView view;
        private MegaPathFollow splineFollower;
        private GeneralSettings generalSettings;

        /// <summary>
        /// Set by the view callback and polled by the coroutine, so the transition waits for both
        /// the movement and the animation.
        /// </summary>
        private bool isEscaped;

        #endregion
        #region FSM events handling

        public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            base.OnStateEnter(animator, stateInfo, layerIndex);
            isEscaped = false;
            generalSettings = ApplicationController.GetInstance().GetGeneralSettings();
            splineFollower = GetModel().GetComponent<MegaPathFollow>();
            view = GetModel().GetView();
            view.onStateReached += OnStateReached;
            view.Escape();

            // Worked example: a scale of 2 and a 1.5 s escape clip give an animTime of 3, and
            // speeds become 1/2 so the clip also spans 3 s.
            float scale = GetModel().GetSpoilParameters().animationTimeScale;
            float animTime = view.GetAnimTimeLenght(FSM_Constants.ANIMATION_NAME_ESCAPE) * scale;            

            view.ScaleAnimationsSpeed(1.0f / scale);

            escapeCoroutine = GameManager.GetInstance().StartCoroutine(NPCSpawn_Coroutine(animTime));
        }

        IEnumerator NPCSpawn_Coroutine(float escapeTime)
        {            
            Vector3 direction = GetModel().GetSpoilDirection();

            Vector3 startPoint = GetModel().transform.position;
            // The destination lies behind the start, opposite the spoil direction, by the settings
            // offset multiplier.
            Vector3 destPoint = startPoint - direction * generalSettings.GetNPCSpoilShotOffsetMul();

            Quaternion startingRotation = GetModel().transform.rotation;
            Quaternion dstRotation = Quaternion.LookRotation(direction);

            float time = 0;
            while (time < escapeTime)
            {   
                time += GetFSMDeltaTime();
                // percentage runs from 1 toward 0 while the lerps go from dest to start, so the
                // fish leaves startPoint and ends near destPoint; with escapeTime 3 and time 1.5
                // it is 0.5. The last step can take it below 0. An escapeTime of 0 or less skips
                // the loop.
                float percentage = 1 - (time / escapeTime);
                float easedPercentage = generalSettings.GetSpoilMovementValue(percentage);
                GetModel().transform.position = Vector3.Lerp(destPoint, startPoint, easedPercentage);
                GetModel().transform.rotation = Quaternion.Lerp(dstRotation, startingRotation, easedPercentage);
                yield return null;
            }

            // Movement and the view callback may finish in either order; this waits for the
            // callback.
            while (!isEscaped)
            {
                yield return null;
            }

            escapeCoroutine = null;
            TriggerDefaultTransition();
        }        

        public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            if (escapeCoroutine != null)
            {
                GameManager.GetInstance().StopCoroutine(escapeCoroutine);
                escapeCoroutine = null;
            }

            view.onStateReached -= OnStateReached;
            view.SetVisible(false);
            // Undoes the 1/scale speed set on enter.
            view.ScaleAnimationsSpeed(1);
            this.splineFollower.enabled = true;
            base.OnStateExit(animator, stateInfo, layerIndex);
        }
        #endregion

        #region Private methods

        private void OnStateReached(int state)
        {
            isEscaped = true;
        }

        #endregion
    }
}
