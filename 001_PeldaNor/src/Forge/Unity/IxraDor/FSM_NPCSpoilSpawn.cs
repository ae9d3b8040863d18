/*
 * Brings an NPC fish into view and slides it onto the midpoint between the player and the target
 * fish. It sends Proceed once the slide time has run out and the fish view has reported a reached
 * state. OnStateEnter turns off the path follower, shows the view, starts the spawn-and-pose
 * animation slowed by the spoil time scale, and runs the movement as a coroutine on GameManager,
 * because a StateMachineBehaviour cannot start coroutines itself. OnStateExit stops the coroutine
 * if it is still running, unsubscribes from the view and restores normal animation speed.
 */
using System.Collections;
using UnityEngine;

namespace Forge.Unity.IxraDor
{
    public class FSM_NPCSpoilSpawn : FSM_FishBase
    {
        Coroutine spawnCoroutine;
        FishView view;
        GameManager gameManager;
        MegaPathFollow splineFollower;
        GeneralSettings generalSettings;
        /// <summary>
        /// OnStateReached sets this flag, and the coroutine holds Proceed until it is true.
        /// OnStateEnter clears it on every entry.
        /// </summary>
        bool isSpawned;

        public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            base.OnStateEnter(animator, stateInfo, layerIndex);

            isSpawned = false;
            gameManager = GameManager.GetInstance();
            generalSettings = ApplicationController.GetInstance().GetGeneralSettings();

            splineFollower = GetModel().GetComponent<MegaPathFollow>();
            // The path follower is switched off so that it cannot move the fish while the
            // coroutine writes its position directly.
            splineFollower.enabled = false;
            view = GetModel().GetView();
            view.SetVisible(true);
            view.onStateReached += OnStateReached;
            view.SpawnAndPose();
            view.EnableCollider();

            float animationTimeScale = GetModel().GetSpoilParameters().animationTimeScale;
            // Example: a 2 s Spawn clip with a time scale of 1.5 gives 3 s of movement. The
            // animation plays at 1/1.5 speed, so the clip also stretches to 3 s.
            float totalSpawnTime = view.GetAnimTimeLenght(FSM_Constants.ANIMATION_NAME_SPAWN) * animationTimeScale;
            view.ScaleAnimationsSpeed(1f / animationTimeScale);

            spawnCoroutine = GameManager.GetInstance().StartCoroutine(NPCSpawn_Coroutine(totalSpawnTime));
        }

        IEnumerator NPCSpawn_Coroutine(float spawnTime)
        {
            Transform targetTransform = gameManager.GetTargetFishTransform();
            Transform playerTransform = gameManager.GetPlayer().transform;
            // Both points are read once when the coroutine starts, so later movement of the player
            // or the target does not change the path.
            Vector3 middlePoint = Vector3.Lerp(playerTransform.position, targetTransform.position, 0.5f);
            Vector3 targetStartAssignedPosition = targetTransform.position;

            // Get direction
            Vector3 directionA = (targetStartAssignedPosition - playerTransform.position).normalized;
            // Turns directionA by 90 degrees about the vertical axis by swapping x and z and
            // negating one of them, which gives a direction sideways to the player-target line.
            Vector3 directionB = new Vector3(-directionA.z, directionA.y, directionA.x);
            
            // Randomly rotate
            float rotationAngle = 45f;
            // The angle is a whole number of degrees from -45 to 45, plus 180 when the rounded
            // side is 1, so the fish can end up on either side of the line. Example: 12.6 and 0.7
            // give 13 + 180 = 193 degrees.
            float randomDistance = Random.Range(-rotationAngle, rotationAngle);
            int roundedDistance = Mathf.RoundToInt(randomDistance);
            float randomSide = Random.Range(0f, 1f);
            int roundedSide = Mathf.RoundToInt(randomSide);

            directionB = Quaternion.AngleAxis(roundedDistance + (180 * roundedSide), Vector3.up) * directionB;

            // Spawn
            Quaternion startingRotation = Quaternion.LookRotation(directionB);
            Quaternion dstRotation = Quaternion.LookRotation(directionA);

            GetModel().transform.rotation = Quaternion.LookRotation(directionB);

            GetModel().SetSpoilParameters(middlePoint, directionB);
            // startPoint lies on the player-target line, offset from the midpoint along directionA
            // by the settings multiplier. The fish slides from there to middlePoint while turning
            // from directionB to directionA.
            Vector3 startPoint = middlePoint + directionA * generalSettings.GetNPCSpoilShotOffsetMul();
            
            float time = 0f;

            while (time < spawnTime)
            {
                time += GetFSMDeltaTime();
                // GetFSMDeltaTime returns 0 while the animator is disabled, so the slide pauses
                // then. Progress can pass 1 on the last frame, but Vector3.Lerp and
                // Quaternion.Lerp clamp their factor to 0..1.
                float value = generalSettings.GetSpoilMovementValue(time / spawnTime);

                GetModel().transform.position = Vector3.Lerp(startPoint, middlePoint, value);
                GetModel().transform.rotation = Quaternion.Lerp(startingRotation, dstRotation, value);

                yield return null;
            }

            // The view's reached event can arrive before or after the slide ends. Proceed waits
            // for both.
            while (!isSpawned)
            {
                yield return null;
            }

            // Cleared so that OnStateExit does not try to stop a coroutine that has already
            // finished.
            spawnCoroutine = null;
            TriggerDefaultTransition();
        }

        public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            if(spawnCoroutine != null)
            {
                GameManager.GetInstance().StopCoroutine(spawnCoroutine);
                spawnCoroutine = null;
            }

            view.onStateReached -= OnStateReached;
            view.DisableCollider();

            // Undoes the pose trigger and the slowed animation speed set on entry, so the next
            // state starts from the view's normal speed.
            view.ResetPoseTrigger();
            view.ScaleAnimationsSpeed(1f);

            base.OnStateExit(animator, stateInfo, layerIndex);
        }

        void OnStateReached(int state)
        {
            isSpawned = true;
        }
    }
}
