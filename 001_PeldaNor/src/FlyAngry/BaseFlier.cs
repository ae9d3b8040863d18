/*
 * Drives a physics flier launched from a slingshot. Fire releases it into Launching, a coroutine
 * switches it to Flying a quarter second later, and from then on FixedUpdate pushes it with a
 * constant force, points it along its velocity and eases the turn animation value. Drag, swipe and
 * tap input and the collision callbacks mostly act only while Flying, and they apply forces
 * through the shared MovementHandler using the store's movement directions. A fatal crash makes
 * the body kinematic, and FixedUpdate reads that as death and dispatches FlierCrashed.
 * StartLanding instead glides the flier to a point and runs a celebration that ends in
 * FlierLanded. Start must run before Fire, because Start creates the scale values that Fire
 * reverts.
 */
using System;
using System.Collections;
using DG.Tweening;
using FluxUnity;
using UnityEngine;

namespace FlyAngry
{
  public abstract class BaseFlier : FluxBaseRenderer, IFlier
  {
    //---------------------------------------------------------------------
    // Declarations
    //---------------------------------------------------------------------

    protected enum BirdState
    {
      PowerActive = 0,
      Sitting,
      Launching,
      Flying,
      Landing,
      Landed,
      Dead
    }
    protected enum FlyingState
    {
      Idle = 0,
      Left,
      Right
    }

    public Transform LeftSlingHook;
    public Transform RightSlingHook;

    /// <summary>
    /// Objects on these layers are broken through by ProcessColision instead of ending the flight.
    /// </summary>
    public LayerMask BreakLayers;

    public ParticleSystem PSFlash;
    public ParticleSystem PSPuff;
    public ParticleSystem PSBuildingCrash;
    public ParticleSystem PSGenericCrash;

    public AudioSource VoiceSource;
    public AudioSource EffectSource;

    public Animator ModelAnimator;

    public AudioClip AbilitySound;
    public AudioClip AbilityReady;
    public System.Collections.Generic.List<AudioClip> CollisionSound;
    public AudioClip CrashSound;
    public AudioClip VictorySound;
    public AudioClip DefeatSound;
    public AudioClip SelectionSound;
    public System.Collections.Generic.List<AudioClip> Intro;

    public System.Collections.Generic.List<AudioClip> JumpSound;
    public AudioClip DizzySound;
    public AudioClip PowerSound;

    public Projector ShadowProjector;

    public abstract FlierType FlierType { get; }

    /// <summary>
    /// Defaults to PowerActive, the zero value, so until Fire runs FixedUpdate only eases _Turn
    /// toward zero.
    /// </summary>
    protected BirdState        _State;
    protected FlyAngryStore    _Store;
    protected MovementHandler  _MovementHandler;
    protected FlyingState      _FlyingState;
    protected Vector3          _LandingPosition;
    /// <summary>
    /// Set in OnDestroy so the flier unregisters from the store at most once.
    /// </summary>
    private   bool             _Uregistered;
    private   float            _speed;
    public    float            _Turn;
    public    Vector3          SlingshotAnchor;
    /// <summary>
    /// Multipliers for jump, punch, drag and gravity forces. Start creates them at 1 and Fire
    /// reverts each one before a launch.
    /// </summary>
    protected MutableValue<float> _JumpScale;
    protected MutableValue<float> _PunchScale;
    protected MutableValue<float> _DragScale;
    protected MutableValue<float> _GravityScale;
    /// <summary>
    /// OnDrag aims _Turn at TurnRatio times the scaled drag x, moving it by at most TurnSpeed per
    /// second.
    /// </summary>
    public    float              TurnRatio = 0.01f, TurnSpeed = 1.5f;
    public    bool               SwipeDownDisabled;
    public    Clock              Clock { get; private set; }
    /// <summary>
    /// While _Invunerable is set, KickDown and Punch return without effect.
    /// </summary>
    protected bool               _Invunerable, _PowerActive;
    /// <summary>
    /// Applied on every physics step while Flying and not kinematic.
    /// </summary>
    private   Vector3            _ConstantForce = new Vector3(0, 3, 100);
    /// <summary>
    /// Handle of the running dive coroutine, so a new swipe can stop the previous dive.
    /// </summary>
    private   Coroutine          _FoT;

