/*
 * Places the target fish at its waypoint, facing away from the player and turned by a random
 * signed yaw. It then plays spawn-and-float and sends Proceed when the view reports a reached
 * state.
 */
using UnityEngine;

namespace Forge.Unity.IxraDor
{
    public class FSM_TargetSpawn : FSM_FishBase
    {
        FishView view;

        public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            base.OnStateEnter(animator, stateInfo, layerIndex);

            // The waypoint is reported reached before the fish is moved onto it.
            GetModel().OnWayPointReached();

            view = GetModel().GetView();
            FishesTable.FishData data = GetModel().GetData();

            Player player = GameManager.GetInstance().GetPlayer();

            // rotationRange is a fraction of a half turn. Example: a pick of 0.25 with a negative
            // sign gives -45 degrees, and a level multiplier of 2 makes that -90. Mathf.Sign
            // returns 1 for zero, so the direction is positive in that case.
            float randomRotation = Random.Range(data.rotationRange.x, data.rotationRange.y) * Mathf.Sign(Random.Range(-1f, 1f)) * 180f;
            randomRotation *= GameManager.GetInstance().GetLevelParameters().rotationMultiplier;

            Vector3 spawnPos = GetModel().GetConfiguration().wayPoint.transform.position;
            // This looks along the direction from the player to the waypoint, so without the
            // random yaw the fish faces away from the player.
            Quaternion spawnRot = Quaternion.LookRotation((spawnPos - player.transform.position).normalized);
            spawnRot.eulerAngles += new Vector3(0f, randomRotation, 0f);

            GetModel().transform.position = spawnPos;
            GetModel().transform.rotation = spawnRot;

            // Subscribing comes before SpawnAndFloat, so a reached event raised by that call is
            // still caught.
            view.onStateReached += OnStateReached;
            view.SpawnAndFloat();
            view.SetVisible(true);
        }

        public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            view.onStateReached -= OnStateReached;
            // Clears the float trigger set on entry, so it does not carry over into the next
            // state.
            view.ResetFloatTrigger();
            base.OnStateExit(animator, stateInfo, layerIndex);
        }

        void OnStateReached(int state)
        {
            TriggerDefaultTransition();
        }
    }
}
