/*
 * Implements the hatchling's double-tap power, a forward boost. World time slows to 0.1 for 1.8
 * seconds with movement frozen. The flier then becomes invulnerable, shows the sling hooks, enters
 * PowerActive and starts a 300 boost, and the boost's completion callback undoes all of that.
 * OnCrash clears invulnerability after the base crash.
 */
using FluxUnity;
using UnityEngine;

namespace FlyAngry
{
    public class HatchlingBird : BaseFlier
    {
        public override FlierType FlierType => FlierType.Hatchling;

        public override void OnDoubleTap()
        {
            // _PowerActive is set on the coroutine's first line, which StartCoroutine runs before
            // returning, so a repeated tap is rejected.
            if (_State == BirdState.Flying && _Store.CanUsePower() && !_PowerActive)
            {
                FluxDispatcher<ABDispatcher>.Instance.Dispatch(new PowerUsed());
                StartCoroutine(BoostForward());
            }
        }

        public override void OnCrash(Vector3 pos, Vector3 normal)
        {
            base.OnCrash(pos, normal);
            _Invunerable = false;
        }

        System.Collections.IEnumerator BoostForward()
        {
            _PowerActive             = true;
            while (TimeManager.Instance.Paused) yield return null;
            ModelAnimator.SetTrigger("special_power");
            Play(JumpSound[0]);
            var ts                   = TimeManager.Instance.GetGroupTimeScale(ClockGroup.World);
            TimeManager.Instance.SetGroupTimeScale(ClockGroup.World, 0.1f);
            _MovementHandler.enabled = false;
            yield return new WaitForSeconds(1.8f);
            TimeManager.Instance.SetGroupTimeScale(ClockGroup.World, ts);
            _MovementHandler.enabled = true;
            PSPuff.Play();
            PlayEffect(PowerSound);
            // Invulnerability makes KickDown and Punch do nothing during the boost.
            _Invunerable             = true;
            LeftSlingHook.gameObject.SetActive(true);
            RightSlingHook.gameObject.SetActive(true);
            _State                   = BirdState.PowerActive;
            _MovementHandler.StartBoost(300f, () =>
                                                 {
                                                     LeftSlingHook.gameObject.SetActive(false);
                                                     RightSlingHook.gameObject.SetActive(false);
                                                     _Invunerable      = false;
                                                     _PowerActive      = false;
                                                     // The callback returns to Flying only if the state
                                                     // is still PowerActive, so a state set elsewhere
                                                     // during the boost is kept.
                                                     if (_State == BirdState.PowerActive)
                                                     {
                                                         _State = BirdState.Flying;
                                                     }
                                                 }
                                       );
            Play(AbilitySound);
        }
    }
}
