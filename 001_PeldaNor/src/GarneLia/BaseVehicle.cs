/*
 * Shared vehicle behaviour: a state machine in _State driven by Unity physics callbacks, plus
 * fuel, boosting and collision outcomes. InitializeVehicle must run first, since it sets Stats,
 * the rigidbody and the store; Fire then moves Idle to Racing and hands the path to the Driver.
 * While racing, collisions go to ProcessColision, and triggers feed either fuel pickups or
 * ITrigger hazards. Hit, OnLostControl and OnNotEnoughSpeed move to PreCrash with gravity on, and
 * the next impulse above 1 makes OnCrash set Crashed. Reset returns to Idle, kinematic, with full
 * fuel.
 */
using UnityEngine;

namespace GarneLia
{
    public abstract class BaseVehicle : GameActor, IVehicle, ISpawnable
    {
        public abstract VehicleType VehicleType
        {
            get;
        }
        #region Audio
        public AudioSource EffectSource;
        #endregion

        public bool HasCrashed
        {
            get { return _State == VehicleState.Crashed; }
        }

        public bool IsRacing
        {
            get { return _State == VehicleState.Racing; }
        }

        public bool LostControl
        {
            get { return _State == VehicleState.PreCrash; }
        }

        public float Fuel { get; protected set; }
        public float FuelPercentage
        {
            // Fraction of MaxFuel left, for example 25 of 100 gives 0.25. It needs Stats set by
            // InitializeVehicle.
            get { return Fuel / Stats.MaxFuel; }
        }

        public bool IsBoosting
        {
            get { return Driver.IsBoosting; }
        }

        public bool CanBoost
        {
            // True only while racing with fuel left and no boost already running.
            get { return !Driver.IsBoosting && Fuel > 0 && this._State == VehicleState.Racing; }
        }

        public VehicleStats Stats { get; protected set; }

        public VehicleDriver Driver;

        public ParticleSystem ExplosionFX;

        public AudioClip CrashAudio;
        public AudioClip MetalScratchAudio;
        public AudioClip HardCollisionAudio;
        /// <summary>
        /// Current lifecycle state; the boolean properties above and every collision and trigger
        /// handler read it.
        /// </summary>
        protected VehicleState _State;
        protected CRGameStore _Store;
        protected Rigidbody _Rigidbody;

        protected virtual void Start()
        {

        }

        #region Interface - IVehicle

        public Rigidbody Body
        {
            get { return _Rigidbody; }
        }

        public VehicleState State
        {
            get { return this._State; }
        }

        public virtual void InitializeVehicle(VehicleStats stats)
        {
            Stats = stats;
            Driver.Acceleration = stats.Acceleration;
            Driver.BaseSpeed = stats.BaseSpeed;

            Fuel = stats.MaxFuel;
            _Rigidbody = gameObject.GetComponent<Rigidbody>();
            _Rigidbody.isKinematic = false;

            _Store = FluxUnity.FluxBaseMonoBehaviourStore<CRGameStore>.Instance;

            _State = VehicleState.Idle;
        }

        /// <summary>
        /// Returns the vehicle to Idle: it freezes the body, refills fuel, stops the explosion,
        /// optionally snaps position and heading to the waypoint, and resets the Driver. A null
        /// waypoint leaves it where it is.
        /// </summary>
        public virtual void Reset(WaypointNode wp = null)
        {
            _Rigidbody.isKinematic = true;
            _Rigidbody.velocity = Vector3.zero;
            _Rigidbody.angularVelocity = Vector3.zero;

            Fuel = Stats.MaxFuel;
            if (ExplosionFX != null)
            {
                ExplosionFX.Stop();
            }

            if (wp != null)
            {
                this.transform.position = wp.transform.position;
                this.transform.forward = wp.transform.forward;
            }

            Driver.Reset();
            _State = VehicleState.Idle;
        }

