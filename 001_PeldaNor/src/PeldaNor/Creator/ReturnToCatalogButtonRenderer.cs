/*
 * Turns any pointer click on this object into an OPEN_CATALOG action with no payload, sent through
 * the shared Flux dispatcher.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using Flux;

namespace PeldaNor.Creator
{
    public class ReturnToCatalogButtonRenderer : MonoBehaviour, IPointerClickHandler
    {


        public void OnPointerClick(PointerEventData eventData)
        {
            FluxDispatcher.Instance.Dispatch(new FluxAction(FluxActionType.OPEN_CATALOG));
        }
    }
}
