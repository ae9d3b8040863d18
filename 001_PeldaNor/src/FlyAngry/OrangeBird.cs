/*
 * Implements the orange flier's double-tap power. Gravity scale becomes -2 and velocity is
 * cleared, then World time slows to 0.1 with movement frozen for 1 second. After that,
 * PowerDecrease events drain 10% of the store's PowerCap per second, once per frame, until the
 * power level runs out or the bird dies. The coroutine then dispatches PowerDeactivated, reverts
 * gravity and clears the flag. OnCrash clears the flag as well.
 */
namespace FlyAngry
{
  using System.Collections;
  using FluxUnity;
  using UnityEngine;
  using DG.Tweening;

  public class OrangeBird : BaseFlier
  {
    public override FlierType FlierType => FlierType.Orange;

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

    IEnumerator ActivatePower()
    {
      while (TimeManager.Instance.Paused) yield return null;
      ModelAnimator.SetTrigger("special_power");
      Play(AbilitySound);
      // For example, a cap of 100 gives 10 per second, so a full store drained at this rate lasts
      // about 10 seconds.
      var powerDrain = _Store.PowerCap * 0.1f;
      _GravityScale.Value = -2f;
      _MovementHandler.ResetVelocity();
      var ts = TimeManager.Instance.GetGroupTimeScale(ClockGroup.World);
      TimeManager.Instance.SetGroupTimeScale(ClockGroup.World, 0.1f);
      _MovementHandler.enabled = false;
      yield return new WaitForSeconds(1f);
      PlayEffect(PowerSound);
      TimeManager.Instance.SetGroupTimeScale(ClockGroup.World, ts);
      _MovementHandler.enabled = true;
      // The do-while dispatches at least once and checks the level only after each drain.
      do
      { 
        yield return new WaitForEndOfFrame();
        FluxDispatcher<ABDispatcher>.Instance.Dispatch(new PowerDecrease(){
                                                                Amount = powerDrain * Time.deltaTime
                                                        });
      } while (_Store.PowerLevel > 0 && !IsDead);
      Debug.LogError("Power Faded");
      FluxDispatcher<ABDispatcher>.Instance.Dispatch(new PowerDeactivated());
      _GravityScale.Revert();
      _PowerActive = false;
      ModelAnimator.SetTrigger("special_power_end");
    }
  }
}
