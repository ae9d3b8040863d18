/*
 * Custom physics for a flier. Each FixedUpdate starts from the transform position, sums the forces
 * and gravity, and advances position and velocity one step with fourth-order Runge–Kutta. The
 * result then gets one-shot axis overrides, x damping, velocity clamps, a soft ceiling,
 * stable-height easing and x bounds. Before the transform moves, rays are cast along the velocity
 * from the transform and four helper points, and each hit goes to the owning BaseFlier; if that
 * sets isKinematic, the object snaps to the hit point. Forces added with ApplyForce last one step,
 * and StartBoost/EndBoost swap the velocity for one second with gravity off.
 */
using System.Collections.Generic;
using FluxUnity;
using UnityEngine;

namespace FlyAngry
{
    public class MovementHandler : MonoBehaviour
    {
        #region static
        /// <summary>
        /// Scaled by the store's GravityModifier and the bird's GravityScale each time acceleration
        /// is evaluated.
        /// </summary>
        static Vector3 Gravity = new Vector3(0, -4, 0);
        #endregion

        #region public
        public bool UseGravity;
        public bool isKinematic;
        public LayerMask CollisionLayer;
        /// <summary>
        /// NerfAAGunControler reads this to lead its shots at the bird.
        /// </summary>
        public Vector3 Velocity
        {
            get { return _CurrentState.Velocity; }
        }
        public bool NormalizationForce;
        public Vector3 MaxVelocity;
        public float MaxHeight;
        public float MaxWidth;
        public float Speed { get; private set; }

        private MovementState _CurrentState;
        private Vector3 _Force;
        private BaseFlier _OwnerBird;

        // transform Helpers for Collision detection...
        public List<Transform> ColliderHelpers;

        // stable height
        private bool _StablelizeHeight;
        public float StableHeight;
        public float StablezingSpeed;
        public bool HorizonalMovementLimited;
        /// <summary>
        /// A value of 0 means no override; Integrate applies a nonzero value once and resets it to
        /// 0.
        /// </summary>
        private float _YOverride;
        private float _XOverride;
        /// <summary>
        /// Saved when a boost starts and restored by EndBoost.
        /// </summary>
        private Vector3 _VelBeforeBoost;
        private bool _IsBoosting;
        private UnityEngine.Events.UnityAction _OnBoostEnd;

        #endregion

        #region properties
        public float Mass = 1f;
        public float InverseMass { get { if (Mass == 0) return 0; return 1 / Mass; } }
        #endregion

        #region unitycallback
        // Use this for initialization
        void Start()
        {
            // A non-positive mass is forced to 1, which keeps the division in
            // IntegrateAcceleration finite.
            if (Mass <= 0)
            {
                Mass = 1;
            }
            _CurrentState = new MovementState();
            Speed = 0;
            _OwnerBird = GetComponent<BaseFlier>();
            // Helpers are the transform itself plus four children 1.2 units out, each rotated 90°
            // about z; for an unrotated transform they sit at (0,1.2,0), (-1.2,0,0), (0,-1.2,0)
            // and (1.2,0,0). The pivot's z offset cancels because the rotation is about z.
            ColliderHelpers = new List<Transform>();
            ColliderHelpers.Add(transform);

            Vector3 pos = transform.up * 1.2f;
            for (int i = 0; i < 4; i++)
            {
                GameObject go = new GameObject();
                go.transform.SetParent(transform);
                go.transform.localPosition = pos;
                ColliderHelpers.Add(go.transform);
                pos = RotatePointAroundPivot(pos, Vector3.forward, new Vector3(0, 0, 90));
            }
            NormalizationForce = false;
        }

        void FixedUpdate()
        {
            // When kinematic, there is no integration and the transform is left as it is.
            if (isKinematic)
                return;
            // Each step starts from the transform, so moves made to the transform from elsewhere
            // are kept.
            _CurrentState.Position = transform.position;
            _CurrentState = Integrate(_CurrentState);
            Speed = _CurrentState.Velocity.magnitude;
            // Forces apply for one step only, so callers must call ApplyForce again each step.
            _Force = Vector3.zero;

            if (_CurrentState.Position != transform.position)
            {
                for (int i = 0; i < ColliderHelpers.Count; i++)
                {
                    RaycastHit info;
                    if (GetHit(_CurrentState, ColliderHelpers[i].position, out info))
                    {
                        _OwnerBird.ProcessColision(info);
                        // ProcessColision may make the body kinematic; it then snaps to the hit
                        // point and the remaining helpers are not checked.
                        if (isKinematic)
                        {
                            transform.position = info.point;
                            return;
                        }
                    }
                }
            }
            // Without a kinematic stop, the integrated position is committed even when hits were
            // reported.
            transform.position = _CurrentState.Position;

        }
        #endregion

