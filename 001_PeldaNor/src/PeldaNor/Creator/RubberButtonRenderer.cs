/*
 * Turns any pointer click into a CREATOR_SELECT_ERASER action carrying Color.white, sent through
 * the shared Flux dispatcher.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using Flux;

namespace PeldaNor.Creator
{
    public class RubberButtonRenderer : MonoBehaviour, IPointerClickHandler
    {


        public void OnPointerClick(PointerEventData eventData)
        {
            FluxDispatcher.Instance.Dispatch(new FluxAction(FluxActionType.CREATOR_SELECT_ERASER, Color.white));
        }
    }
}
