/*
 * Shows a three-page welcome at the start of a new game and then starts it. Start loads three
 * localized messages into each page's text and shadow copy, wires the buttons, and puts the pager
 * on page 0 with Previous disabled. m_ButtonState is the page index fed to the animator's State
 * float, and Next and Previous move it and toggle their buttons. Stepping past the last page, or
 * pressing the touch button, hides the root and dispatches PlanetStartNewGame. The renderer also
 * observes PlanetStore, so a Finish UI state can reopen it.
 */
using PeldaNor.Utils;
using FluxUnity;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Cynero.MK.Planet {

  public class InitialInfoRenderer : FluxBaseRenderer {
    [SerializeField] Transform _Root;
    [SerializeField] MasterEffectsController m_Effects;
    [SerializeField] Animator m_Animator;
    [SerializeField] Button m_PreviousButton;
    [SerializeField] Button m_NextButton;
    [SerializeField] Button m_TouchButton;
    [SerializeField] TextMeshProUGUI _MessageText1;
    [SerializeField] TextMeshProUGUI _MessageText2;
    [SerializeField] TextMeshProUGUI _MessageText3;
    [SerializeField] TextMeshProUGUI _MessageShadowText1;
    [SerializeField] TextMeshProUGUI _MessageShadowText2;
    [SerializeField] TextMeshProUGUI _MessageShadowText3;
    const string ANIM_SHOW = "Info";
    const string ANIM_STATE = "State";

    const string LOC_MSG_1 = "PLANET_WELCOME_MSG_1";
    const string LOC_MSG_2 = "PLANET_WELCOME_MSG_2";
    const string LOC_MSG_3 = "PLANET_WELCOME_MSG_3";

    /// <summary>
    /// Pages are 0 to 2, and reaching MAX_STATE means the welcome is done rather than showing a
    /// fourth page.
    /// </summary>
    const int MIN_STATE = 0;
    const int MAX_STATE = 3;
    int m_ButtonState;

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


      string message1 = MKExternal.MKExternalInterface.Instance.GetLocalizedString(LOC_MSG_1, PlanetStore.Instance.AppContextData.LanguageCode);
      string message2 = MKExternal.MKExternalInterface.Instance.GetLocalizedString(LOC_MSG_2, PlanetStore.Instance.AppContextData.LanguageCode);
      string message3 = MKExternal.MKExternalInterface.Instance.GetLocalizedString(LOC_MSG_3, PlanetStore.Instance.AppContextData.LanguageCode);
      _MessageText1.text = message1;
      _MessageShadowText1.text = message1;

      _MessageText2.text = message2;
      _MessageShadowText2.text = message2;

      _MessageText3.text = message3;
      _MessageShadowText3.text = message3;

      m_PreviousButton.onClick.AddListener(GoToPrevious);
      m_NextButton.onClick.AddListener(GoToNext);
      m_TouchButton.onClick.AddListener(TriggerStartNewGame);

      m_ButtonState = MIN_STATE;
      // activeSelf reads only the animator object's own active flag, not whether its parents are
      // active.
      if (m_Animator.gameObject.activeSelf) {
        m_Animator.SetFloat(ANIM_STATE, m_ButtonState);
      }
      m_PreviousButton.interactable = false;

      m_Effects.UpdateEffects();
    }

    public override void Refresh(IFluxEvent refreshEvent) {
      if (refreshEvent is PlanetChangeStateEvt) {
        var state = _Store.CurrentUiState;
        switch (state) {
          // The root is shown only when the game state is NewGame; any other game state under
          // Finish hides it.
          case PlanetUIState.Finish: {
              if (_Store.CurrentGameState == PlanetGameState.NewGame) {
                _Root.gameObject.SetActive(true);
                m_Animator.SetBool(ANIM_SHOW, true);
              } else {
                _Root.gameObject.SetActive(false);
              }
              break;
            }
        }
      }
    }

    private void GoToNext() {
      ++m_ButtonState;

      // From page 2, Next makes the index 3, which disables Next and starts the game without
      // updating the animator.
      if (m_ButtonState >= MAX_STATE) {
        m_NextButton.interactable = false;
        TriggerStartNewGame();
        return;
      }

      m_Animator.SetFloat(ANIM_STATE, m_ButtonState);

      if (m_ButtonState > MIN_STATE && !m_PreviousButton.interactable) {
        m_PreviousButton.interactable = true;
      }
    }

    private void GoToPrevious() {
      --m_ButtonState;

      m_Animator.SetFloat(ANIM_STATE, m_ButtonState);

      if (m_ButtonState < MAX_STATE && !m_NextButton.interactable) {
        m_NextButton.interactable = true;
      }

      // Example: from page 1, Previous sets the index to 0, and 0 - 1 is below MIN_STATE, so
      // Previous is disabled and can't drive the index negative.
      if ((m_ButtonState - 1) < MIN_STATE) {
        m_PreviousButton.interactable = false;
      }
    }

    private void TriggerStartNewGame() {
      _Root.gameObject.SetActive(false);
      PlanetDispatcher.Instance.Dispatch(new PlanetStartNewGame());
    }
  }
}
