/*
 * Button that plays a click sound and can repeat a bounce hint: while hintEnabled is set, the
 * "TriggerBounce" trigger fires every hintRate seconds after hintStartDelay, and it stops on click
 * or when made non-interactable.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Forge.Unity.IxraDor
{
  public class UIButton : Button
  {
    [Header("Bounce Hint")]
    [SerializeField] private bool hintEnabled = default;
    [SerializeField] private float hintStartDelay = default;
    [SerializeField] private float hintRate = 4f;

    protected override void Start()
    {
      StartHintAnimation();
    }

    private void StartHintAnimation()
    {
      // The IsInvoking check keeps the repeating hint from being scheduled twice.
      if (hintEnabled && !IsInvoking("PlayHintAnimation"))
      {
        InvokeRepeating("PlayHintAnimation", hintStartDelay, hintRate);
      }
    }

    private void PlayHintAnimation()
    {
      if (!hintEnabled)
      {
        StopHintAnimation();
        return;
      }

      // An inactive object skips the bounce but keeps the repeating invoke, so the hint resumes
      // once it is shown.
      if (!gameObject.activeInHierarchy)
      {
        return;
      }

      if (IsInvoking("PlayHintAnimation"))
      {
        animator.SetTrigger("TriggerBounce");
      }
      else
      {
        StartHintAnimation();
      }
    }

    private void StopHintAnimation()
    {
      if (IsInvoking("PlayHintAnimation"))
      {
        CancelInvoke("PlayHintAnimation");
      }
    }

    public override void OnPointerClick(PointerEventData eventData)
    {
      base.OnPointerClick(eventData);

      AudioManager.Instance.PlayAndDestroySFX(AudioClipEnum.BUTTON_CLICK);

      // After a click, only SetInteractable(true) starts the hint again.
      StopHintAnimation();
    }

    public void SetInteractable(bool able)
    {
      interactable = able;
      if (interactable)
      {
        StartHintAnimation();
      }
      else
      {
        StopHintAnimation();
      }
    }
  }
}
