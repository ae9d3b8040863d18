/*
 * Debounces drag ends: each end schedules Notify 0.5 s later to dispatch
 * MK_CATALOG_END_SECTION_DRAG, and a new drag start cancels it. Each drag end also dispatches the
 * onboarding island-swipe event while the store has not recorded one.
 */
using Flux;
using UnityEngine;
using UnityEngine.EventSystems;

namespace PeldaNor
{
    public class DragNotifier : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler, IInitializePotentialDragHandler, IScrollHandler
    {

        public void OnBeginDrag(PointerEventData eventData)
        {
            // CancelInvoke drops every pending Invoke on this behaviour, including a scheduled
            // Notify.
            CancelInvoke();
        }

        public void OnDrag(PointerEventData eventData)
        {
            
        }

        public void OnEndDrag(PointerEventData eventData)
        {
            Invoke("Notify", 0.5f);
			if (!OnBoardingStore.Instance.HasSwipedIslands) MKDispatcher.Instance.Dispatch(new MK_ONB_SWIPED_ISLANDS());
        }

        public void OnInitializePotentialDrag(PointerEventData eventData)
        {
        }

        public void OnScroll(PointerEventData eventData)
        {
        }

        void Notify()
        {
            MKDispatcher.Instance.Dispatch(new MK_CATALOG_END_SECTION_DRAG());
        }
    }
}