    public bool IsPowerActive => _State == BirdState.PowerActive;
    public bool IsDead => _State == BirdState.Dead;
    public bool IsFlying => _State == BirdState.Flying;
    public MovementHandler MovementHandler => _MovementHandler;
    
    public float GravityScale => _GravityScale.Value;
    public Transform LeftHook => LeftSlingHook;

    public Transform RightHook => RightSlingHook;
    //---------------------------------------------------------------------
    // MonoBehaviour API
    //---------------------------------------------------------------------

    // Use this for initialization
    protected virtual void Start()
    {
      // The store supplies movement directions, power checks and the camera handler; registering
      // as an observer is what routes events to Refresh.
      _MovementHandler = GetComponent<MovementHandler>();
      _Store           = FluxBaseMonoBehaviourStore<FlyAngryStore>.Instance;
      _Store.RegisterObserver(this);

      LeftSlingHook.gameObject.SetActive(false);
      RightSlingHook.gameObject.SetActive(false);
      _Turn = 0f;
      // A Clock is added only if none is set yet, so running Start again does not add a second
      // component.
      if (this.Clock == null)
      {
        this.Clock = this.gameObject.AddComponent<Clock>();
      }
      this.Clock.InitalizeClock(ClockGroup.Flier);
      // Every scale starts at 1, so forces are unscaled until a power changes a scale.
      _JumpScale = new MutableValue<float>(1f);
      _PunchScale = new MutableValue<float>(1f);
      _DragScale = new MutableValue<float>(1f);
      _GravityScale = new MutableValue<float>(1f);
      ShadowProjector.enabled = true;
    }

    private void FixedUpdate()
    {
      if (_State == BirdState.Flying)
      {
        // A kinematic body while Flying means OnCrash has frozen it. Disabling the component and
        // setting Dead makes sure FlierCrashed is dispatched only once.
        if (!_MovementHandler.isKinematic)
        {
          Vector3 vel = _MovementHandler.Velocity;
          vel.y = _Store.MovementDirection.y;
          var    angle = Vector3.Angle(_Store.MovementDirection, vel);

          // The constant push (0, 3, 100) is added on every fixed step, regardless of steering.
          _MovementHandler.ApplyForce(this._ConstantForce);
          // LookAt on the flier's own position has no direction, so a zero velocity keeps the
          // current rotation.
          if (_MovementHandler.Velocity != Vector3.zero)
          {
            var target = transform.position + _MovementHandler.Velocity;
            transform.LookAt(target);
          }

          ModelAnimator.SetFloat("turn", _Turn);
          // Only eases back when not steering. For example, _Turn at 0.5 reaches 0 after about 0.5
          // seconds of physics time.
          if (_FlyingState == FlyingState.Idle)
          {
            _Turn = Mathf.MoveTowards(_Turn, 0, Time.deltaTime);
          }
        }
        else
        {
          FluxDispatcher<ABDispatcher>.Instance.Dispatch(new FlierCrashed());
          enabled = false;
          _State  = BirdState.Dead;
        }
      }
      else if (_State == BirdState.PowerActive)
      {
        // During a power, the turn value relaxes twice as fast as in free flight.
        _Turn = Mathf.MoveTowards(_Turn, 0, Time.deltaTime * 2);
        ModelAnimator.SetFloat("turn", _Turn);
      }
      else if (_State == BirdState.Landing)
      {
        // The slerp factor grows by 0.1 per second, so the glide speeds up. After about 10 seconds
        // the factor reaches 1 and the slerp lands exactly on the target.
        _speed                     += Time.fixedDeltaTime * 0.1f;
        transform.position               =  Vector3.Slerp(transform.position, _LandingPosition, _speed);
        // Within 0.1 units of the target height, the flier turns to face yaw 180. Switching to
        // Landed keeps this branch and OnLanded from running again.
        if (Mathf.Abs(transform.position.y - _LandingPosition.y) <= 0.1f)
        {
          transform.DORotate(new Vector3(0, 180, 0), 0.5f);
          _State = BirdState.Landed;
          StartCoroutine(OnLanded());
        }
      }
    }

    public virtual void Prepare()
    {
      ModelAnimator.SetTrigger("slingshot");
    }

    public virtual void Reset()
    {
      ModelAnimator.SetTrigger("Idle");
      this.Clock.Reset();
    }

