/*
 * Controls whether the question button can be pressed. Start registers with the PlanetStore and
 * hooks the click, which dispatches PlanetShowQuestion, plays a sound and disables the button.
 * Refresh re-enables the button on show-buttons events, on reached stops and on restarts, each
 * with its own delay. Every change goes through ShowButton, which applies the change after a
 * coroutine wait.
 */
using FluxUnity;
using Sirenix.OdinInspector;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace Cynero.MK.Planet
{
    public class QuestionButtonRenderer : FluxBaseRenderer
    {
        [SerializeField]
        private Button m_Button = default;

        [SerializeField]
        private AudioClip m_PlayClip = default;

        private PlanetStore _Store;
        private bool _Unregistered;

        private void OnDestroy()
        {
            if (!_Unregistered)
            {
                _Unregistered = true;

                if (_Store != null)
                {
                    _Store.UnregisterObserver(this);
                }
            }
        }

        private void Start()
        {
            _Store = FluxBaseMonoBehaviourStore<PlanetStore>.Instance;
            _Store.RegisterObserver(this);

            m_Button.onClick.AddListener(() =>
            {
                FluxDispatcher<PlanetDispatcher>.Instance.Dispatch(new PlanetShowQuestion());
                FluxBaseMonoBehaviourStore<PlanetStore>.Instance.PlayAudioEffect(m_PlayClip, 1f);
                ShowButton(false);
            });
        }

        public override void Refresh(IFluxEvent refreshEvent)
        {
            if (refreshEvent is PlanetShowButtonsEvt)
            {
                if (_Store.CurrentUiState == PlanetUIState.Planet)
                {
                    Debug.LogError($"QuestionButtonRenderer has been Initialized");
                    // Waits 1 s in the NewGame state and 0.25 s otherwise. Show-buttons events
                    // outside the Planet UI are ignored.
                    ShowButton(true, _Store.CurrentGameState == PlanetGameState.NewGame ? 1f : 0.25f);
                }
            }
            else if (refreshEvent is PlanetStopReachedEvt)
            {
                // The button stays disabled when the current waypoint equals the start waypoint.
                if (_Store.Database.CurrentWp != _Store.Database.StartWp)
                {
                    ShowButton(true);
                }
            }
            else if (refreshEvent is PlanetRestartGameEvt)
            {
                ShowButton(true, 1f);
            }
        }

        public void ShowButton(bool status, float time = 0f)
        {
            // Each call starts its own coroutine and earlier ones are not cancelled. When calls
            // overlap, the coroutine that finishes last decides the button's state.
            StartCoroutine(ShowDelay(status, time));
        }

        private IEnumerator ShowDelay(bool status, float time)
        {
            yield return new WaitForSeconds(time);
            m_Button.interactable = status;
        }
    }
}
