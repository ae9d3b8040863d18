/*
 * Drives one fish's look through an Animator: public methods set triggers, and the spawn and
 * escape methods start a coroutine that polls layer 0 until a given state hash is active, then
 * raises onStateReached with that hash. Visibility is toggled on a child root, with enabling put
 * off to the end of the frame and cancelled by any later hide. This object's box collider takes
 * its center and size from two disabled reference colliders, switched by SetColliderType. Talking
 * plays a one-shot clip through an AudioSource found or added on demand, and isTalking blocks
 * overlapping talk until StopTalk.
 */
using System;
using System.Collections;
using UnityEngine;

namespace Forge.Unity.IxraDor
{
    public class FishView : MonoBehaviour
    {
        /// <summary>
        /// Only this child is toggled by SetVisible, so the component's own object can stay active
        /// and run coroutines while the fish is hidden.
        /// </summary>
        [SerializeField]
        private GameObject visibilityRoot;

        [Header("Particles")]
        [SerializeField]
        private ParticleSystem burstParticle;
        [SerializeField]
        private ParticleSystem trailParticle;
        [SerializeField]
        private ParticleSystem starParticle;

        /// <summary>
        /// Shape templates only: Awake switches their objects off, and their center and size are
        /// copied onto this object's own BoxCollider.
        /// </summary>
        [Header("Colliders")]
        [SerializeField]
        private BoxCollider defaultColliderReference;
        [SerializeField]
        private BoxCollider poseColliderReference;

        /// <summary>
        /// Its local position offsets the pose collider center in
        /// SynchColliderWithPoseAnimationFrame.
        /// </summary>
        [Header("AnimationTransform")]
        [SerializeField]
        private Transform animationTransform;

        private AudioSource _audioSource;
        private Animator animator;

        /// <summary>
        /// Looks up an AudioSource on first use and adds one if the object has none, so callers
        /// never get null from it.
        /// </summary>
        public AudioSource AudioSource
        {
            get
            {
                if (null == _audioSource)
                {
                    _audioSource = GetComponent<AudioSource>();
                }
                if (null == _audioSource)
                {
                    _audioSource = gameObject.AddComponent<AudioSource>();
                }
                return _audioSource;
            }
        }
        
        private Fish owner;

        /// <summary>
        /// Raised with the state hash passed to WaitForState_Coroutine once the animator's layer 0
        /// enters that state.
        /// </summary>
        public event Action<int> onStateReached;

        private BoxCollider boxCollider;
        /// <summary>
        /// Cached world-space box, rebuilt by OnColliderChanged each time GetGlobalColliderBounds
        /// is called.
        /// </summary>
        private Bounds colliderBounds;

        /// <summary>
        /// Set by Talk and cleared only by StopTalk; while true, Talk(AudioClip) neither plays
        /// audio nor sets the trigger.
        /// </summary>
        private bool isTalking;

        /// <summary>
        /// Bit flags, so values combine: Burst | Star is 5 and selects the burst and star systems
        /// in SetParticleEnabled.
        /// </summary>
        public enum ParticleMask
        {
            Burst = 1 << 0,
            Trail = 1 << 1,
            Star = 1 << 2,
        }

        /// <summary>
        /// Starts hidden with all particles stopped and the default collider shape, which matches
        /// the initial colliderType of Default; the template objects are switched off so only this
        /// object's collider is active.
        /// </summary>
        private void Awake()
        {
            animator = GetComponent<Animator>();
            boxCollider = GetComponent<BoxCollider>();

            SetVisible(false);
            burstParticle.Stop();
            trailParticle.Stop();
            starParticle.Stop();

            boxCollider.center = defaultColliderReference.center;
            boxCollider.size = defaultColliderReference.size;

            defaultColliderReference.gameObject.SetActive(false);
            poseColliderReference.gameObject.SetActive(false);
        }

        private void Update()
        {

        }

        public void SetOwner(Fish fish)
        {
            owner = fish;
        }
        
        public Fish GetOwner()
        {
            return owner;
        }

        /// <summary>
        /// Both triggers are set in the same frame; the coroutine then reports through
        /// onStateReached once the float state is active, and keeps polling each frame if that
        /// state is never entered.
        /// </summary>
        public void SpawnAndFloat()
        {
            animator.SetTrigger(FSM_Constants.ANIMATOR_TRIGGER_SPAWN);
            animator.SetTrigger(FSM_Constants.ANIMATOR_TRIGGER_FLOAT);

            StartCoroutine(WaitForState_Coroutine(FSM_Constants.ANIMATOR_STATE_FLOAT));
        }

        public void SpawnAndSwim()
        {
            animator.SetTrigger(FSM_Constants.ANIMATOR_TRIGGER_SPAWN);
            animator.SetTrigger(FSM_Constants.ANIMATOR_TRIGGER_SWIM);

            StartCoroutine(WaitForState_Coroutine(FSM_Constants.ANIMATOR_STATE_SWIM));
        }

