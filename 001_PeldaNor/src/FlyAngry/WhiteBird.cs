/*
 * White bird power: a double tap dispatches PowerUsed and slows world time to a tenth. After a
 * wind-up, the bird is lifted straight up to the highest clear point below a ceiling, and the
 * camera is moved up by the same height. Camera tracking and the movement handler are released
 * during the lift and restored afterwards. The normal time scale returns only a second later, and
 * SwipeDownDisabled and _PowerActive stay set for the whole sequence.
 */
using System.Collections;
using FluxUnity;
using UnityEngine;

namespace FlyAngry
{
    public class WhiteBird : BaseFlier
    {
        [SerializeField]
        public ParticleSystem PowerParticle;
        public override FlierType FlierType
        {
            get { return FlierType.White; }
        }

        public override void OnDoubleTap()
        {
            if (_State == BirdState.Flying && _Store.CanUsePower() && !_PowerActive)
            {
                FluxDispatcher<ABDispatcher>.Instance.Dispatch(new PowerUsed());
                StartCoroutine(BoostUp());
            }
        }

        private IEnumerator BoostUp()
        {
            _PowerActive = true;
            SwipeDownDisabled = true;
            while (TimeManager.Instance.Paused)
            {
                yield return null;
            }
            ModelAnimator.SetTrigger("special_power");
            PSPuff.Play();
            Play(AbilitySound);
            _MovementHandler.enabled = false;
            float ts = TimeManager.Instance.GetGroupTimeScale(ClockGroup.World);
            TimeManager.Instance.SetGroupTimeScale(ClockGroup.World, 0.1f, 0);
            PowerParticle.Play();
            yield return new WaitForSeconds(1.15f);
            PlayEffect(PowerSound);
            // The target is computed once, so the lift ignores anything that moves into the way
            // afterwards.
            Vector3 pos = GetTopPos();
            Vector3 cPos = Camera.main.transform.position;
            // The camera target keeps its own x and z and rises by the same amount as the bird.
            cPos.y += pos.y - transform.position.y;
            float vel = 80;
            _State = BirdState.PowerActive;
            // Tracking is released so the loop below can move the camera by hand.
            _Store.CamHandler.TrackObject(null);
            // The loop ends when the bird arrives, whether or not the camera has reached its
            // target.
            while (transform.position != pos)
            {
                transform.position = Vector3.MoveTowards(transform.position, pos, this.Clock.FixedDeltaTime * vel);
                Camera.main.transform.position = Vector3.MoveTowards(Camera.main.transform.position, cPos, this.Clock.FixedDeltaTime * vel);
                // Speed grows 25% per fixed step (80, 100, 125, 156.25 and so on) and is
                // multiplied by the flier clock's fixed step.
                vel += vel*0.25f;
                yield return new WaitForFixedUpdate();
            }
            yield return new WaitForSeconds(0.15f);
            _State = BirdState.Flying;
            _Store.CamHandler.TrackObject(transform);
            _MovementHandler.ResetVelocity();
            _MovementHandler.ResetPosition();
            _MovementHandler.enabled = true;
            yield return new WaitForSeconds(1f);
            TimeManager.Instance.SetGroupTimeScale(ClockGroup.World, ts, 0);

            SwipeDownDisabled = false;
            _PowerActive = false;
        }

        /// <summary>
        /// Reports whether anything lies on the straight segment from the bird to tPos, filling hit
        /// with the first contact.
        /// </summary>
        public bool GetHit(Vector3 tPos, out RaycastHit hit)
        {
            var heading = tPos - transform.position;
            var distance = heading.magnitude;

            if (Physics.Raycast(new Ray(transform.position, heading), out hit, distance))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Example: a bird at y 100 under a ceiling hit at y 180 gets a target of 175, keeping 5
        /// units of clearance. A hit within 5 units leaves the bird where it is, a hit at 250 or
        /// higher caps the target at 245, and no hit within 300 sets y to 250.
        /// </summary>
        private Vector3 GetTopPos()
        {
            var r = new Ray(transform.position, Vector3.up);
            RaycastHit hit;
            Vector3 maxPos = transform.position;
            if (Physics.SphereCast(r, 5f, out hit, 300f))
            {
                var dist = hit.point.y - transform.position.y;
                if (dist <= 5)
                {
                    return maxPos;
                }

                if (hit.point.y >= 250)
                {
                    maxPos.y = 245;
                }
                else
                {
                    maxPos.y = maxPos.y + dist - 5;
                }
            }
            else
            {
                maxPos.y = 250;
            }
            return maxPos;
        }

    }
}
