using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// Handles common animator commands (movement, sounds etc.) as well as device sensors (accelerometer interactions etc.)
/// </summary>
namespace PriteVik
{
	public class MPModel3DRenderer : MonoBehaviour, IPointerClickHandler
	{
		public Animator Animator;
		public float CreatorScale;

		[SerializeField] Renderer[] _ModelRenderers;
		[SerializeField] Transform _AnimationRootTransform;
		[SerializeField] string _ModelName;
		[SerializeField] MPMeshUVSwitcher _UvSwitcher;
		[SerializeField] MPRotationHandler _ModelRotation;
		[SerializeField] AudioSource _AudioSource;
		[SerializeField] float _TotalAnimationTime = 2.5f;
		[SerializeField] float _RunAnimationSpeed = 1f;
		[SerializeField] float _MovementSpeed = 5.5f;
		[SerializeField] float _JumpAnimationInterval = 15f;
		[NonSerialized] public bool CanPerformAutomaticAnimation = true;

		readonly float _AccelerometerUpdateInterval = 0.016666668f;
		readonly float _LowPassKernelWidthInSeconds = 1f;
		float _ShakeDetectionThreshold = 2.0f;
		float _LowPassFilterFactor;
		Vector3 _LowPassValue = Vector3.zero;
		Vector3 _Acceleration;
		Vector3 _DeltaAcceleration;
		List<Action> _Animations;
		float _AnimatorDefaultSpeed;
		bool _IsRunning;
		DateTime _LastAutoAnimationTime;
		static readonly int s_RunState = Animator.StringToHash("Run");
		static readonly int s_IdleState = Animator.StringToHash("idle");
		static readonly int s_MainTex = Shader.PropertyToID("_MainTex");
		const string IdleAnimationTrigger = "idleTrigger";
		const string JumpAnimationTrigger = "jumpTrigger";
		const string LaughAnimationTrigger = "laughTrigger";
		const string RunAnimationTrigger = "runTrigger";
		const string SoundAnimationTrigger = "soundTrigger";
		/// <summary>
		/// True while the run coroutine moves the model, or while layer 0 is in any state other
		/// than idle; Run and ExecuteAnimation use it to refuse overlapping animations.
		/// </summary>
		public bool IsPerformingAnimation {
			get {
				if (_IsRunning) return true;
				return Animator.GetCurrentAnimatorStateInfo(0).shortNameHash != s_IdleState;
			}
		}

		GameObject Parent { get; set; }

		void Start()
		{
			_LastAutoAnimationTime = DateTime.Now;
			// Squaring lets Update compare against sqrMagnitude without a square root: the default
			// 2.0 becomes 4.0, so a shake counts once the deviation's length reaches 2.
			_ShakeDetectionThreshold *= _ShakeDetectionThreshold;
			_LowPassValue = Input.acceleration;
			// With a 1/60 s interval and a 1 s kernel, the factor is about 0.0167, so each Update
			// moves the smoothed value about 1.7% toward the newest reading.
			_LowPassFilterFactor = _AccelerometerUpdateInterval / _LowPassKernelWidthInSeconds;
			_AnimatorDefaultSpeed = Animator.speed;
			// Only animations whose trigger parameter the Animator has are added, and Laugh is
			// never added, so taps and timers pick only among Jump, Run and Talk.
			_Animations = new List<Action>();
			if (Animator.ContainsParam(JumpAnimationTrigger))
				_Animations.Add(Jump);
			if (Animator.ContainsParam(RunAnimationTrigger))
				_Animations.Add(Run);
			if (Animator.ContainsParam(SoundAnimationTrigger))
				_Animations.Add(Talk);
		}

		void Update()
		{
			if (Animator == null) return;
			// Every _JumpAnimationInterval seconds (15 by default) a random animation plays as if
			// tapped; Init and Reset restart this timer.
			if (DateTime.Now - _LastAutoAnimationTime > TimeSpan.FromSeconds(_JumpAnimationInterval) && CanPerformAutomaticAnimation)
			{
				_LastAutoAnimationTime = DateTime.Now;
				OnTap();
			}
			_Acceleration = Input.acceleration;
			_LowPassValue = Vector3.Lerp(_LowPassValue, _Acceleration, _LowPassFilterFactor);
			// Subtracting the slow low-pass value leaves only sudden changes, so steady tilt or
			// gravity does not trigger Jump.
			_DeltaAcceleration = _Acceleration - _LowPassValue;
			if (CanPerformAutomaticAnimation && _DeltaAcceleration.sqrMagnitude >= _ShakeDetectionThreshold)
				Jump();
		}

		public void OnPointerClick(PointerEventData eventData)
		{
			OnTap();
		}