        /// <summary>
        /// Resolves a collision while this vehicle is racing. Road blocks crash it at once. Another
        /// racing vehicle is compared on Stats.Strength, and the weaker one, or both when equal, is
        /// hit with AlwaysCrash. A vehicle that is not racing only causes the scratch sound.
        /// </summary>
        public virtual void ProcessColision(GameObject other)
        {
            if (this.gameObject == other)
            {
                Debug.LogError("WTF, im hitting myself?!");
                return;
            }

            IRoadBlock rb = other.GetComponent<IRoadBlock>();
            if (rb != null)
            {
                // OnLostControl sets PreCrash first, which OnCrash requires before it moves to
                // Crashed.
                OnLostControl();
                OnCrash();
                return;
            }

            IVehicle vObj = other.GetComponent<IVehicle>();
            if (vObj != null)
            {
                PlayAudio(MetalScratchAudio);
                if (vObj.IsRacing)
                {
                    if (vObj.Stats.Strength > this.Stats.Strength)
                    {
                        Debug.LogError("Oh noes he is stronger than me");
                        // forceDir points from this vehicle toward the other, so a positive
                        // multiple pushes toward it and a negative one pushes away.
                        Vector3 forceDir = (other.transform.position - this.transform.position).normalized;

                        // Smaller z means this vehicle is behind the other along the track, and it
                        // takes a 5000 push. Otherwise it takes a 1000 push the opposite way.
                        if (this.transform.position.z < other.transform.position.z)
                        {
                            Hit(HitForceType.AlwaysCrash, forceDir * 5000);
                        }
                        else
                        {
                            Hit(HitForceType.AlwaysCrash, -forceDir * 1000);
                        }
                    }
                    else if (vObj.Stats.Strength < this.Stats.Strength)
                    {
                        Debug.LogError("Oh yes, I eat punny cars for lunch");

                        Vector3 forceDir = (other.transform.position - this.transform.position).normalized;

                        if (this.transform.position.z < other.transform.position.z)
                        {
                            Debug.LogError("Oi?");
                            vObj.Hit(HitForceType.AlwaysCrash, forceDir * 5000);
                        }
                        else
                        {
                            vObj.Hit(HitForceType.AlwaysCrash, -forceDir * 1000);
                        }
                    }
                    else
                    {
                        Debug.LogError("Oh shit...");

                        // With equal strength both crash. If this vehicle is behind, the one ahead
                        // takes 5000 along forceDir and this one takes 1000 against it. Otherwise
                        // this one takes 5000 toward the other, and the other takes 5000 toward
                        // this one.
                        if (this.transform.position.z < other.transform.position.z)
                        {
                            Vector3 forceDir = (other.transform.position - this.transform.position).normalized;
                            vObj.Hit(HitForceType.AlwaysCrash, forceDir * 5000);
                            Hit(HitForceType.AlwaysCrash, -forceDir * 1000);
                        }
                        else
                        {
                            Vector3 forceDir = (other.transform.position - this.transform.position).normalized;
                            Hit(HitForceType.AlwaysCrash, forceDir * 5000);
                            vObj.Hit(HitForceType.AlwaysCrash, -forceDir * 5000);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Sends the vehicle into PreCrash with gravity on, a forward push of 50 squared (2500) and
        /// 100 upward.
        /// </summary>
        public virtual void OnLostControl()
        {
            Debug.LogError("Lost Control");
            _State = VehicleState.PreCrash;
            _Rigidbody.useGravity = true;

            float RocketPower = 50f;
            _Rigidbody.AddForce(this.transform.forward * RocketPower * RocketPower);
            _Rigidbody.AddForce(this.transform.up * 100);
        }

        /// <summary>
        /// The same PreCrash transition as losing control, but with a 1500 forward push and no
        /// lift.
        /// </summary>
        public virtual void OnNotEnoughSpeed()
        {
            Debug.LogError("OnNotEnoughSpeed");
            _State = VehicleState.PreCrash;
            _Rigidbody.useGravity = true;
            _Rigidbody.AddForce(this.transform.forward * 1500);
        }

        /// <summary>
        /// Starts racing on the path: the body becomes non-kinematic with gravity off, the state
        /// becomes Racing and the Driver starts. A null rigidbody is skipped.
        /// </summary>
        public virtual void Fire(WaypointPath path)
        {
            if (_Rigidbody != null)
            {
                _Rigidbody.isKinematic = false;
                _Rigidbody.useGravity = false;
            }
            _State = VehicleState.Racing;
            Driver.StartDriver(path);
        }


        /// <summary>
        /// Moves PreCrash to Crashed with sound and explosion. In any other state it does nothing,
        /// so repeated calls crash only once.
        /// </summary>
        protected virtual void OnCrash()
        {
            if (_State == VehicleState.PreCrash)
            {
                _State = VehicleState.Crashed;
                PlayAudio(CrashAudio);
                ExplosionFX.Play();
                Debug.LogError("Boom " + this.gameObject.name);
            }
        }

        /// <summary>
        /// A racing vehicle resolves the contact by game rules. Otherwise the squared impulse
        /// magnitude decides: above 1 it finishes a PreCrash, and above 50 it plays the hard-hit
        /// sound on a crashed vehicle. An impulse of (0,2,0) gives 4, enough to crash but too
        /// little for the sound.
        /// </summary>
        private void OnCollisionEnter(Collision col)
        {
            if (_State == VehicleState.Racing)
            {
                ProcessColision(col.gameObject);
            }
            else
            {
                var tmag = col.impulse.sqrMagnitude;
                if (_State == VehicleState.PreCrash && tmag > 1)
                {
                    OnCrash();
                }
                else if (_State == VehicleState.Crashed && tmag > 50)
                {
                    PlayAudio(HardCollisionAudio);
                }
            }
        }

        public virtual void OnWaypointReached(WaypointNode newWaypoint)
        {

        }

        /// <summary>
        /// AlwaysCrash always crashes and MayCrash crashes on a coin flip. Any kind also crashes
        /// when the Driver can switch to neither lane; otherwise the vehicle dodges by changing
        /// lane.
        /// </summary>
        public virtual void Hit(HitForceType hType, Vector3 forceDir)
        {
            bool crashCar = hType == HitForceType.AlwaysCrash;
            if (!crashCar)
            {
                if (hType == HitForceType.MayCrash)
                {
                    if (Random.Range(0f, 1f) > 0.5f)
                    {
                        crashCar = true;
                    }
                }
            }

            if (!crashCar && !Driver.CanSwitchLeft() && !Driver.CanSwitchRight())
            {
                crashCar = true;
            }

            if (crashCar)
            {
                _State = VehicleState.PreCrash;
                _Rigidbody.isKinematic = false;
                _Rigidbody.useGravity = true;
                // The forward force grows with the square of speed, for example speed 40 gives
                // 1600 along the heading.
                _Rigidbody.AddForce(this.transform.forward * Driver.CurrentSpeed * Driver.CurrentSpeed);

                // The impact force is applied at a point shifted up to one unit in x and y, which
                // generally adds torque.
                Vector2 randomVec = Random.insideUnitCircle;
                Vector3 forcePos = this.transform.position;
                forcePos.x = this.transform.position.x + randomVec.x;
                forcePos.y = this.transform.position.y + randomVec.y;

                _Rigidbody.AddForceAtPosition(forceDir, forcePos);
            }
            else
            {
                // Goes left on a coin flip when allowed, else right when allowed. The last branch
                // runs only when right is blocked, and since a dodge needs a free lane, left is
                // then free.
                if(Random.Range(0f,1f) > 0.5f && Driver.CanSwitchLeft())
                {
                    Driver.SwitchLeft();
                }
                else if(Driver.CanSwitchRight())
                {
                    Driver.SwitchRight();
                }
                else
                {
                    Driver.SwitchLeft();
                }
            }
        }

        public virtual void UpdateFuel()
        {

        }

        #endregion
        #region OverlayCollider
        /// <summary>
        /// Only while racing. A collectable refuels by 35% of MaxFuel, clamped, so 80 of 100
        /// becomes 100 rather than 115. Any other ITrigger receives this vehicle and its game
        /// object.
        /// </summary>
        private void OnTriggerEnter(Collider other)
        {
            if (_State == VehicleState.Racing)
            {
                var collectable = other.gameObject.GetComponent<ICollectable>();
                if (collectable != null)
                {
                    Fuel = Mathf.Clamp(Fuel + (Stats.MaxFuel * 0.35f), 0, Stats.MaxFuel);
                    collectable.Activate();
                    Debug.LogError("Fuel is now: " + Fuel);
                }
                else
                {
                    var triggerObject = other.gameObject.GetComponent<ITrigger>();
                    if(triggerObject != null)
                    {
                        triggerObject.Trigger(this, gameObject);
                    }
                }
            }
        }

        public virtual void ReachedFinishLine()
        {
            _State = VehicleState.Parked;

            FluxUnity.FluxDispatcher<CRDispatcher>.Instance.Dispatch(new CRVehicleReachedEnd());
        }

        /// <summary>
        /// The boost event is dispatched for any racing, non-boosting double tap, but the Driver
        /// boosts only with fuel left.
        /// </summary>
        public virtual void OnDoubleTap()
        {
            if (this._State == VehicleState.Racing && !Driver.IsBoosting)
            {
                FluxUnity.FluxDispatcher<CRDispatcher>.Instance.Dispatch(new BoostUsedEvent());
                if (Fuel > 0)
                {
                    Driver.Boost();
                }
            }
        }
        #endregion

        /// <summary>
        /// Replaces any clip already playing, unlike PlayEffect.
        /// </summary>
        protected void PlayAudio(AudioClip clip)
        {
            if (EffectSource != null && clip != null)
            {
                this.EffectSource.clip = clip;
                this.EffectSource.Play();
            }
        }

        /// <summary>
        /// Plays only when EffectSource is idle, so an ongoing effect is not cut off. A null clip
        /// or source does nothing.
        /// </summary>
        protected void PlayEffect(AudioClip aClip)
        {
            if (aClip == null)
            {
                return;
            }

            if (EffectSource == null)
            {
                return;
            }

            if (EffectSource.isPlaying)
            {
                return;
            }

            EffectSource.clip = aClip;
            EffectSource.Play();
        }

        #region Interface - ISpawnable

        public GameObject GameObject { get; private set; }

        public bool SelfDespawn { get; private set; }

        public Bounds Bounds { get; set; }

        public virtual void OnRecycled()
        {

        }

        public virtual void OnSpawned()
        {

        }

        #endregion
    }
}
