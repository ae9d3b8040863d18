/*
 * Opens settings from a button only after the parent gate confirms: the click waits for a
 * ParentGate instance, runs its gate, and dispatches OPEN_SETTINGS only when the gate returns
 * true.
 */
using UnityEngine;
using UnityEngine.UI;
using PeldaNor;
using Flux;
using System.Collections;

namespace PeldaNor
{
    public class SettingsButton : MonoBehaviour
    {

        private void Start()
        {
            var button = GetComponent<Button>();
            button.onClick.AddListener(HandleOnClick);
        }

        private void HandleOnClick()
        {
            StartCoroutine(WaitForParentalControlToOpenSettings());
        }

        private IEnumerator WaitForParentalControlToOpenSettings()
        {
            var requestParentalControl = this.StartCoroutine<ParentGate>(ParentGate.WaitForInstance());

            yield return requestParentalControl.coroutine;

            // The gate coroutine runs on the ParentGate object itself, and its bool result is read
            // from Value after it finishes.
            var getParentalControlValidation = ParentGate.Instance.StartCoroutine<bool>(ParentGate.Instance.ShowGate());

            yield return getParentalControlValidation.coroutine;

            if (getParentalControlValidation.Value)
            {
                FluxDispatcher.Instance.Dispatch(new FluxAction(FluxActionType.OPEN_SETTINGS));
            }
        }
    }
}
