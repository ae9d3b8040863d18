/*
 * Gives the pig aviator its double-tap power. When the flier is flying and power is available, it
 * dispatches PowerUsed and runs a coroutine with a half-second wind-up. The coroutine then shows
 * both rockets and sling hooks, makes the flier invulnerable and hands a 500 boost to the movement
 * handler, whose completion callback undoes all of it. A crash turns the rockets off and clears
 * invulnerability early.
 */
using System.Collections;
using FluxUnity;
using UnityEngine;
using UnityEngine.Events;

namespace FlyAngry
{
    public class PigAviator : BaseFlier
    {
        [SerializeField]
        public GameObject LeftRocket;

        [SerializeField]
        public GameObject RightRocket;

        public override FlierType FlierType
        {
            get { return FlierType.PigAviator; }
        }

        public override void OnDoubleTap()
        {
            // _PowerActive is set on the coroutine's first line, before any yield, so a second tap
            // in the same frame is already refused.
            if (_State == BirdState.Flying && _Store.CanUsePower() && !_PowerActive)
            {
                FluxDispatcher<ABDispatcher>.Instance.Dispatch(new PowerUsed());
                StartCoroutine(BoostForward());
            }
        }

        public override void OnCrash(Vector3 pos, Vector3 normal)
        {
            base.OnCrash(pos, normal);
            LeftRocket.SetActive(false);
            RightRocket.SetActive(false);
            _Invunerable = false;
        }

        IEnumerator BoostForward()
        {
            _PowerActive = true;
            // Waits out a pause so the animation and the timed wind-up do not start while paused.
            while (TimeManager.Instance.Paused)
            {
                yield return null;
            }
            ModelAnimator.SetTrigger("special_power");
            Play(AbilitySound);
            yield return new WaitForSeconds(0.5f);
            PSPuff.Play();
            PlayEffect(PowerSound);
            LeftRocket.SetActive(true);
            RightRocket.SetActive(true);
            _Invunerable = true;
            LeftSlingHook.gameObject.SetActive(true);
            RightSlingHook.gameObject.SetActive(true);
            _State = BirdState.PowerActive;
            _MovementHandler.StartBoost(500f, () =>
            {
                LeftSlingHook.gameObject.SetActive(false);
                RightSlingHook.gameObject.SetActive(false);
                LeftRocket.SetActive(false);
                RightRocket.SetActive(false);
                _Invunerable = false;
                _PowerActive = false;
                // Returns to Flying only if the state is still PowerActive, so any other state set
                // during the boost is kept.
                if (_State == BirdState.PowerActive) _State = BirdState.Flying;
            });
            Play(AbilitySound);
        }

        float GetBoost()
        {
            var r = new Ray(transform.position, transform.forward);
            RaycastHit hit;
            var maxDist = 500f;

            if (Physics.Raycast(r, out hit, 500f))
            {
                var dist = hit.point.z - transform.position.z;
                if (dist <= 100)
                {
                    return 0;
                }
                else
                {
                    return dist - 100;
                }
            }

            return maxDist;
        }
    }
}
