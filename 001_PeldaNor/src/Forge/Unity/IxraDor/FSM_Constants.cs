/*
 * Holds animator parameter and state identifiers for the FSM states and fish views. Each one is
 * hashed once with Animator.StringToHash, so calls such as SetTrigger pass an integer instead of
 * hashing a string on every call. The fields are static readonly and are set when the class is
 * first used. Some fields hash the same string and so hold equal integers. For example,
 * BEHAVIOUR_STATE_FLOAT, ANIMATOR_TRIGGER_FLOAT and ANIMATOR_STATE_FLOAT all hash "Float", and the
 * Swim, Idle and RightPose pairs match in the same way.
 */
using UnityEngine;

namespace Forge.Unity.IxraDor
{
    public static class FSM_Constants
    {
        /// <summary>
        /// Proceed is the trigger sent by FSM_Base.TriggerDefaultTransition, which states use when
        /// they finish without choosing a branch.
        /// </summary>
        public static readonly int TRIGGER_PROCEED = Animator.StringToHash("Proceed");
        /// <summary>
        /// FSM_EndFollowPhase sets Win or Lose according to GameManager's status after the game
        /// ends.
        /// </summary>
        public static readonly int TRIGGER_WIN = Animator.StringToHash("Win");
        public static readonly int TRIGGER_LOSE = Animator.StringToHash("Lose");
        /// <summary>
        /// FSM_TargetEscape and FSM_TargetFloat send Find, and FSM_TargetPose sends Follow when the
        /// model's waypoints have elapsed.
        /// </summary>
        public static readonly int TRIGGER_START_FIND = Animator.StringToHash("Find");
        public static readonly int TRIGGER_START_FOLLOW = Animator.StringToHash("Follow");
        public static readonly int TRIGGER_START_SPOIL = Animator.StringToHash("Spoil");

        public static readonly int TRIGGER_MAIN_MENU = Animator.StringToHash("MainMenu");
        public static readonly int TRIGGER_FIRST_TIME = Animator.StringToHash("FirstTime");
        public static readonly int TRIGGER_GAME = Animator.StringToHash("Game");
        public static readonly int TRIGGER_AR = Animator.StringToHash("AR");
        public static readonly int TRIGGER_VIDEO = Animator.StringToHash("Video");
        public static readonly int TRIGGER_MKA_VIDEO = Animator.StringToHash("MKAVideo");
        public static readonly int TRIGGER_DISAPPEAR = Animator.StringToHash("Disappear");
        public static readonly int TRIGGER_EDU_CONTENT = Animator.StringToHash("EduContent");
        public static readonly int TRIGGER_UNLOCKED_CREATURE = Animator.StringToHash("UnlockedCreature");
        public static readonly int TRIGGER_EXIT = Animator.StringToHash("Exit");

        public static readonly int BEHAVIOUR_STATE_FLOAT = Animator.StringToHash("Float");
        public static readonly int BEHAVIOUR_STATE_IDLE = Animator.StringToHash("Idle");

        /// <summary>
        /// These trigger hashes are passed to Animator.SetTrigger on fish animators and must match
        /// parameter names in those controllers exactly, including case.
        /// </summary>
        public static readonly int ANIMATOR_TRIGGER_SPAWN = Animator.StringToHash("Spawn");
        public static readonly int ANIMATOR_TRIGGER_FLOAT = Animator.StringToHash("Float");
        public static readonly int ANIMATOR_TRIGGER_INSTANT_FLOAT = Animator.StringToHash("InstantFloat");

        public static readonly int ANIMATOR_TRIGGER_INSTANT_POSE = Animator.StringToHash("InstantPose");
        public static readonly int ANIMATOR_TRIGGER_TALK = Animator.StringToHash("Talk");

        //video stuff
        public static readonly int TRIGGER_AR_START = Animator.StringToHash("Start");

        //AR stuff 
        public static readonly int ANIMATOR_TRIGGER_ESCAPE = Animator.StringToHash("Escape");
        public static readonly int ANIMATOR_TRIGGER_ROTATE = Animator.StringToHash("Rotate");

        public static readonly int ANIMATOR_TRIGGER_SWIM = Animator.StringToHash("Swim");
        public static readonly int ANIMATOR_TRIGGER_RIGHT_POSE = Animator.StringToHash("RightPose");
        public static readonly int ANIMATOR_TRIGGER_NEUTRAL_POSE = Animator.StringToHash("NeutralPose");

        /// <summary>
        /// These hash the same strings as the matching trigger fields above, so, for example,
        /// ANIMATOR_STATE_SWIM and ANIMATOR_TRIGGER_SWIM are equal integers.
        /// </summary>
        public static readonly int ANIMATOR_STATE_FLOAT = Animator.StringToHash("Float");
        public static readonly int ANIMATOR_STATE_SWIM = Animator.StringToHash("Swim");
        public static readonly int ANIMATOR_STATE_IDLE = Animator.StringToHash("Idle");
        public static readonly int ANIMATOR_STATE_RIGHT_POSE = Animator.StringToHash("RightPose");


        /// <summary>
        /// These stay plain strings rather than hashes: FSM_NPCSpoilSpawn passes
        /// ANIMATION_NAME_SPAWN to FishView.GetAnimTimeLenght to read a clip's length.
        /// </summary>
        public static readonly string ANIMATION_NAME_SPAWN = "Spawn";
        public static readonly string ANIMATION_NAME_ESCAPE = "Escape";
    }
}
