/*
 * Opens the surprisery when its button is clicked, and updates the button's visibility from
 * CatalogStore's current section on each refresh from the surprisery and catalog stores.
 */
using UnityEngine;
using Flux;
using PeldaNor.Flux;
using UnityEngine.UI;
using Button = UnityEngine.UI.Button;

namespace PeldaNor
{
    public class SurpriseryButtonRenderer : MonoBehaviour, IFluxStoreObserver
    {
        public Button button;

        public bool DeactiveButton = true;

        void Start()
        {
            button.onClick.AddListener(() =>
            {
                FluxDispatcher.Instance.Dispatch(new FluxAction(FluxActionType.OPEN_SURPRISERY));
            });

            SurpriseryStore.Instance.RegisterObserver(this);

            CatalogStore.Instance.RegisterObserver(this);
        }

        void OnDestroy()
        {
            SurpriseryStore.Instance.UnregisterObserver(this);
            CatalogStore.Instance.UnregisterObserver(this);
        }

        #region IFluxStoreObserver

        public void Refresh(IFluxEvent refreshEvent)
        {
            // Nothing changes until the catalog has loaded, so the button keeps its scene state
            // before then.
            if (CatalogStore.Instance.catalog == null)
                return;

            // Hides the button outside the home section and shows it again in the home section.
            if (DeactiveButton && !CatalogStore.Instance.currentSection.isHomeSection)
            {
                button.gameObject.SetActive(false);
                return;
            }

            if (DeactiveButton)
                button.gameObject.SetActive(true);
        }

        #endregion
    }
}