    public virtual void Select()
    {
      ModelAnimator.SetTrigger("spawn");
      Play(SelectionSound);
    }

    /// <summary>
    /// Trigger colliders are ignored. On break layers, only a living BuildingPig or an intact
    /// IBreakable is broken, and anything else there is passed without a crash. Any other layer
    /// ends the flight.
    /// </summary>
    public virtual void ProcessColision(RaycastHit hit)
    {
      if (hit.collider.isTrigger) return;
      var obj = hit.collider.gameObject;
      // A dead building falls through to the IBreakable check, so a breakable parent can still be
      // hit.
      if (BreakLayers.IsInLayerMask(obj))
      {
        var building = obj.GetComponent<BuildingPig>();
        if (building != null && !building.Dead)
        {
          BreakThrough(obj);
        }
        else
        {
          var destroyable = obj.GetComponentInParent<IBreakable>();
          if (destroyable != null && !destroyable.Destroyed)
          {
            BreakThrough(obj);
          }
        }
      }
      else
      {
        // Any Spawnable in the hit object's parents is told about the crash after the flier
        // freezes.
        OnCrash(hit.point, hit.normal);

        var sp = hit.collider.gameObject.GetComponentInParent<Spawnable>();
        if (sp != null)
        {
          sp.OnBirdCrash();
        }
      }
    }

    /// <summary>
    /// Acts only while Flying. A BuildingPig is kicked along the movement direction times 1000 and
    /// calls BoostUp(true, false), which plays PSGenericCrash. An IBreakable is activated, broken
    /// and calls BoostUp(true, true), which plays PSBuildingCrash.
    /// </summary>
    public virtual void BreakThrough(GameObject gObj)
    {
      if (_State == BirdState.Flying)
      {
        var building = gObj.GetComponent<BuildingPig>();
        if (building != null)
        {
          if (building.Dead) return;
          building.Kick(_Store.MovementDirection * 1000f);

          BoostUp(true, false);
          return;
        }
        else
        {
          var destroyable = gObj.GetComponentInParent<IBreakable>();
          if (destroyable != null && !destroyable.Destroyed)
          {
            destroyable.Activate();
            destroyable.Break(transform.position, 1000);
            
            BoostUp(true, true);
          }
        }
      }
    }

    /// <summary>
    /// Acts only while Flying. Upward drag first clears velocity and then applies the raw force.
    /// Downward drag is multiplied by _DragScale. Zero y applies the raw force without a reset.
    /// </summary>
    public virtual void Drag(Vector3 force)
    {
      if (_State == BirdState.Flying)
      {
        if (force.y > 0f)
        {
          _MovementHandler.ResetVelocity();
        }
        if (force.y < 0f)
        {
          _MovementHandler.ApplyForce(force * _DragScale.Value, true);
        }
        else
          _MovementHandler.ApplyForce(force, true);
        }
    }

    /// <summary>
    /// Worked example with direction (0,0,1) and jump scale 1: force is (0,1350,1000). If the flier
    /// is falling at y velocity -20, y becomes 1350+1000=2350. The fall bonus is added after
    /// scaling, so _JumpScale does not affect it.
    /// </summary>
    protected virtual void BoostUp(bool collision, bool isBuilding)
   {
     var force = _Store.MovementDirection * 1000f;
      force.y      = 1350;
      force *= _JumpScale.Value;
      _FlyingState = FlyingState.Idle;
      if (collision)
      {
        // Random.Range with ints excludes the upper bound, so this picks crash_1 or crash_2.
        ModelAnimator.SetTrigger("crash_" + UnityEngine.Random.Range(1, 3));

        PSFlash.Play();
      }

      if (isBuilding)
      {
        PSBuildingCrash.Play();
      }
      else
      {
        PSGenericCrash.Play();
      }

      if (_MovementHandler.Velocity.y < 0)
      {
        force.y += (50 * Mathf.Abs(_MovementHandler.Velocity.y));
      }

      _MovementHandler.ApplyForce(force);
      Play(JumpSound);
    }

    /// <summary>
    /// Besides pushing the flier down, it resets turn and steering, so FixedUpdate starts
    /// straightening the model.
    /// </summary>
    protected virtual void KickDown(float forceScalar)
    {
      if (_Invunerable) return;
      _MovementHandler.ApplyForce(Vector3.down * forceScalar, true);
      _Turn = 0;
      ModelAnimator.SetTrigger("crash_bad");
      PSGenericCrash.Play();
      _FlyingState = FlyingState.Idle;
      Play(CollisionSound);
    }

