/*
 * Red bird power: after a one-second wind-up at a tenth of world speed, the bird breaks through
 * live pigs and unbroken breakables on its break layers and punches away from anything else solid.
 * This lasts until the power, drained each frame, reaches zero or the bird dies. OnCrash clears
 * the power flag and stops the aura at once.
 */
using System.Collections;
using Flux;
using FluxUnity;
using UnityEngine;

namespace FlyAngry
{
    public class RedBird : BaseFlier
    {
        [SerializeField]
        public ParticleSystem PowerParticle;

        [SerializeField]
        public ParticleSystem PowerAura;

        public override FlierType FlierType
        {
            get { return FlierType.Red; }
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
            if (PowerAura != null)
                PowerAura.Stop();
        }

        public override void ProcessColision(RaycastHit hit)
        {
            if (_PowerActive)
            {
                // Try to just destroy any breakable object if it's in the break layer
                GameObject obj = hit.collider.gameObject;
                if (BreakLayers.IsInLayerMask(obj))
                {
                    var passthrough = obj.GetComponent<BuildingPig>();

                    // A live pig is broken through directly; a dead pig or any other object needs
                    // an unbroken IBreakable on itself or a parent.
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
                    // just punch the object
                    if (!hit.collider.isTrigger)
                    {
                        // Trigger colliders are ignored; the punch goes along the surface normal
                        // tilted slightly up, with force 2000.
                        Punch(hit.normal + (Vector3.up*0.1f), 2000f);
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
            PowerParticle.Play();
            Play(AbilitySound);
            // This is 10% of the cap per second, so a full bar lasts about 10 seconds.
            float powerDrain = _Store.PowerCap*0.1f;
            // Saved so the scale in effect before the power can be restored after the wind-up.
            float ts = TimeManager.Instance.GetGroupTimeScale(ClockGroup.World);
            TimeManager.Instance.SetGroupTimeScale(ClockGroup.World, 0.1f, 0);
            _MovementHandler.enabled = false;
            yield return new WaitForSeconds(1);
            PowerAura.Play();
            PlayEffect(PowerSound);
            TimeManager.Instance.SetGroupTimeScale(ClockGroup.World, ts, 0);
            _MovementHandler.enabled = true;
            do
            {
                yield return new WaitForEndOfFrame();
                FluxDispatcher<ABDispatcher>.Instance.Dispatch(new PowerDecrease() { Amount = powerDrain * Time.deltaTime});
            } while (_Store.PowerLevel > 0 && !IsDead);
            Debug.LogError("Power Faded");
            FluxDispatcher<ABDispatcher>.Instance.Dispatch(new PowerDeactivated());
            PowerAura.Stop();
            _PowerActive = false;
        }
    }
}
