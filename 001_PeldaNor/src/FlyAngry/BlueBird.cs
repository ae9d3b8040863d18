/*
 * Implements the blue flier's double-tap power, usable once at a time while Flying. The coroutine
 * blocks dives, slows the World clock group to 0.1, freezes the MovementHandler and waits 1.5
 * seconds. It then moves the flier and the main camera up to the point GetTopPos picks,
 * accelerating each step, and restores movement, the saved time scale and dives in stages. GetHit
 * is a raycast helper that reports whether anything lies between the flier and a position.
 */
using DG.Tweening;
using FluxUnity;
using UnityEngine;

namespace FlyAngry
{
    public class BlueBird : BaseFlier
    {
        public GameObject LeftHelper;
        public GameObject RightHelper;

        public override FlierType FlierType => FlierType.Blue;

        public ParticleSystem PowerParticle;
        public ParticleSystem PowerAura;

        public override void OnDoubleTap()
        {
            // The flag is also set here, before the coroutine, so a second tap in the same frame
            // is rejected.
            if (_State == BirdState.Flying && _Store.CanUsePower() && !_PowerActive)
            {
                _PowerActive = true;
                FluxDispatcher<ABDispatcher>.Instance.Dispatch(new PowerUsed());
                StartCoroutine(BoostUp());
            }
        }

        System.Collections.IEnumerator BoostUp()
        {
            _PowerActive           = true;
            SwipeDownDisabled      = true;
            while (TimeManager.Instance.Paused) yield return null;
            LeftHelper.SetActive(true);
            RightHelper.SetActive(true);
            ModelAnimator.SetTrigger("special_power");
            PSPuff.Play();
            Play(AbilitySound);
            _MovementHandler.enabled = false;
            // The current World time scale is saved so it can be restored after the power.
            var ts                   = TimeManager.Instance.GetGroupTimeScale(ClockGroup.World);
            TimeManager.Instance.SetGroupTimeScale(ClockGroup.World, 0.1f);
            PowerParticle.Play();
            yield return new WaitForSeconds(1.5f);
            PlayEffect(PowerSound);
            var    pos  = GetTopPos();
            var    cPos = Camera.main.transform.position;
            // The camera target rises by the same amount as the flier, which keeps the framing.
            cPos.y += pos.y - transform.position.y;
            var vel = 80f;
            // PowerActive stops BaseFlier's flight physics and collision handling during the rise.
            _State = BirdState.PowerActive;
            _Store.CamHandler.TrackObject();
            while (transform.position != pos)
            {
                transform.position       = Vector3.MoveTowards(transform.position, pos, this.Clock.FixedDeltaTime * vel);
                Camera.main.transform.position = Vector3.MoveTowards(Camera.main.transform.position,                cPos, this.Clock.FixedDeltaTime * vel);
                // The speed grows 45% per fixed step, 80, 116, 168.2 and so on. MoveTowards
                // returns the exact target once it is within one step, so the loop ends.
                vel += vel * 0.45f;

                yield return new WaitForFixedUpdate();
            }

            yield return new WaitForSeconds(0.15f);
            _State = BirdState.Flying;
            _Store.CamHandler.TrackObject(transform);
            // Velocity and position are reset before the MovementHandler is re-enabled, so it
            // restarts from the new height.
            _MovementHandler.ResetVelocity();
            _MovementHandler.ResetPosition();
            _MovementHandler.enabled = true;
            yield return new WaitForSeconds(1f);
            TimeManager.Instance.SetGroupTimeScale(ClockGroup.World, ts);
            SwipeDownDisabled                  = false;
            _PowerActive                       = false;
            yield return new WaitForSeconds(1f);
            LeftHelper.SetActive(false);
            RightHelper.SetActive(false);
        }

        /// <summary>
        /// The cast distance is the exact distance to tPos, so anything beyond the target does not
        /// count.
        /// </summary>
        public bool GetHit(Vector3 tPos, out RaycastHit hit)
        {
            var dir = tPos - transform.position;
            var distance = dir.magnitude;

            if (Physics.Raycast(new Ray(transform.position, dir), out hit, distance))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// A sphere of radius 5 is cast up to 300 units. If a ceiling is within 5 units the flier
        /// stays. A hit at 250 or higher caps the target at 245, and no hit gives 250. For example,
        /// from y 100 with a hit at 180, the target is 100 + 80 - 5 = 175.
        /// </summary>
        Vector3 GetTopPos()
        {
            var ray = new Ray(transform.position, Vector3.up);

            RaycastHit hit;

            var situndido = transform.position;
            if (Physics.SphereCast(ray, 5f, out hit, 300))
            {
                var maxDistance = (hit.point.y - transform.position.y);
                if (maxDistance <= 5)
                {
                    return situndido;
                }

                if (hit.point.y >= 250)
                {
                    situndido.y = 245;
                }
                else
                {
                    situndido.y += maxDistance - 5;
                }
            }
            else
            {
                situndido.y = 250;
            }

            return situndido;
        }
    }
}