    /// <summary>
    /// The push is dir times forceScalar times _PunchScale.
    /// </summary>
    public virtual void Punch(Vector3 dir, float forceScalar)
    {
      if (_Invunerable) return;
      _MovementHandler.ApplyForce(dir * forceScalar * _PunchScale.Value, true);
      _Turn = 0;
      ModelAnimator.SetTrigger("crash_bad");
      PSGenericCrash.Play();
      _FlyingState = FlyingState.Idle;
      Play(CollisionSound);
    }

    public void SetGhostMode(bool value)
    {
    }

    /// <summary>
    /// Acts only while Flying. The raw delta is scaled by 2000. For example, a delta x of 0.001
    /// becomes 2, which gives a side force of 24 along RightSideDirection and a turn target of
    /// TurnRatio times 2.
    /// </summary>
    public void OnDrag(Vector2 delta)
    {
      if (_State == BirdState.Flying)
      {
        delta *= 2000f;
        if (delta.x != 0)
        {
          _MovementHandler.ApplyForce(_Store.RightSideDirection * delta.x * 12);
        }

        // A negative x sets Right and a positive x sets Left. A zero x marks Idle, so FixedUpdate
        // eases the turn back.
        if (delta.x < 0)
        {
          _FlyingState = FlyingState.Right;
        }
        else if (delta.x > 0)
        {
          _FlyingState = FlyingState.Left;
        }
        else
        {
          _FlyingState = FlyingState.Idle;
        }
        // Limits the turn change per call to deltaTime times TurnSpeed, so a sudden large drag
        // still turns the model gradually.
        _Turn = Mathf.MoveTowards(_Turn, TurnRatio * delta.x, Time.deltaTime * TurnSpeed);

      }
    }

    /// <summary>
    /// Lets FixedUpdate ease _Turn back to zero after the finger lifts.
    /// </summary>
    public void OnDragEnd()
    {
        _FlyingState = FlyingState.Idle;
    }

    /// <summary>
    /// Making the body kinematic stops physics, and FixedUpdate turns that into Dead if the state
    /// is Flying. The flier is then set 5 units against the surface normal, facing into the
    /// surface.
    /// </summary>
    public virtual void OnCrash(Vector3 pos, Vector3 normal)
    {
      _MovementHandler.isKinematic = true;
      ModelAnimator.SetTrigger("crash_fatal");
      PSGenericCrash.Play();

      var rot    = this.transform.eulerAngles.y;
      transform.position = pos + normal * -5f;
      transform.forward  = normal * -1f;

      // If facing the surface swings the yaw by more than 90 degrees, the old yaw is restored. For
      // example, an old yaw of 10 and a new yaw of 170 differ by 160, so yaw goes back to 10 while
      // the new pitch and roll stay.
      if (Mathf.Abs(Mathf.Abs(rot) - Mathf.Abs(transform.eulerAngles.y)) > 90)
      {
        var newRot = transform.eulerAngles;
        newRot.y = rot;
      
        transform.eulerAngles = newRot;
      }

      Play(CrashSound);
    }

    //---------------------------------------------------------------------
    // Member methods - Public
    //---------------------------------------------------------------------

    public virtual void Fire(Vector3 direction, float power)
    {
      // Scales are reverted before launch so that a scale changed during the previous flight does
      // not carry over.
      _JumpScale.Revert();
      _PunchScale.Revert();
      _DragScale.Revert();
      _GravityScale.Revert();
      
      var collider = gameObject.GetComponent<Collider>();
      if(collider != null)
      {
        collider.enabled = true;
      }
      ShadowProjector.enabled = false;
      _Invunerable                 = false;
      // Detaches from the sling parent so its movement no longer drags the flier along.
      transform.parent             = null;
      _MovementHandler.isKinematic = false;
      // Launching ignores drag, swipes, collisions and triggers until StartNormalization switches
      // to Flying.
      _State                       = BirdState.Launching;
      var force = direction * power;
      _MovementHandler.ApplyForce(force);
      _Turn = 0;
      ModelAnimator.SetTrigger("launch");

      _Store.CamHandler.TrackObject(transform);
      FluxDispatcher<ABDispatcher>.Instance.Dispatch(new SlingshotFired()
                                   {
                                           Flier = this
                                   }
                                  );
      Play(JumpSound);
      // Normalization stays off for 2.5 seconds after launch, 0.25 plus 2.25, and the coroutine
      // then turns it back on.
      _MovementHandler.NormalizationForce = false;
      StartCoroutine(StartNormalization());
    }

