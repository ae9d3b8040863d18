/*
 * Turns the target fish toward either the player or its configured waypoint, then sends Proceed.
 * The choice is made per animator state by the serialized destinationType, and the fish turns at a
 * random speed in degrees per second. On entry it notifies the model, starts the view's rotate
 * animation and runs the turn as a coroutine on GameManager. In the Easy game version, a turn
 * toward the player also sets the model's status to NormalPose once the fish is within 90 degrees
 * of its goal.
 */
using System.Collections;
using UnityEngine;

namespace Forge.Unity.IxraDor
{
    public class FSM_TargetRotate : FSM_FishBase
    {
        enum DestinationType
        {
            Waypoint,
            Player,
        }

        [SerializeField]
        DestinationType destinationType = DestinationType.Player;

        FishView view;
        GameManager gameManager;
        Coroutine rotateCoroutine;

        public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            base.OnStateEnter(animator, stateInfo, layerIndex);

            gameManager = GameManager.GetInstance();
            view = GetModel().GetView();
            FishesTable.FishData data = GetModel().GetData();
            float randomSpeed = Random.Range(data.rotationSpeedRange.x, data.rotationSpeedRange.y);
            randomSpeed *= gameManager.GetLevelParameters().rotationSpeedMultiplier;

            if (destinationType == DestinationType.Waypoint)
            {
                // Only the waypoint case reports a reached waypoint to the model.
                GetModel().OnWayPointReached();
            }

            view.Rotate();
            // The argument is true only when the fish turns to face the player.
            GetModel().OnReadyToBeCaught(destinationType == DestinationType.Player);
            rotateCoroutine = gameManager.StartCoroutine(Rotate_Coroutine(randomSpeed));
        }

        IEnumerator Rotate_Coroutine(float rotationSpeed)
        {
            float time = 0f;
            Transform dstTransform = null;
            bool changeStatus = false;
            if (destinationType == DestinationType.Player)
            {
                dstTransform = gameManager.GetPlayer().transform;
                changeStatus = ApplicationController.GetInstance().GetGameVersionType() == ApplicationController.GameVersionType.Easy;
            }
                
            else
            {
                dstTransform = GetModel().GetConfiguration().wayPoint.transform;
            }
                

            Vector3 dirToTarget = (dstTransform.position - GetModel().transform.position).normalized;
            // Multiplying by the inverse of the view's local rotation makes the view child, not
            // the root, end up looking at the target.
            Quaternion dstRotation = Quaternion.LookRotation(dirToTarget) * Quaternion.Inverse(GetModel().GetView().transform.localRotation);
            Quaternion srcRotation = GetModel().transform.rotation;
            float dstRotationY = dstRotation.eulerAngles.y;
            // The yaw difference is folded into 0..180 to take the shorter way round. Example: a
            // goal yaw of 350 and a current yaw of 10 give 340, folded to 20. At 40 degrees per
            // second, that takes 0.5 s.
            float distance = Mathf.Abs(dstRotationY - srcRotation.eulerAngles.y);
            GeneralSettings generalSettings = ApplicationController.GetInstance().GetGeneralSettings();

            if (distance > 180f)
            {
                distance = Mathf.Abs(distance - 360f);
            }

            // A zero distance gives a zero time, so the loop is skipped and Proceed is sent on the
            // coroutine's first step.
            float rotationTime = distance / rotationSpeed;
            while (time < rotationTime)
            {
                time += GetFSMDeltaTime();
                float value = generalSettings.GetEaseInOutCurrentValue(time / rotationTime);

                GetModel().transform.rotation = Quaternion.Lerp(srcRotation, dstRotation, value);

                // changeStatus is true only when turning to the player in the Easy version. The
                // check repeats every frame until the model reports an easy right pose.
                if (changeStatus && !GetModel().IsInEasyRightPose())
                {
                    // This difference is not folded like the starting distance, so yaws of 350 and
                    // 10 read as 340, not within 90.
                    distance = Mathf.Abs(dstRotation.eulerAngles.y - GetModel().transform.rotation.eulerAngles.y);
                    if (distance <= 90f)
                        GetModel().SetStatus(Fish.FishGameStatus.NormalPose);
                }
                    
                yield return null;
            }
            TriggerDefaultTransition(); 
        }

        public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            base.OnStateExit(animator, stateInfo, layerIndex);
            // The coroutine is stopped after the base exit runs, so a turn still in progress sends
            // no late Proceed.
            if (rotateCoroutine != null)
            {
                gameManager.StopCoroutine(rotateCoroutine);
                rotateCoroutine = null;
            }
        }
    }
}
