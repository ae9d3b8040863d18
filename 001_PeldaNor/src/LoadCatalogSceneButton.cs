/*
 * Dispatches an OPEN_CATALOG action through the Flux dispatcher singleton, carrying only the
 * action type.
 */
using UnityEngine;
using UnityEngine.UI;

using Flux;
using PeldaNor;
using PeldaNor.Creator;


public class LoadCatalogSceneButton : MonoBehaviour
{
  public void GoToCatalogScene() {
    Flux.FluxDispatcher.Instance.Dispatch(new Flux.FluxAction(Flux.FluxActionType.OPEN_CATALOG));
  }
}
