/*
 * Yellow bird power: after a one-second wind-up, world time slows to a tenth, the camera switches
 * to slow-motion mode, and drag and gravity are lowered. After another second, motion is reset and
 * the bird is thrown up and forward, and power drains each frame until it runs out or the bird
 * dies. The coroutine handle is kept so OnCrash can stop it midway and undo the time, gravity,
 * drag and camera changes itself.
 */
using System.Collections;
using FluxUnity;
using UnityEngine;

namespace FlyAngry
{
    public class YellowBird : BaseFlier
    {
        [SerializeField]
        public ParticleSystem PowerAura;

        /// <summary>
        /// Cleared at the end of the coroutine, so a later crash does not stop it or dispatch
        /// PowerDeactivated a second time.
        /// </summary>
        private Coroutine _PowerCR;

        public override FlierType FlierType
        {
            get { return FlierType.Yellow; }
        }

        public override void OnDoubleTap()
        {
            if (_State == BirdState.Flying && _Store.CanUsePower() && !_PowerActive)
            {
                _PowerActive = true;
                FluxDispatcher<ABDispatcher>.Instance.Dispatch(new PowerActivated());
                _PowerCR = StartCoroutine(ActivatePower());
            }
        }

        public override void OnCrash(Vector3 pos, Vector3 normal)
        {
            _PowerActive = false;
            base.OnCrash(pos, normal);
            if (PowerAura != null)
                PowerAura.Stop();
            if (_PowerCR != null)
            {
                StopCoroutine(_PowerCR);
                _PowerCR = null;
                FluxDispatcher<ABDispatcher>.Instance.Dispatch(new PowerDeactivated());
            }
            // World time goes back to 1 on every crash, power or not, rather than to a saved
            // value.
            TimeManager.Instance.SetGroupTimeScale(ClockGroup.World, 1,0);

            _GravityScale.Value = 1;
            _DragScale.Revert();
            FluxBaseMonoBehaviourStore<FlyAngryStore>.Instance.CamHandler.ToggleSlomoMode(false);
        }

        private IEnumerator ActivatePower()
        {
            while (TimeManager.Instance.Paused)
            {
                yield return null;
            }
            ModelAnimator.SetTrigger("special_power");
            Play(AbilitySound);
            yield return new WaitForSeconds(1f);
            float powerDrain = _Store.PowerCap * 0.1f;
            PowerAura.Play();
            PlayEffect(PowerSound);
            FluxBaseMonoBehaviourStore<FlyAngryStore>.Instance.CamHandler.ToggleSlomoMode(true);
            _DragScale.Value = 0.15f;
            TimeManager.Instance.SetGroupTimeScale(ClockGroup.World, 0.1f,0);
            _GravityScale.Value = 0.3f;
            _MovementHandler.enabled = false;
           yield return new WaitForSeconds(1);
            _MovementHandler.ResetVelocity();
            _MovementHandler.ResetPosition();
            // Equal y and z parts send the bird up and forward at 45 degrees.
            Vector3 direction = new Vector3(0, 1000, 1000);
            
            _MovementHandler.enabled = true;
            _MovementHandler.ApplyForce(direction, false);
            do
            {
                yield return new WaitForEndOfFrame();
                FluxDispatcher<ABDispatcher>.Instance.Dispatch(new PowerDecrease() { Amount = powerDrain * Time.deltaTime});
            } while (_Store.PowerLevel > 0 && !IsDead);
            FluxDispatcher<ABDispatcher>.Instance.Dispatch(new PowerDeactivated());
            FluxBaseMonoBehaviourStore<FlyAngryStore>.Instance.CamHandler.ToggleSlomoMode(false);
            // Restores the scale to 1, passing 1.5 as the last argument where the other calls pass
            // 0.
            TimeManager.Instance.SetGroupTimeScale(ClockGroup.World, 1, 1.5f);
           
            _GravityScale.Value = 1;
            _DragScale.Revert();
            PowerAura.Stop();
            _PowerActive = false;
            _PowerCR = null;
        }
    }
}
