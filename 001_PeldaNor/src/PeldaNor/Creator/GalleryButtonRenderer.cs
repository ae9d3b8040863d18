/*
 * Turns any pointer click on this object into a CREATOR_OPEN_GALLERY action with no payload, sent
 * through the shared Flux dispatcher.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using Flux;

namespace PeldaNor.Creator
{
    public class GalleryButtonRenderer : MonoBehaviour, IPointerClickHandler
    {

        public void OnPointerClick(PointerEventData eventData)
        {
            FluxDispatcher.Instance.Dispatch(new FluxAction(FluxActionType.CREATOR_OPEN_GALLERY));
        }
    }
}
