/*
 * Relays drag, scroll and potential-drag pointer events from this object to PassThrough through
 * SendMessage, so another object receives input that lands on this one. Begin and end drag also
 * run the optional start and end actions. Those actions run even when PassThrough is null, while
 * the relays are skipped.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

public class DragForward : MonoBehaviour, IBeginDragHandler, IEndDragHandler, IDragHandler, IScrollHandler, IInitializePotentialDragHandler 
{
    public GameObject PassThrough;
    public UnityAction OnDragStartAction;
    public UnityAction OnDragEndAction;
    
    public void OnBeginDrag(PointerEventData eventData)
    {
        if (OnDragStartAction != null)
            OnDragStartAction();

        if (PassThrough == null)
            return;
        
        // SendMessage calls every method with this name on the target's components, and by default
        // it logs an error when none has one.
        PassThrough.SendMessage("OnBeginDrag", eventData);
    }

    public void OnDrag(PointerEventData eventData)
    {
        if (PassThrough == null)
            return;
        
        PassThrough.SendMessage("OnDrag", eventData);
    }

    public void OnEndDrag(PointerEventData eventData)
    {
        if (OnDragEndAction != null)
            OnDragEndAction();

        if (PassThrough == null)
            return;
        
        PassThrough.SendMessage("OnEndDrag", eventData);
    }

    public void OnInitializePotentialDrag(PointerEventData eventData)
    {
        if (PassThrough == null)
            return;
                
        PassThrough.SendMessage("OnInitializePotentialDrag", eventData);
    }

    public void OnScroll(PointerEventData eventData)
    {
        if (PassThrough == null)
            return;
        
        PassThrough.SendMessage("OnScroll", eventData);
    }
}