        private static Vector3 RotatePointAroundPivot(Vector3 point, Vector3 pivot, Vector3 angles)
        {
            return Quaternion.Euler(angles) * (point - pivot) + pivot;
        }

        private bool GetHit(MovementState state, Vector3 tPos, out RaycastHit hit)
        {
            // The ray runs along the new velocity from the helper point, with a length equal to
            // the helper's distance from the integrated position.
            float maxDis = Vector3.Distance(state.Position, tPos);
            Vector3 rayVector = state.Velocity.normalized;
            Debug.DrawLine(tPos, tPos + rayVector * 100, Color.white);
            if (Physics.Raycast(new Ray(tPos, rayVector), out hit, maxDis, (int)CollisionLayer))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Same test as the private overload, but it reads the current state instead of a passed
        /// one.
        /// </summary>
        public bool GetHit(Vector3 tPos, out RaycastHit hit)
        {
            float maxDis = Vector3.Distance(_CurrentState.Position, tPos);
            Vector3 rayVector = _CurrentState.Velocity.normalized;
            if (Physics.Raycast(new Ray(tPos, rayVector), out hit, maxDis, (int)CollisionLayer))
            {

                return true;
            }
            return false;
        }

        public void OverrideVerticality(float y)
        {
            // Values of 5 or less are ignored, and a y override also needs the component enabled;
            // either takes effect on the next Integrate only.
            if (y > 5f && this.enabled)
                _YOverride = y;
        }

        public void OverrideHorizontality(float x)
        {
            if (x > 5f)
                _XOverride = x;
        }

        public void OverridePosition(Vector3 pos)
        {
            _CurrentState.Position = pos;
            // FixedUpdate starts each step from the transform, so the override is set there too.
            transform.position = pos;
        }

        public void StartBoost(float boost, UnityEngine.Events.UnityAction onBoostEnd)
        {
            // A call during an active boost is ignored, so the boost is not extended.
            if (_IsBoosting) return;
            _OnBoostEnd = onBoostEnd;
            UseGravity = false;
            _IsBoosting = true;
            FlyAngryStore.Instance.CamHandler._Follower._SpeedScale = 2.5f;
            // x and y velocity are zeroed first, so the boost acts along z only. For example,
            // velocity (3,-2,40) with boost 60 becomes (0,0,40) and then (0,0,100), and EndBoost
            // restores (0,0,40). With zero z velocity, normalized is zero and no boost is added.
            _CurrentState.Velocity.y = _CurrentState.Velocity.x = 0f;
            _VelBeforeBoost = _CurrentState.Velocity;
            _CurrentState.Velocity += _CurrentState.Velocity.normalized * boost;
            // EndBoost is invoked by name one second later.
            Invoke("EndBoost", 1f);
        }

        void EndBoost()
        {
            // The callback runs before gravity and the saved velocity are restored.
            if (_OnBoostEnd != null)
                _OnBoostEnd();
            _OnBoostEnd = null;
            UseGravity = true;
            _IsBoosting = false;
            _CurrentState.Velocity = _VelBeforeBoost;
        }

        /// <summary>
        /// Applies a force to the object using F=ma
        /// </summary>
        /// <param name="force"></param>
        public void ApplyForce(Vector3 force, bool kick = false)
        {
            // Forces are dropped while boosting. A kick lifts the downward force cap in
            // IntegrateAcceleration for 5 seconds of the owner's clock.
            if (!_IsBoosting)
            {
                if (kick)
                {
                    _Kicked = true;
                    _KickTime = _OwnerBird.Clock.ClockTime;
                }
                _Force += force;
            }
        }

        public void ResetVelocity()
        {
            // Only vertical velocity is cleared.
            _CurrentState.Velocity.y = 0;
        }

        public void ResetPosition()
        {
            // Resyncs with the transform and drops a pending y override; the x override is kept.
            _CurrentState.Position = transform.position;
            _YOverride = 0f;
        }

        class MovementState
        {
            public Vector3 Position;
            public Vector3 Velocity;
        };

        class Derivative
        {
            public Vector3 DeltaPosition;
            public Vector3 DeltaVelocity;
        };

        /// <summary>
        /// RK4: derivatives at offsets 0, dt/2, dt/2 and dt, combined with weights 1,2,2,1 divided
        /// by 6. Timing comes from the owner's Clock, not from Unity time.
        /// </summary>
        MovementState Integrate(MovementState state)
        {
            MovementState nState = new MovementState();

            float time = _OwnerBird.Clock.ClockTime;
            float dt = _OwnerBird.Clock.FixedDeltaTime;

            Derivative a = Evaluate(state, new Derivative(), time, 0);
            Derivative b = Evaluate(state, a, time, dt * 0.5f);
            Derivative c = Evaluate(state, b, time, dt * 0.5f);
            Derivative d = Evaluate(state, c, time, dt);

            Vector3 dposdt = 1.0f / 6.0f * (a.DeltaPosition + 2.0f * (b.DeltaPosition + c.DeltaPosition) + d.DeltaPosition);
            Vector3 dveldt = 1.0f / 6.0f * (a.DeltaVelocity + 2.0f * (b.DeltaVelocity + c.DeltaVelocity) + d.DeltaVelocity);

            nState.Position = state.Position + dposdt * dt;
            nState.Velocity = state.Velocity + dveldt * dt;

            // Each override pins its axis position and zeroes that velocity component for this
            // step.
            if (_YOverride != 0)
            {
                nState.Position.y = _YOverride;
                nState.Velocity.y = 0;
            }
            _YOverride = 0;
            if (_XOverride != 0)
            {
                nState.Position.x = _XOverride;
                nState.Velocity.x = 0;
            }
            _XOverride = 0;

            // With mouse button 0 up, 10% of x velocity is removed each step, e.g. 20 → 18 → 16.2.
            if (!Input.GetMouseButton(0) && NormalizationForce)
            {
                //normization force
                if (nState.Velocity.x > 0)
                {
                    nState.Velocity.x -= Mathf.Abs(nState.Velocity.x * 0.1f);
                    if (nState.Velocity.x < 0)
                        nState.Velocity.x = 0;
                }
                else if (nState.Velocity.x < 0)
                {
                    nState.Velocity.x += Mathf.Abs(nState.Velocity.x * 0.1f);
                    if (nState.Velocity.x > 0)
                        nState.Velocity.x = 0;
                }
            }

            // The z clamp is skipped while boosting, so a boost can exceed MaxVelocity.z.
            nState.Velocity.y = Mathf.Clamp(nState.Velocity.y, -MaxVelocity.y, MaxVelocity.y);
            if(!_IsBoosting)
                nState.Velocity.z = Mathf.Clamp(nState.Velocity.z, -MaxVelocity.z, MaxVelocity.z);


            // A soft ceiling: while above MaxHeight and rising, vy drops by 5% of the overshoot,
            // e.g. 40 units over takes 2 off vy. The clamp only puts a floor of -10 on vy.
            if (nState.Position.y > MaxHeight && nState.Velocity.y > 0)
            {
                nState.Velocity.y -= (nState.Position.y - MaxHeight) * 0.05f;
                nState.Velocity.y = Mathf.Clamp(nState.Velocity.y, -10f, nState.Velocity.y);
            }
            // Eases y toward StableHeight at StablezingSpeed units per second, e.g. speed 100 with
            // dt 0.02 moves at most 2 units a step; 0 turns this off.
            if (StableHeight > 0)
            {

                nState.Position.y = Mathf.MoveTowards(nState.Position.y, StableHeight, dt * StablezingSpeed);
            }

            if (HorizonalMovementLimited)
            {
                // With the limit on, x is held within ±125.
                nState.Position.x = Mathf.Clamp(nState.Position.x, -125f, 125f);
            }
            return nState;
        }

        /// <summary>
        /// Advances the state by the given derivative over dt, then returns the velocity and
        /// acceleration at that point.
        /// </summary>
        Derivative Evaluate(MovementState state, Derivative dv, float t, float dt)
        {
            MovementState nState = new MovementState();
            nState.Position = state.Position + dv.DeltaPosition * dt;
            nState.Velocity = state.Velocity + dv.DeltaVelocity * dt;

            Derivative derivative = new Derivative();
            derivative.DeltaPosition = nState.Velocity;
            derivative.DeltaVelocity = IntegrateAcceleration(nState, t + dt);
            return derivative;
        }

        Vector3 IntegrateAcceleration(MovementState nState, float dt)
        {
            //Calling all to find the sum of all forces...
            if (UseGravity)
                _Force += Gravity * FlyAngryStore.Instance.GravityModifier * _OwnerBird.GravityScale;

            if (_Kicked)
            {
                if (_OwnerBird.Clock.ClockTime - _KickTime > 5)
                {
                    _Kicked = false;
                }
            }
            else
                _Force.y = Mathf.Clamp(_Force.y, -200, _Force.y);
            Vector3 force = _Force / Mass;

            return force;
        }

        protected bool _Kicked;
        protected float _KickTime;
    }
}
