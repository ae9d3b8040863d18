/*
 * Drives one fish's Animator in a catching game. Init picks an animator controller by behaviour
 * type and, for a target fish, a random waypoint budget, and the Start..., Escape and
 * EscapeFromFinding methods fire animator triggers. The On... methods forward events to the public
 * actions, while OnWayPointReached also counts down the budget during a follow. Other code reads
 * the status, spoil data and budget through the getters.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

namespace Forge.Unity.IxraDor
{
    public class Fish : MonoBehaviour
    {
        [SerializeField]
        private RuntimeAnimatorController targetAnimatorController;
        [SerializeField]
        private RuntimeAnimatorController npcAnimatorController;

        private FishesTable.FishData fishData;
        private WaypointConfiguration configuration;

        public class WaypointConfiguration
        {
            public Waypoint wayPoint;
        }

        /// <summary>
        /// Listeners set by other code; each On... method checks for null before invoking.
        /// </summary>
        public Action<FishesTable.FishSizeMask, WaypointConfiguration> onWayPointReached;
        public Action onFollowFinished;
        public Action<float, float> onPoseStarted;
        public Action<bool> onReadyToBeCaught;

        public class SpoilParameters
        {
            public float spoilTime;
            public float waitTime;
            public float animationTimeScale;
        }

        private bool isRunning;
        private FishView view;
        private Animator animator;
        private BehaviourType behaviourType;
        private int maxWaypoints;
        private int waypointsElapsed;
        private Vector3 spoilPosition;
        private Vector3 spoilDirection;
        private FishGameStatus status;
        /// <summary>
        /// One instance per fish, created here and returned by reference from GetSpoilParameters,
        /// so changes a caller makes persist.
        /// </summary>
        private SpoilParameters spoilParameters = new SpoilParameters();

        public enum FishGameStatus
        {
            /// <summary>
            /// First enum value, so status holds it until SetStatus is called.
            /// </summary>
            Dont_Care,
            Float,
            RightPose,
            NormalPose
        }

        public enum BehaviourType
        {
            Target,
            NPC,
            Free
        }

        public void Init(FishView view, FishesTable.FishData fishData, WaypointConfiguration configuration, BehaviourType type)
        {
            // The Animator is looked up once and reused across repeated Init calls.
            if (null == animator)
            {
                animator = GetComponent<Animator>();
            }
            this.view = view;
            this.configuration = configuration;
            this.fishData = fishData;
            if (BehaviourType.Target == type)
            {
                animator.runtimeAnimatorController = targetAnimatorController;
                // Random.Range on floats, rounded to whole waypoints: a range of (2, 4) yields 2,
                // 3 or 4. NPC and Free fish keep whatever budget was set before.
                maxWaypoints = Mathf.RoundToInt(UnityEngine.Random.Range(fishData.maxNumberOfWaypointsRange.x, fishData.maxNumberOfWaypointsRange.y));
                CustomLog.Log("Fish: Max waypoints = " + maxWaypoints);
            }
            else if (BehaviourType.NPC == type)
            {
                animator.runtimeAnimatorController = npcAnimatorController;
                view.DisableCollider();
            }
            this.behaviourType = type;

            Reset();
        }

        public void Reset()
        {
            // The budget counts down from maxWaypoints, and HasWaypointsElapsed is true while any
            // remain.
            waypointsElapsed = maxWaypoints;
        }

        public void OnWayPointReached()
        {
            // Only waypoints reached while following spend budget; the listener is told either
            // way.
            if (isRunning)
            {
                waypointsElapsed--;
                CustomLog.Log("Fish: Waypoints elapsed = " + waypointsElapsed);
            }
            if (null != onWayPointReached)
                onWayPointReached(fishData.size, configuration);
        }

        public void StartFind()
        {
            animator.SetTrigger(FSM_Constants.TRIGGER_START_FIND);
            // Finding stops the countdown and following resumes it, through isRunning.
            isRunning = false;
        }

        public void StartFollow()
        {
            animator.SetTrigger(FSM_Constants.TRIGGER_START_FOLLOW);
            isRunning = true;
        }

        public void StartToSpoil()
        {
            animator.SetTrigger(FSM_Constants.TRIGGER_START_SPOIL);
        }

        public void Escape(Action onGameEnded)
        {
            animator.SetTrigger(FSM_Constants.TRIGGER_START_FIND);
            // The callback fires once animator layer 0 is in the idle state, checked each frame.
            StartCoroutine(CheckForFishEscaped(onGameEnded));
        }

        public void EscapeFromFinding(Action onGameEnded)
        {
            animator.SetTrigger(FSM_Constants.TRIGGER_DISAPPEAR);
            StartCoroutine(CheckForFishEscaped(onGameEnded));
        }

        public void SetSpoilParameters(Vector3 position, Vector3 direction)
        {
            spoilPosition = position;
            spoilDirection = direction;
        }

        public FishesTable.FishData GetData()
        {
            return fishData;
        }

        public FishView GetView()
        {
            return view;
        }

        public WaypointConfiguration GetConfiguration()
        {
            return configuration;
        }

        public BehaviourType GetBehaviourType()
        {
            return behaviourType;
        }

        public bool IsFloating()
        {
            return FishGameStatus.Float == status;
        }

        public bool IsInRightPose()
        {
            return FishGameStatus.RightPose == status;
        }

        public bool IsInEasyRightPose()
        {
            // Either pose counts here, unlike IsInRightPose.
            return FishGameStatus.RightPose == status || FishGameStatus.NormalPose == status;
        }

        public void SetStatus(FishGameStatus status)
        {
            this.status = status;
        }

        public bool IsInIdle()
        {
            return animator.GetCurrentAnimatorStateInfo(0).shortNameHash == FSM_Constants.BEHAVIOUR_STATE_IDLE;
        }

        public bool HasWaypointsElapsed()
        {
            // With a budget of 3, this stays true until the third waypoint is reached while
            // following.
            return waypointsElapsed > 0;
        }

        public bool IsRunning()
        {
            return isRunning;
        }

        public Vector3 GetSpoilPosition()
        {
            return spoilPosition;
        }

        public Vector3 GetSpoilDirection()
        {
            return spoilDirection;
        }

        public void OnFollowFinished()
        {
            if (null != onFollowFinished)
                onFollowFinished();
        }

        public void OnPoseStarted(float waitTime, float poseTime)
        {
            if (null != onPoseStarted)
                onPoseStarted(waitTime, poseTime);
        }

        public void OnReadyToBeCaught(bool value)
        {
            if (null != onReadyToBeCaught)
                onReadyToBeCaught(value);
        }

        public void SetPauseEnabled(bool enabled)
        {
            // Pausing disables the Animator, which freezes the fish, and passes the flag on to the
            // view.
            animator.enabled = !enabled;
            view.SetPauseEnabled(enabled);
        }

        public SpoilParameters GetSpoilParameters()
        {
            return spoilParameters;
        }

        private IEnumerator CheckForFishEscaped(Action onGameEnded)
        {
            while (animator.GetCurrentAnimatorStateInfo(0).shortNameHash != FSM_Constants.BEHAVIOUR_STATE_IDLE)
            {
                yield return null;
            }

            if (null != onGameEnded)
            {
                onGameEnded();
            }
        }
    }
}
