/*
 * Shows the surprise machine button only while a daily surprise is available and the home section
 * is selected, by polling every 2 seconds instead of reacting to store events. A click dispatches
 * OPEN_MACHINE when the network is reachable; otherwise it shows a localized network error
 * message.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using PeldaNor;
using PeldaNor.Flux;
using Flux;
using Button = UnityEngine.UI.Button;

namespace PeldaNor
{
    public class SurpriseMachineButtonRenderer : MonoBehaviour, IFluxStoreObserver
    {
        public Animator animator;
        public Button button;

        public bool DeactiveButton = true;

        void Start()
        {
            // The button stays hidden until the polling loop first finds the daily surprise
            // available in the home section.
            button.gameObject.SetActive(false);

            button.onClick.AddListener(OnMachineButtonClicked);

            SurpriseryStore.Instance.RegisterObserver(this);

            CatalogStore.Instance.RegisterObserver(this);

            StartCoroutine(CheckDaily());
        }

        void OnMachineButtonClicked()
        {
            // Reachability comes from Application.internetReachability, so this only reports
            // whether a network is available, not whether a server can be reached.
            if (IsInternetReachable())
                FluxDispatcher.Instance.Dispatch(new FluxAction(FluxActionType.OPEN_MACHINE));
            else
                Singleton<MessageBox>.Instance.ShowMessageAsync(string.Empty, Singleton<MKLanguageManager>.Instance.GetTextValue("ERROR_MESSAGE_NETWORK_NOT_AVAILABLE"));
        }

        bool IsInternetReachable()
        {
            return Application.internetReachability != NetworkReachability.NotReachable;
        }

        void OnDestroy()
        {
            SurpriseryStore.Instance.UnregisterObserver(this);
            CatalogStore.Instance.UnregisterObserver(this);
        }

        IEnumerator CheckDaily()
        {
            // Together with the wait inside the loop, the first check happens about 4 seconds
            // after Start, and later checks follow every 2 seconds.
            yield return new WaitForSeconds(2f);

            while (true)
            {
                yield return new WaitForSeconds(2f);

                var dAvailable = SurpriseryStore.Instance.IsDailySurpriseAvailable();

                if (!dAvailable || !CatalogStore.Instance.currentSection.isHomeSection)
                {
                    button.gameObject.SetActive(false);
                }
                else
                {
                    // The button is switched on and the animator updated only on a change from
                    // hidden to shown, so the animation is not retriggered while it stays visible.
                    if(!button.gameObject.activeSelf)
                    {
                        button.gameObject.SetActive(true);

                        // This branch runs only when dAvailable is true, so Daily_Reward is always
                        // set to true here.
                        if (animator != null)
                            animator.SetBool("Daily_Reward", dAvailable);
                    }
                }
            }
        }
       
        #region IFluxStoreObserver
        
        public void Refresh(IFluxEvent refreshEvent)
        {
        }

        #endregion
    }
}