    IEnumerator StartNormalization()
    {
      yield return new WaitForSeconds(0.25f);
      _State = BirdState.Flying;
      yield return new WaitForSeconds(2.25f);
      _MovementHandler.NormalizationForce = true;
    }

    /// <summary>
    /// Only a dead flier removes itself when the slingshot reloads. A living one ignores the event.
    /// </summary>
    public override void Refresh(IFluxEvent refreshEvent)
    {
      if (refreshEvent is ReloadSlingshotEvent && _State == BirdState.Dead)
      {
        Destroy(gameObject);
      }
    }

    /// <summary>
    /// Acts only while Flying. A collectable starts its magnet toward the flier and nothing else is
    /// checked. A PigChoppaControler counts only once, because its Hit flag is set even when
    /// invulnerability makes KickDown do nothing.
    /// </summary>
    void OnTriggerEnter(Collider other)
    {
      if (_State == BirdState.Flying)
      {
        var magnet = other.gameObject.GetComponent<ICollectable>();
        if (magnet != null)
        {
          magnet.StartMagnet(transform);
          return;
        }

        var saw = other.gameObject.GetComponent<PigChoppaControler>();
        if (saw != null && !saw.Hit)
        {
          saw.Hit = true;
          KickDown(2000f);
          PSGenericCrash.Play();
        }
      }
    }
    
    /// <summary>
    /// Making the body kinematic keeps physics from fighting the glide. Because the state becomes
    /// Landing, FixedUpdate does not treat the kinematic body as a crash.
    /// </summary>
    public void StartLanding(Vector3 position)
    {
      _MovementHandler.isKinematic = true;
      _LandingPosition = position;
      _State = BirdState.Landing;
      ShadowProjector.enabled = true;
    }

    public void Celebrate()
    {
      ModelAnimator.SetTrigger("Idle");
      ModelAnimator.SetTrigger("celebration");
      Play(VictorySound);
    }

    public void SetIdle()
    {
      ModelAnimator.SetTrigger("Idle");
    }

    /// <summary>
    /// Animates the landing and celebration, then dispatches FlierLanded about 4 seconds later (1 +
    /// 2 + 1).
    /// </summary>
    protected IEnumerator OnLanded()
    {
      ModelAnimator.SetTrigger("crash_2");
      yield return new WaitForSeconds(1f);
      ModelAnimator.SetTrigger("Idle");
      ModelAnimator.SetTrigger("celebration");
      yield return new WaitForSeconds(2f);
      Play(VictorySound);
      yield return new WaitForSeconds(1f);
      FluxDispatcher<ABDispatcher>.Instance.Dispatch(new FlierLanded());
    }

    public virtual void Kick()
    {
      KickDown(2500);
    }

    public virtual void OnDoubleTap()
    {
    }

    /// <summary>
    /// A dive works only while Flying and at most once per second of flier clock. The dive depth is
    /// found by a downward raycast within 300 units.
    /// </summary>
    public void OnSwipeDown()
    {
      if (SwipeDownDisabled)
        return;
      // _LastSwipe starts at 0, so the first dive needs the clock past 1 second.
      if (_State == BirdState.Flying && this.Clock.ClockTime - _LastSwipe > 1)
      {
        ModelAnimator.SetTrigger("dive");
        _LastSwipe = this.Clock.ClockTime;
        // A running dive is stopped, and the camera speed, gravity and vertical lock it changed
        // are restored before the new dive.
        if(_FoT != null)
        {
          StopCoroutine(_FoT);
          _Store.CamHandler._Follower.MaxSpeed = 200f;
          _MovementHandler.UseGravity = true;
          _Store.CamHandler.ToggleVerticalLock(false);
        }
        var y = transform.position.y;
        var fy = 0f;
        RaycastHit hit;
        // The floor target is 10 units above the hit. With no hit it stays 0.
        if(Physics.Raycast(transform.position, Vector3.down, out hit, 300f))
        {
          fy = hit.point.y + 10f;
        }
        // The dive is capped at 60 units. For example, from y 80 over ground at 20 the floor is
        // 30, 80-60 is below 30, so the dive is 50 and ends at 30. From y 100 the dive is 60.
        if (y - 60 < fy)
        {
          y -= fy;
        }
        else
        {
          y = 60f;
        }
        // At or below the floor target the distance is not positive, so no dive starts.
        if(y > 0)
        {
          _FoT = StartCoroutine(MoveOvertime(-y, 0.25f, true));
        }
      }
    }

