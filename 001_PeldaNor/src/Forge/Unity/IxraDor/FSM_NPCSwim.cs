/*
 * Starts an NPC fish swimming along its path. It shows the view, enables the collider, sets the
 * MegaPathFollow component to a random speed and direction, and plays the swim animation. No
 * transition is sent from this class. On exit it resets the swim trigger and disables the
 * collider.
 */
using UnityEngine;

namespace Forge.Unity.IxraDor
{
    public class FSM_NPCSwim : FSM_FishBase
    {
        FishView view;
        MegaPathFollow splineFollower;

        public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            base.OnStateEnter(animator, stateInfo, layerIndex);

            splineFollower = GetModel().GetComponent<MegaPathFollow>();

            view = GetModel().GetView();
            view.SetVisible(true);
            view.EnableCollider();

            FishesTable.FishData data = GetModel().GetData();

            // A coin flip: 1 means travel backwards, so the speed is negated and the facing is
            // turned by 180 degrees. Example: speedRange 2..4 picking 3, a coefficient of 0.5 and
            // a flip of 1 give a speed of -1.5.
            int randomRotation = Mathf.RoundToInt(Random.Range(0f, 1f));
            int rotationMultiplier = randomRotation == 1 ? -1 : 1;
            float randomSpeed = Random.Range(data.speedRange.x, data.speedRange.y);

            randomSpeed *= ApplicationController.GetInstance().GetGeneralSettings().GetNPCSpeedCoefficient();

            splineFollower.speed = rotationMultiplier * randomSpeed;

            // The follower's rotate value starts from the view's local euler angles, with 180
            // degrees added on y when travelling backwards.
            var prov = view.transform.localRotation.eulerAngles;
            prov.y += randomRotation * 180f;
            splineFollower.rotate = prov;
            splineFollower.animate = true;

            view.Swim();
        }

        public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            view.ResetSwimTrigger();
            view.DisableCollider();

            base.OnStateExit(animator, stateInfo, layerIndex);
        }
    }
}
