/*
 * Pink bird power: after a one-second slow-motion wind-up, the bird breaks through live pigs and
 * unbroken breakables. When it is about to hit something solid, it freezes world time and searches
 * for a clear point to dodge to. ProcessColision and the ActivatePower coroutine share _PState,
 * _EscapePoint and the saved time scale ts: the collision path switches to Escaping, and the
 * coroutine moves the bird there each frame, then restores time and movement. With no escape point
 * the bird crashes normally. Power drains every frame until the store's level reaches zero or the
 * bird dies.
 */
using Flux;
using System.Collections;
using FluxUnity;
using UnityEngine;

namespace FlyAngry
{
    public class PinkBird : BaseFlier
    {
        /// <summary>
        /// Scanning is the enum's default value, so a fresh bird starts ready to dodge.
        /// </summary>
        private enum PowerState
        {
            Scanning,
            Escaping,
            Suiciding,
        }

        [SerializeField]
        private ParticleSystem PowerActivation;

        [SerializeField]
        private ParticleSystem PowerAura;

        /// <summary>
        /// Holds the world time scale saved before freezing or slowing, so it can be restored; both
        /// the collision path and the coroutine write it.
        /// </summary>
        private float ts;
        private PowerState _PState;
        private Vector3 _EscapePoint;
        public override FlierType FlierType
        {
            get { return FlierType.Pink; }
        }

        public override void OnDoubleTap()
        {
            if (_State == BirdState.Flying && _Store.CanUsePower() && !_PowerActive)
            {
                _PowerActive = true;
                FluxDispatcher<ABDispatcher>.Instance.Dispatch(new PowerActivated());
                StartCoroutine(ActivatePower());
            }
        }

        public override void OnCrash(Vector3 pos, Vector3 normal)
        {
            _PowerActive = false;
            base.OnCrash(pos, normal);
        }

        public override void ProcessColision(RaycastHit hit)
        {
            if (_PowerActive)
            {
                GameObject obj = hit.collider.gameObject;
                // The pig is checked first, so a live pig is broken through even without a
                // breakable parent; a dead pig falls through to the parent check.
                if (BreakLayers.IsInLayerMask(obj))
                {
                    var passthrough = obj.GetComponent<BuildingPig>();
                    if (passthrough != null && !passthrough.Dead)
                    {
                        BreakThrough(obj);
                    }
                    else
                    {
                        var ibreak = obj.GetComponentInParent<IBreakable>();
                        if (ibreak != null && !ibreak.Destroyed)
                        {
                            BreakThrough(obj);
                        }
                    }
                }
                else
                {
                    
                    // While Escaping or after Suiciding, further non-breakable hits are ignored
                    // here.
                    if (_PState == PowerState.Scanning)
                    {
                        ts = TimeManager.Instance.GetGroupTimeScale(ClockGroup.World);
                        // World time is frozen so the search and the dodge happen while the rest
                        // of the world stands still.
                        TimeManager.Instance.SetGroupTimeScale(ClockGroup.World, 0, 0);
                        _MovementHandler.enabled = false;
                        Vector3? escapePos = FindEscapePoint();
                        if (escapePos.HasValue)
                        {
                            _EscapePoint = escapePos.Value;
                            _PState = PowerState.Escaping;
                            // Movement stays disabled; the coroutine drives the bird to
                            // _EscapePoint and re-enables movement on arrival.
                            _MovementHandler.ResetPosition();
                            _MovementHandler.ResetVelocity();
                            ModelAnimator.SetTrigger("dodge");
                        }
                        else
                        {
                            _PState = PowerState.Suiciding;
                            // With no clear point, time and movement are restored before the
                            // crash, so the crash plays out at normal speed.
                            TimeManager.Instance.SetGroupTimeScale(ClockGroup.World, ts, 0);
                            _MovementHandler.enabled = true;
                            OnCrash(hit.point, hit.normal);
                            Spawnable spawnable = hit.collider.gameObject.GetComponentInParent<Spawnable>();
                            if (spawnable != null)
                            {
                                spawnable.OnBirdCrash();
                            }
                        }
                    }
                }
            }
            else
            {
                base.ProcessColision(hit);
            }
        }

