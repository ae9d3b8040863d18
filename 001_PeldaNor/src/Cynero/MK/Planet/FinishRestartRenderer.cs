/*
 * Runs the end-of-game screen with restart and exit buttons, and observes PlanetStore from Start
 * until OnDestroy. Start fills the finish and restart labels and their shadow copies with strings
 * localized for the store's language code. A PlanetChangeStateEvt while the UI state is Restart
 * re-arms the restart button and opens the screen. The restart button dispatches PlanetRestartGame
 * and closes the screen, and the exit button disposes the store and closes the external app.
 */
using FluxUnity;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Cynero.MK.Planet {

  public class FinishRestartRenderer : FluxBaseRenderer {
    [SerializeField] Animator m_Animator;
    [SerializeField] Button m_RestartButton;
    [SerializeField] Button m_ExitButton;
    [SerializeField] TextMeshProUGUI _FinishText;
    [SerializeField] TextMeshProUGUI _FinishShadowText;
    [SerializeField] TextMeshProUGUI _RestartText;
    [SerializeField] TextMeshProUGUI _RestartShadowText;
    const string SHOW_ANIM = "Finish";

    const string LOC_FINISH = "PLANET_FINISHED";
    const string LOC_RESTART = "PLANET_RESTART";

    private bool m_WasBackButtonPressed;
    private bool m_WasRestartButtonPressed;

    PlanetStore _Store;
    bool _Unregistered = false;

    /// <summary>
    /// The flag makes unregistering happen only once, even if OnDestroy runs again.
    /// </summary>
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

      m_WasBackButtonPressed = false;
      m_WasRestartButtonPressed = false;

      string finishText = MKExternal.MKExternalInterface.Instance.GetLocalizedString(LOC_FINISH, PlanetStore.Instance.AppContextData.LanguageCode);
      string restartText = MKExternal.MKExternalInterface.Instance.GetLocalizedString(LOC_RESTART, PlanetStore.Instance.AppContextData.LanguageCode);

      _FinishText.text = finishText;
      _FinishShadowText.text = finishText;

      _RestartText.text = restartText;
      _RestartShadowText.text = restartText;
      // m_WasRestartButtonPressed is reset in Start and whenever the screen opens, so this handler
      // dispatches restart at most once per opening.
      m_RestartButton.onClick.AddListener(delegate {
        if (m_WasRestartButtonPressed) {
          return;
        }
        m_WasRestartButtonPressed = true;
        PlanetDispatcher.Instance.Dispatch(new PlanetRestartGame());
        Show(false);
      });

      // The exit flag is never cleared, so the store is disposed and the app closed at most once
      // for the life of this renderer.
      m_ExitButton.onClick.AddListener(delegate {
        if (!m_WasBackButtonPressed) {
          m_WasBackButtonPressed = true;

          PlanetStore.Instance.Dispose();
          MKExternal.MKExternalInterface.Instance.CloseExternalApp();
        }
      });
    }

    public override void Refresh(IFluxEvent refreshEvent) {
      if (refreshEvent is PlanetChangeStateEvt) {
        if (_Store.CurrentUiState == PlanetUIState.Restart) {
          m_WasRestartButtonPressed = false;
          Show(true);
        }
      }
    }

    /// <summary>
    /// The animator's Finish flag follows status. Only opening the screen dispatches a
    /// PlanetMascotAct asking for a Jump; closing it leaves the mascot alone.
    /// </summary>
    public void Show(bool status) {
      m_Animator.SetBool(SHOW_ANIM, status);

      if (status) {
        PlanetDispatcher.Instance.Dispatch(new PlanetMascotAct() { MascotState = PlanetMascotState.Jump });
      }
    }

  }
}
