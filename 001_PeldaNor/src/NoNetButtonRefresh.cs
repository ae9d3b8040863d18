using UnityEngine;
using Flux;
/// <summary>
/// Component to refresh the catalog when no internet is available.
/// </summary>
public class NoNetButtonRefresh : MonoBehaviour {

    /// <summary>
    /// Asks for a catalog refresh while offline.
    /// </summary>
    public void OnClick() {
        FluxDispatcher.Instance.Dispatch(new Flux.FluxAction(Flux.FluxActionType.REFRESH_CATALOG_NONET, null));
    }
    
}
