/*
 * Shows a question's extra information behind an info button, as an observer of PlanetStore that
 * registers in Start and unregisters once in OnDestroy. A PlanetShowQuestionInfoEvt loads the text
 * and enables the button, and a correct PlanetChooseAnswerEvt disables the button and clears the
 * text. Pressing the button sets the panel animator's show flag, and after a short delay the text
 * scrolls back to the top.
 */
using System.Collections;
using FluxUnity;
using PeldaNor.Utils;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Cynero.MK.Planet {

  public class AdditionalInfoRenderer : FluxBaseRenderer {
    [SerializeField] Animator m_Animator;
    [SerializeField] Animator m_PanelAnimator;
    [SerializeField] Button m_InfoButton;

    [SerializeField] TextMeshProUGUI _InfoText;
    [SerializeField] ScrollRect m_TextScroll;

    private const string ANIM_SHOW = "Panel_ON";

    PlanetStore _Store;
    bool _Unregistered = false;

    void OnDestroy() {
      if (!_Unregistered) {
        _Unregistered = true;

        if (_Store != null) {
          _Store.UnregisterObserver(this);
        }
      }
    }

    private void Start() {
      _Store = FluxBaseMonoBehaviourStore<PlanetStore>.Instance;
      _Store.RegisterObserver(this);

      m_InfoButton.onClick.AddListener(() => {
        m_PanelAnimator.SetBool(ANIM_SHOW, true);
        StartCoroutine(ResetScroll());
      });
    }

    public override void Refresh(IFluxEvent refreshEvent) {
      if (refreshEvent is PlanetChangeStateEvt) {
        PlanetUIState state = _Store.CurrentUiState;
      } else if (refreshEvent is PlanetShowQuestionInfoEvt) {
        var newEvt = (PlanetShowQuestionInfoEvt)refreshEvent;
        Show(true, newEvt.InfoText);
      } else if (refreshEvent is PlanetChooseAnswerEvt) {
        var newEvt = (PlanetChooseAnswerEvt)refreshEvent;
        if (newEvt.IsCorrect) {
          Show(false, null);
        }
      }
    }

    /// <summary>
    /// Passing true enables the button and clears the main animator's Panel_ON flag, and false does
    /// the opposite. A null infoText leaves the label text null.
    /// </summary>
    public void Show(bool status, string infoText = null) {
      _InfoText.text = string.Empty;
      m_InfoButton.interactable = status;
      m_Animator.SetBool(ANIM_SHOW, !status);
      _InfoText.text = infoText;
    }

    public IEnumerator ResetScroll() {
      // A normalized vertical position of 1 is the top of the scroll view, applied 0.35 s after
      // the button press.
      yield return new WaitForSeconds(0.35f);
      m_TextScroll.verticalNormalizedPosition = 1;
    }
  }

}
