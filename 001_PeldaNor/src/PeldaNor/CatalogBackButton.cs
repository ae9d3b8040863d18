/*
 * Makes the attached button dispatch a return-to-previous-catalog-section action on every click.
 */
using UnityEngine;
using UnityEngine.UI;
using Flux;

namespace PeldaNor {
	
	public class CatalogBackButton : MonoBehaviour {

		void Start () {
			GetComponent<Button>().onClick.AddListener(HandleOnClick);
		}
		
		void HandleOnClick() {
			FluxDispatcher.Instance.Dispatch(new FluxAction(FluxActionType.RETURN_TO_PREVIOUS_CATALOG_SECTION, null));
		}
	}
}
