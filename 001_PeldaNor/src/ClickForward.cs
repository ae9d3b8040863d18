/*
 * Runs an optional callback when this object is clicked, then re-sends the click through
 * SendMessage to the ForwardTo object; with no target set, neither happens.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;

public class ClickForward : MonoBehaviour, IPointerClickHandler 
{
    public GameObject ForwardTo;
    public UnityAction Callback;

    public void Initialize(GameObject fwdTo, UnityAction cb = null)
    {
        ForwardTo = fwdTo;
        Callback = cb;
    }

    public void OnPointerClick(PointerEventData eventData) 
    {
        if (ForwardTo == null)
            return;

        if (Callback != null)
            Callback();
    
        ForwardTo.SendMessage("OnPointerClick", eventData);
    }
}
