/*
 * Shows the back button only while in the Catalog navigation state, outside the home section and
 * with no download in progress. It starts hidden and, on any event from its three stores,
 * recomputes visibility from current store state rather than from the event.
 */
using Flux;
using PeldaNor.Flux;
using UnityEngine;
using UnityEngine.Events;

namespace PeldaNor
{
    public class NewHomeCatalogSectionBackButtonRenderer : MonoBehaviour, IFluxStoreObserver {

        public GameObject Button;
        
        // Use this for initialization
        void Start ()
        {
            Button.gameObject.SetActive(false);
            CatalogStore.Instance.RegisterObserver(this);
            DownloadStore.Instance.RegisterObserver(this);
            AppNavigationStore.Instance.RegisterObserver(this);
        }

        void OnDestroy()
        {
            CatalogStore.Instance.UnregisterObserver(this);
            DownloadStore.Instance.UnregisterObserver(this);
            AppNavigationStore.Instance.UnregisterObserver(this);
        }

        public void Refresh(IFluxEvent refreshEvent)
        {
            bool isDownloadInProgress = DownloadStore.Instance.IsDownloadInProgress;
            
            bool isInCatalogDisplay = AppNavigationStore.Instance.CurrentNavigationState == AppNavigationStore.AppNavigationState.Catalog;
            bool isCurrentSectionHome = CatalogStore.Instance.currentSection.isHomeSection;
            
            
            // On the home section, the Escape handling quits the app instead of going back.
            Button.gameObject.SetActive(!isDownloadInProgress && isInCatalogDisplay && !isCurrentSectionHome);
        }
    }
}
