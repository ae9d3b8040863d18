/*
 * Turns any pointer click on this object into a CREATOR_LOAD_FREE_HAND_DRAWING action with no
 * payload, sent through the shared Flux dispatcher.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using Flux;

namespace PeldaNor.Creator
{
    public class NewFreeDrawingButtonRenderer : MonoBehaviour, IPointerClickHandler
    {


        public void OnPointerClick(PointerEventData eventData)
        {
            FluxDispatcher.Instance.Dispatch(new FluxAction(FluxActionType.CREATOR_LOAD_FREE_HAND_DRAWING));
        }
    }
}