        public void SpawnAndPose()
        {
            animator.SetTrigger(FSM_Constants.ANIMATOR_TRIGGER_SPAWN);
            animator.SetTrigger(FSM_Constants.ANIMATOR_TRIGGER_RIGHT_POSE);

            StartCoroutine(WaitForState_Coroutine(FSM_Constants.ANIMATOR_STATE_RIGHT_POSE));
        }

        /// <summary>
        /// Clears a trigger that was set but not yet consumed, so it cannot fire a later
        /// transition.
        /// </summary>
        public void ResetFloatTrigger()
        {
            animator.ResetTrigger(FSM_Constants.ANIMATOR_TRIGGER_FLOAT);
        }

        public void ResetSwimTrigger()
        {
            animator.ResetTrigger(FSM_Constants.ANIMATOR_TRIGGER_SWIM);
        }

        public void ResetPoseTrigger()
        {
            animator.ResetTrigger(FSM_Constants.ANIMATOR_TRIGGER_NEUTRAL_POSE);
        }

        public void InstantFloat()
        {
            animator.SetTrigger(FSM_Constants.ANIMATOR_TRIGGER_INSTANT_FLOAT);
        }

        /// <summary>
        /// A call while a previous talk is active is dropped entirely, including its clip.
        /// </summary>
        public void Talk(AudioClip audioClip)
        {
            if (false == isTalking)
            {
                AudioSource.PlayOneShot(audioClip);
                Talk();
            }
        }

        private void Talk()
        {
            isTalking = true;
            animator.SetTrigger(FSM_Constants.ANIMATOR_TRIGGER_TALK);
        }

        /// <summary>
        /// Clears the clip and sets the proceed trigger, then releases the isTalking guard so the
        /// next Talk call can play.
        /// </summary>
        public void StopTalk()
        {
            AudioSource.Stop();
            AudioSource.clip = null;

            animator.SetTrigger(FSM_Constants.TRIGGER_PROCEED);

            isTalking = false;
        }

        /// <summary>
        /// The object is activated before SetVisible because SetVisible starts a coroutine, which
        /// Unity cannot do on an inactive object.
        /// </summary>
        public void StartARSurprise()
        {
            gameObject.SetActive(true);

            SetVisible(true);
            animator.SetTrigger(FSM_Constants.TRIGGER_AR_START);
        }

        /// <summary>
        /// SetVisible(false) runs first so any pending end-of-frame enable is stopped before the
        /// object is deactivated.
        /// </summary>
        public void StopARSurprise()
        {
            SetVisible(false);
            ToIdle();
            gameObject.SetActive(false);
        }

        public void Rotate()
        {
            animator.SetTrigger(FSM_Constants.ANIMATOR_TRIGGER_ROTATE);
        }

        public void Swim()
        {
            animator.SetTrigger(FSM_Constants.ANIMATOR_TRIGGER_SWIM);
        }

        /// <summary>
        /// Free-behaving fish play the die sound and all others, including a fish with no owner,
        /// play the grab sound, at a random pitch between 0.8 and 1.2; onStateReached fires once
        /// idle is reached.
        /// </summary>
        public void Escape()
        {
            animator.SetTrigger(FSM_Constants.ANIMATOR_TRIGGER_ESCAPE);

            AudioClipEnum audioClipEnum = owner != null && owner.GetBehaviourType() == Fish.BehaviourType.Free ? AudioClipEnum.KidsMini_FishDie : AudioClipEnum.KidsMini_FishGrab;
            float pitch = UnityEngine.Random.Range(0.8f, 1.2f);
            AudioManager.Instance.PlayAndDestroySFX(audioClipEnum, 1f, pitch);

            StartCoroutine(WaitForState_Coroutine(FSM_Constants.ANIMATOR_STATE_IDLE));
        }

        public void InstantPose()
        {
            animator.SetTrigger(FSM_Constants.ANIMATOR_TRIGGER_INSTANT_POSE);
        }

        public void ToIdle()
        {
            animator.SetTrigger(FSM_Constants.TRIGGER_PROCEED);
        }

        public void NeutralPose()
        {
            animator.SetTrigger(FSM_Constants.ANIMATOR_TRIGGER_NEUTRAL_POSE);
        }

        public void RightPose()
        {
            animator.SetTrigger(FSM_Constants.ANIMATOR_TRIGGER_RIGHT_POSE);
        }

        /// <summary>
        /// Checks the state current now on layer 0, so it stays false during a transition into the
        /// pose until that state becomes current.
        /// </summary>
        public bool IsRightPose()
        {
            return animator.GetCurrentAnimatorStateInfo(0).shortNameHash == FSM_Constants.ANIMATOR_STATE_RIGHT_POSE;
        }

        private Coroutine enableVisibilityCoroutine;

        /// <summary>
        /// Enabling waits for the end of the frame, and repeated requests share one pending
        /// coroutine; disabling cancels that request and hides at once, so true then false in one
        /// frame leaves the fish hidden.
        /// </summary>
        public void SetVisible(bool value)
        {
            if (value)
            {
                if (null == enableVisibilityCoroutine)
                {
                    enableVisibilityCoroutine = StartCoroutine(EnableVisibilityAtTheEndOfFrame_Coroutine());
                }
            }
            else
            {
                if (null != enableVisibilityCoroutine)
                {
                    StopCoroutine(enableVisibilityCoroutine);
                    enableVisibilityCoroutine = null;
                }
                visibilityRoot.SetActive(false);
            }
        }

