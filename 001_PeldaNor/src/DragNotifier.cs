/*
 * Turns drag gestures into flux actions. Each drag end dispatches ONBOARDING_SWIPED_ISLANDS while
 * the onboarding store still reports HasSwipedIslands false. A delayed END_SECTION_DRAG follows
 * once dragging stops.
 */
using Flux;
using UnityEngine;
using UnityEngine.EventSystems;

public class DragNotifier : MonoBehaviour, IDragHandler, IEventSystemHandler, IBeginDragHandler,
IEndDragHandler, IInitializePotentialDragHandler, IScrollHandler
{
    public void OnBeginDrag(PointerEventData eventData)
    {
        // Cancels the Notify scheduled by the previous drag end, so quick successive swipes
        // produce one notification.
        CancelInvoke();
    }

    public void OnDrag(PointerEventData eventData)
    {
    }

    public void OnEndDrag(PointerEventData eventData)
    {
        // Notify runs 0.5 s later unless another drag begins first.
        Invoke("Notify", 0.5f);
        if (PeldaNor.OnBoardingStore.Instance.HasSwipedIslands == false)
        {
            FluxDispatcher.Instance.Dispatch(new FluxAction(FluxActionType.ONBOARDING_SWIPED_ISLANDS, null));
        }
    }

    public void OnInitializePotentialDrag(PointerEventData eventData)
    {
    }

    public void OnScroll(PointerEventData eventData)
    {
    }

    void Notify()
    {
        FluxDispatcher.Instance.Dispatch(new FluxAction(FluxActionType.END_SECTION_DRAG, null));
    }
}