		public void Init(GameObject parent, Texture texture, int? uvChannel)
		{
			Parent = parent;
			gameObject.name = _ModelName;
			SetTexture(texture);
			// Passing false keeps the local transform values, so the next line places the model at
			// the parent's origin.
			gameObject.transform.SetParent(parent.transform, false);
			gameObject.transform.localPosition = Vector2.zero;
			gameObject.SetActive(true);
			_LastAutoAnimationTime = DateTime.Now;
			// With no channel given, every shared material of each renderer is set to UV channel
			// 0.
			if (uvChannel != null)
				_UvSwitcher.SetUVChannelAsMain(uvChannel.Value);
			else
				foreach (Renderer renderer in _ModelRenderers)
					MPMeshUVSwitcher.SetMaterialUVChannel(renderer.sharedMaterials.ToList(), 0);
		}

		public void LocalReposition(Vector3 pos, Quaternion rot)
		{
			gameObject.transform.localPosition = pos;
			gameObject.transform.localRotation = rot;
		}

		public void Reset()
		{
			_LastAutoAnimationTime = DateTime.Now;
			gameObject.transform.localPosition = Vector3.zero;
			gameObject.transform.localRotation = new Quaternion();
			gameObject.transform.localScale = Vector3.one;
			if (Parent != null)
				gameObject.transform.SetParent(Parent.transform, false);
			_IsRunning = false;
			_AudioSource.Stop();
			_AudioSource.playOnAwake = false;
			_AudioSource.loop = false;
		}

		public void Jump()
		{
			ExecuteAnimation(JumpAnimationTrigger);
		}

		public void Run()
		{
			if (IsPerformingAnimation) return;
			if (Animator.GetCurrentAnimatorStateInfo(0).shortNameHash != s_RunState)
			{
				// Speed is raised here and restored to the value captured in Start when
				// RunCoroutine finishes.
				Animator.speed = _RunAnimationSpeed;
				StartCoroutine(RunCoroutine());
			}
		}

		public void Laugh()
		{
			ExecuteAnimation(LaughAnimationTrigger);
		}

		public void Talk()
		{
			ExecuteAnimation(SoundAnimationTrigger);
		}

		void ExecuteAnimation(string anim)
		{
			if (IsPerformingAnimation) return;
			// Triggers are not set while the Run state is active.
			if (Animator.GetCurrentAnimatorStateInfo(0).shortNameHash != s_RunState)
				Animator.SetTrigger(anim);
		}

		IEnumerator RunCoroutine()
		{
			_IsRunning = true;
			if (_ModelRotation != null) _ModelRotation.enabled = false;
			Animator.SetTrigger(RunAnimationTrigger);
			_AnimationRootTransform = transform;
			// The outbound leg lasts half the total time: with 2.5 s and speed 5.5, the model
			// covers about 1.25 × 5.5 ≈ 6.9 local units, far short of the 600-unit target.
			float currentTime = _TotalAnimationTime * 0.5f;
			float delta = 0;
			// The forward direction is turned into world space and then into the parent's space,
			// so it can be added to localPosition.
			Vector3 targetPos = _AnimationRootTransform.localPosition + _AnimationRootTransform.parent.InverseTransformDirection(_AnimationRootTransform.TransformDirection(Vector3.forward)) * 600f;
			Vector3 origPos = _AnimationRootTransform.localPosition;
			while (currentTime > 0f)
			{
				yield return new WaitForEndOfFrame();
				currentTime -= Time.deltaTime;
				delta = _MovementSpeed * Time.deltaTime;
				_AnimationRootTransform.localPosition = Vector3.MoveTowards(_AnimationRootTransform.localPosition, targetPos, delta);
			}
			// Turning 180° about the up axis makes the model face the way back before it returns.
			_AnimationRootTransform.Rotate(Vector3.up, 180);
			currentTime = _TotalAnimationTime * 0.5f;
			// MoveTowards lands exactly on the target once within one step, so this exact
			// comparison ends the loop.
			while (_AnimationRootTransform.localPosition != origPos)
			{
				yield return new WaitForEndOfFrame();
				currentTime -= Time.deltaTime;
				delta = _MovementSpeed * Time.deltaTime;
				_AnimationRootTransform.localPosition = Vector3.MoveTowards(_AnimationRootTransform.localPosition, origPos, delta);
			}
			Animator.SetTrigger(IdleAnimationTrigger);
			if (_ModelRotation != null) _ModelRotation.enabled = true;
			_IsRunning = false;
			Animator.speed = _AnimatorDefaultSpeed;
		}

		void OnTap()
		{
			if (_Animations == null || _Animations.Count == 0) return;
			// The upper bound of the integer Range is exclusive, so index runs from 0 to Count -
			// 1.
			int index = UnityEngine.Random.Range(0, _Animations.Count);
			_Animations[index]();
		}

		void SetTexture(Texture texture)
		{
			foreach (Renderer renderer in _ModelRenderers)
				renderer.sharedMaterial.SetTexture(s_MainTex, texture);
		}
	}
}
