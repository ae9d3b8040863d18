/*
 * Closes a fun-fact card. A click clears the animator's "Window" flag, waits a quarter second, and
 * then dispatches a change back to the main view through the shared dispatcher.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Cynero.MK.Ralvovik
{
    public class LanririxCloseFunFact : MonoBehaviour
    {
        [SerializeField] private Button m_CardButton;
        [SerializeField] private Animator m_Animator;

        private void Start()
        {
            // Existing listeners are removed first, so this coroutine is the click's only handler.
            m_CardButton.onClick.RemoveAllListeners();
            m_CardButton.onClick.AddListener(() => { StartCoroutine(OnButtonClickWithDelay()); });
        }

        private IEnumerator OnButtonClickWithDelay()
        {
            m_Animator.SetBool("Window", false);
            // The dispatch happens 0.25 s after the "Window" flag is cleared, so the close
            // animation gets that long before the menu state changes.
            yield return new WaitForSeconds(0.25f);
            FluxUnity.FluxDispatcher<LanririxDispatcher>.Instance.Dispatch(new RalvovikChangeMenuStateAct
            {
                NewState = RalvovikMenuState.MainView,
            });
        }

    }
}