    /// <summary>
    /// Flier clock time of the last accepted dive.
    /// </summary>
    private float _LastSwipe;

    /// <summary>
    /// Lerps one coordinate toward its current value plus value, with a factor that grows every
    /// fixed step. The factor reaches 1 eventually, which forces an exact arrival. Gravity is off
    /// and the camera follower is slowed for the duration.
    /// </summary>
    private IEnumerator MoveOvertime(float value, float speed, bool vertical)
    {
      // When diving is disabled at the start, the coroutine exits before touching gravity or the
      // camera.
      if (SwipeDownDisabled)
        yield break;
      float tValue;
      float coordVal;
      if (vertical)
      {
        tValue = transform.position.y + value;
        coordVal = transform.position.y;
      }
      else
      {
        tValue = transform.position.x + value;
        coordVal = transform.position.x;
      }

      var dT = 0f;
      _MovementHandler.UseGravity = false;
      _Store.CamHandler._Follower._SpeedScale = 10.1f;
      _Store.CamHandler._Follower.MaxSpeed = 50f;
      // Truncating to int ends the loop once both values share a whole part. For example, 30.7 and
      // 30.2 both give 30.
      while ((int)coordVal != (int)tValue)
      {
        // If diving becomes disabled mid-move, gravity and the camera are restored without the
        // final upward push.
        if (SwipeDownDisabled)
        {
          _Store.CamHandler._Follower.MaxSpeed = 200f;
          _MovementHandler.UseGravity = true;
          _Store.CamHandler.ToggleVerticalLock(false);
          yield break;
        }
        dT += this.Clock.DeltaTime * speed;
        coordVal = Mathf.Lerp(coordVal, tValue, dT);
        if (vertical)
        {
          _MovementHandler.OverrideVerticality(coordVal);
        }
        else
        {
          _MovementHandler.OverrideHorizontality(coordVal);
        }
        yield return new WaitForFixedUpdate();
      }

      // A small upward push at the end of a normal finish.
      _MovementHandler.ApplyForce(Vector3.up * 200f);
      _Store.CamHandler._Follower.MaxSpeed = 200f;
      _MovementHandler.UseGravity = true;
      _Store.CamHandler.ToggleVerticalLock(false);
    }

    /// <summary>
    /// Picks a random clip when there are several, since the int Random.Range excludes Count. Null
    /// or empty lists play nothing.
    /// </summary>
    protected void Play(System.Collections.Generic.List<AudioClip> aList)
    {
      if (aList == null || aList.Count == 0) return;
      if (aList.Count > 1)
        Play(aList[UnityEngine.Random.Range(0, aList.Count)]);
      else
        Play(aList[0]);
    }

    /// <summary>
    /// A clip requested while the voice source is busy is dropped, not queued.
    /// </summary>
    protected void Play(AudioClip aClip)
    {
      if (aClip == null) return;
      if (VoiceSource == null) return;
      // Voice lines never interrupt each other.
      if (VoiceSource.isPlaying) return;
      VoiceSource.clip = aClip;
      VoiceSource.Play();
    }

    protected void PlayEffect(AudioClip aClip)
    {
      if (aClip == null) return;
      if (EffectSource == null) return;
      if (EffectSource.isPlaying) return;
      EffectSource.clip = aClip;
      EffectSource.Play();
    }

    //---------------------------------------------------------------------
    // Event handlers
    //---------------------------------------------------------------------

    void OnDestroy()
    {
      // The store can be null if Start never ran.
      if (!_Uregistered)
      {
        _Uregistered = true;
        if (_Store != null)
          _Store.UnregisterObserver(this);
      }
    }
  }
}