        public void Show()
        {
            SetVisible(true);
        }

        public void Hide()
        {
            SetVisible(false);
        }

        /// <summary>
        /// Clears its handle after enabling so a later SetVisible(true) can start a new one.
        /// </summary>
        private IEnumerator EnableVisibilityAtTheEndOfFrame_Coroutine()
        {
            yield return new WaitForEndOfFrame();

            visibilityRoot.SetActive(true);
            enableVisibilityCoroutine = null;
        }

        /// <summary>
        /// Polls once per frame; several of these can run at once, each reporting its own state.
        /// </summary>
        private IEnumerator WaitForState_Coroutine(int state)
        {
            while (animator.GetCurrentAnimatorStateInfo(0).shortNameHash != state)
            {
                yield return null;
            }

            if (onStateReached != null)
            {
                onStateReached(state);
            }
        }

        /// <summary>
        /// Returns the length of the first clip, in controller order, whose name contains the given
        /// text, or 0 when none matches; a short string can match several clips, so order decides
        /// which wins.
        /// </summary>
        public float GetAnimTimeLenght(string animationName)
        {
            AnimationClip[] temp = animator.runtimeAnimatorController.animationClips;

            for (int i = 0; i < temp.Length; ++i)
            {
                if (temp[i].name.Contains(animationName))
                {
                    return temp[i].length;
                }
            }
            return 0;
        }

        /// <summary>
        /// Sets the Animator playback multiplier: 1 is normal, 0.5 half speed, 0 freezes it.
        /// </summary>
        public void ScaleAnimationsSpeed(float scale)
        {
            animator.speed = scale;
        }

        public enum ColliderType
        {
            Default = 0,
            Pose = 1,
        }

        private ColliderType colliderType = ColliderType.Default;

        /// <summary>
        /// A call with the current type does nothing; otherwise the chosen template's center and
        /// size are copied onto this object's collider. The local variable hides the field, hence
        /// this.boxCollider for the target.
        /// </summary>
        public void SetColliderType(ColliderType type)
        {
            if (colliderType != type)
            {
                BoxCollider boxCollider = null;

                switch(type)
                {
                    case ColliderType.Pose:
                        boxCollider = poseColliderReference;
                        break;
                    case ColliderType.Default:
                    default:
                        boxCollider = defaultColliderReference;
                        break;
                }

                this.boxCollider.center = boxCollider.center;
                this.boxCollider.size = boxCollider.size;

                colliderType = type;
            }
        }

        public void EnableCollider()
        {
            boxCollider.enabled = true;
        }

        public void DisableCollider()
        {
            boxCollider.enabled = false;
        }

        /// <summary>
        /// Pausing disables the Animator, halting its state machine, while coroutines waiting on a
        /// state keep polling.
        /// </summary>
        public void SetPauseEnabled(bool value)
        {
            animator.enabled = !value;
        }

        public void SetParticleEnabled(ParticleMask destinationParticleMask, bool value)
        {
            if ((destinationParticleMask & ParticleMask.Burst) != 0)
            {
                SetParticleEnabled(burstParticle, value);
            }

            if ((destinationParticleMask & ParticleMask.Trail) != 0)
            {
                SetParticleEnabled(trailParticle, value);
            }

            if ((destinationParticleMask & ParticleMask.Star) != 0)
            {
                SetParticleEnabled(starParticle, value);
            }
        }

        /// <summary>
        /// Moves only the center, to the pose template center plus the animation transform's local
        /// offset; size and colliderType are left alone, so a later SetColliderType(Pose) while
        /// already Pose does not undo it.
        /// </summary>
        public void SynchColliderWithPoseAnimationFrame()
        {
            boxCollider.center = poseColliderReference.center + animationTransform.localPosition;
        }

        #region PrivateFunctions

        private void SetParticleEnabled(ParticleSystem particle, bool value)
        {
            if (value)
            {
                particle.Play();
            }
            else
            {
                particle.Stop();
            }
        }

        private void PlaySFX(AudioClipEnum sfxValue)
        {
            AudioManager.Instance.PlayAndDestroySFX(sfxValue);
        }

        #endregion

        /// <summary>
        /// Built from localScale and position alone: center (0,1,0), scale (2,2,2) and position
        /// (5,0,0) give center (5,2,0), and size (1,1,1) gives extents (1,1,1).
        /// </summary>
        private void OnColliderChanged()
        {
            colliderBounds.center = Vector3.Scale(boxCollider.center, transform.localScale) + transform.position;
            colliderBounds.extents = Vector3.Scale(boxCollider.size, transform.localScale) * 0.5f;
        }

        public Bounds GetGlobalColliderBounds()
        {
            OnColliderChanged();
            return colliderBounds;
        }
    }
}