        private IEnumerator ActivatePower()
        {

            while (TimeManager.Instance.Paused)
            {
                yield return null;
            }
            ModelAnimator.SetTrigger("special_power");
            Play(AbilitySound);
            // This is 10% of the cap per second, and each PowerDecrease sends that rate times the
            // frame time, so a full bar empties in about 10 seconds.
            float powerDrain = _Store.PowerCap * 0.1f;
            PowerActivation.Play();
            PowerAura.Play();
            _PState = PowerState.Scanning;
            ts = TimeManager.Instance.GetGroupTimeScale(ClockGroup.World);
            TimeManager.Instance.SetGroupTimeScale(ClockGroup.World, 0.1f, 0);
            _MovementHandler.enabled = false;
            yield return new WaitForSeconds(1);
           

            PlayEffect(PowerSound);
            TimeManager.Instance.SetGroupTimeScale(ClockGroup.World, ts, 0);
            _MovementHandler.enabled = true;
            do
            {
                if (_PState == PowerState.Escaping)
                {
                    if (transform.position != _EscapePoint)
                    {
                        // Moves at 300 units per second of Time.deltaTime; the else branch runs on
                        // the frame after the exact position is reached.
                        transform.position = Vector3.MoveTowards(transform.position, _EscapePoint, Time.deltaTime * 300);
                    }
                    else
                    {
                        _PState = PowerState.Scanning;
                        TimeManager.Instance.SetGroupTimeScale(ClockGroup.World, ts, 0);
                        _MovementHandler.enabled = true;
                        _MovementHandler.ResetPosition();
                        _MovementHandler.ResetVelocity();
                    }
                }
                yield return new WaitForEndOfFrame();
                FluxDispatcher<ABDispatcher>.Instance.Dispatch(new PowerDecrease() { Amount = powerDrain * Time.deltaTime});
            } while (_Store.PowerLevel > 0 && !IsDead);
            Debug.LogError("Power Faded");
            FluxDispatcher<ABDispatcher>.Instance.Dispatch(new PowerDeactivated());
            PowerAura.Stop();
            // If the power runs out mid-dodge, time and movement are restored here, because the
            // arrival branch will no longer run.
            if (_PState == PowerState.Escaping)
            {
                TimeManager.Instance.SetGroupTimeScale(ClockGroup.World, ts, 0);
                _MovementHandler.enabled = true;
                _MovementHandler.ResetPosition();
                _MovementHandler.ResetVelocity();
                _PState = PowerState.Scanning;
            }
            _PowerActive = false;
        }

        private bool WouldCrash(GameObject gObj)
        {
            if (!BreakLayers.IsInLayerMask(gObj))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Spiral search: each step turns 10 degrees and widens the radius by 2, from 10 up to 400,
        /// giving 195 candidates around the bird in the x-y plane and 25 units back in z. The first
        /// candidate is 10 units straight up; the second is about 2.1 right and 11.8 up.
        /// </summary>
        private Vector3? FindEscapePoint()
        {
            Vector3? escapeV3 = null;
            Vector3 current = transform.position;
            float incrementSize = 10;
            float distRate = 2f;
            float escDist = 10f;
            float maxDist = 0;

            float initAngle = 0;
            while (escDist < 400f)
            {
                var deg = Mathf.Sin(Mathf.Deg2Rad*initAngle) * escDist;
                var y = Mathf.Cos(Mathf.Deg2Rad*initAngle) * escDist;
                escDist += distRate;
                initAngle += incrementSize;
                Vector3 escPoint = new Vector3(current.x + deg, current.y + y, current.z - 25);
                Ray r = new Ray(transform.position, escPoint - transform.position);
                // A candidate counts only if the straight line from the bird to it is
                // unobstructed.
                if (!Physics.Raycast(r, Vector3.Distance(transform.position, escPoint)))
                {
                    Debug.DrawLine(escPoint, escPoint + Vector3.forward * 100, Color.red);
                    RaycastHit hit;
                    // Looks 200 units ahead on the movement collision layer. No hit means a fully
                    // clear lane, which is returned at once. A hit at 100 or more keeps the
                    // candidate only if it is farther than the best so far, and the search goes
                    // on.
                    if (Physics.Raycast(new Ray(escPoint, Vector3.forward), out hit, 200f, (int)_MovementHandler.CollisionLayer))
                    {
                        if (hit.distance >= 100f && maxDist < hit.distance)
                        {
                            maxDist = hit.distance;
                            escapeV3 = escPoint;
                        }
                        continue;
                    }
                    escapeV3 = escPoint;
                    break;
                }
            }
            // Null when no candidate had both a clear line and at least 100 clear units ahead.
            return escapeV3;
        }
    }
}
