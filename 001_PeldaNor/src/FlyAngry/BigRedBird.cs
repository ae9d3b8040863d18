/*
 * Bird whose double-tap power makes it invulnerable: it briefly slows World time, then drains the
 * power bar every frame until it is empty or the bird dies. While invulnerable, punches and hits
 * on spawnable obstacles bounce it upward through BoostUp instead of hurting it, and breakable
 * objects are smashed through. _PowerActive stops the power from starting twice and is cleared
 * both when the drain ends and on a crash.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace FlyAngry
{
    public class BigRedBird : BaseFlier
    {
        public ParticleSystem PowerAura;
        public ParticleSystem MechanicalCrash;
        public ParticleSystem WallCrash;

        public override FlierType FlierType => FlierType.BigRed;

        public override void OnDoubleTap()
        {
            if (_State != BirdState.Flying) return;

            // Works only while flying with power available; setting _PowerActive here, before the
            // coroutine runs, blocks a second double-tap from starting another one.
            if (_Store.CanUsePower() && !_PowerActive)
            {
                _PowerActive = true;
                ABDispatcher.Instance.Dispatch(new PowerActivated());

                StartCoroutine(ActivatePower());
            }
        }

        public override void OnCrash(Vector3 pos, Vector3 normal)
        {
            _PowerActive = false;

            base.OnCrash(pos, normal);

            if (PowerAura != null)
            {
                PowerAura.Stop();
            }
            _Invunerable = false;
        }

        public override void Punch(Vector3 dir, float forceScalar)
        {
            if (_Invunerable)
            {
                BoostUp();
                Debug.LogError("Can't touch me!!!");
                MechanicalCrash.Play();
                return;
            }

            base.Punch(dir, forceScalar);
        }

        public override void ProcessColision(RaycastHit hit)
        {
            if (_Invunerable)
            {
                var obj = hit.collider.gameObject;

                // Inside the break layers a living pig or an intact breakable is smashed; dead or
                // destroyed ones are passed through with no effect.
                if (BreakLayers.IsInLayerMask(obj))
                {
                    var b = obj.GetComponent<BuildingPig>();

                    if (b != null && !b.Dead)
                    {
                        BreakThrough(obj);
                    }
                    else
                    {
                        var d = obj.GetComponentInParent<IBreakable>();

                        if (d != null && !d.Destroyed)
                        {
                            BreakThrough(obj);
                        }
                    }
                }
                else
                {
                    var s = hit.collider.gameObject.GetComponentInParent<Spawnable>();

                    if (s != null)
                    {
                        BoostUp();

                        s.OnBirdCrash();
                        s.Despawn();

                        if (s is Barrier)
                        {
                            WallCrash.Play();
                        }
                        else if (s is PigChoppaControler || s is FighterPig || s is GloveTrapControl || s is SwatterTrap)
                        {
                            MechanicalCrash.Play();
                        }

                    }
                    else
                    {
                        // Non-spawnable triggers are ignored; only a solid collider ends the
                        // flight, even while invulnerable.
                        if (hit.collider.isTrigger) return;

                        Debug.LogError("Crashed in: " + hit.collider.gameObject.name);
                        OnCrash(hit.point, hit.normal);
                    }
                }
            }
            else
            {
                base.ProcessColision(hit);
            }
        }

        void BoostUp()
        {
            var dir = _Store.MovementDirection * 1000;

            dir.y = 1350;

            dir *= _JumpScale.Value;

            _FlyingState = FlyingState.Idle;

            ModelAnimator.SetTrigger("crash_2");
            PSFlash.Play();

            // The fall term is added after scaling, so the jump scale does not affect it. Example
            // with jump scale 1 and a vertical velocity of -4: y starts at 1350 and the fall adds
            // 50 * 4 = 200, giving 1550.
            if (_MovementHandler.Velocity.y < 0)
            {
                dir.y += 50 * Mathf.Abs(_MovementHandler.Velocity.y);
            }

            _MovementHandler.ApplyForce(dir, false);

            Play(JumpSound);
        }

        IEnumerator ActivatePower()
        {
            while (TimeManager.Instance.Paused)
            {
                yield return null;
            }

            ModelAnimator.SetTrigger("special_power");

            Play(AbilitySound);

            // Drain rate per second of Time.deltaTime: with a PowerCap of 100 it is 10, so a full
            // bar lasts about ten seconds.
            float powerDrain = _Store.PowerCap * 0.1f;

            // The current World scale is saved so the slow-down to 0.1 is undone back to whatever
            // it was, not to a fixed value.
            var ts = TimeManager.Instance.GetGroupTimeScale(ClockGroup.World);
            TimeManager.Instance.SetGroupTimeScale(ClockGroup.World, 0.1f, 0);

            // Movement is switched off during the slow-down and its velocity cleared afterwards,
            // so the bird resumes from a standstill.
            _MovementHandler.enabled = false;
            yield return new WaitForSeconds(1.7f);

            PowerAura.Play();
            PlayEffect(PowerSound);


            TimeManager.Instance.SetGroupTimeScale(ClockGroup.World, ts, 0);

            _MovementHandler.ResetVelocity();

            _MovementHandler.enabled = true;

            _Invunerable = true;


            // The do-while dispatches at least one decrease, and the loop also stops early if the
            // bird dies.
            do
            {
                yield return new WaitForEndOfFrame();
                ABDispatcher.Instance.Dispatch(new PowerDecrease { Amount = powerDrain * Time.deltaTime });

            } while (_Store.PowerLevel > 0 && !IsDead);

            ABDispatcher.Instance.Dispatch(new PowerDeactivated());

            _Invunerable = false;
            PowerAura.Stop();
            _PowerActive = false;
        }
    }
}
