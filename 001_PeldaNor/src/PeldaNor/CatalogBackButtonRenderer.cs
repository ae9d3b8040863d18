/*
 * Shows or hides the back button on each CatalogStore refresh according to
 * CanReturnToPreviousSection, and observes the store from Start until OnDestroy.
 */
using UnityEngine;
using UnityEngine.UI;
using Flux;
using PeldaNor.Flux;

namespace PeldaNor {

	public class CatalogBackButtonRenderer : MonoBehaviour, IFluxStoreObserver {
		
		public Button backButton;

		void Start () {
			CatalogStore.Instance.RegisterObserver(this);
		}

		void OnDestroy() {
			CatalogStore.Instance.UnregisterObserver(this);
		}

		public void Refresh(IFluxEvent refreshEvent) {
			backButton.gameObject.SetActive(CatalogStore.Instance.CanReturnToPreviousSection);
		}

	}
}
