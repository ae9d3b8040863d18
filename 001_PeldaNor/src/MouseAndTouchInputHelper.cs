/*
 * Two pointer click handlers: one invokes a serialized UnityEvent on each click, and the other
 * forwards the click to whatever object lies under the mouse.
 */
using UnityEngine;
using UnityEngine.EventSystems;

/*
 * Allows the call back passed to be call everytime a click is done in the game
 */

public class OnClickHandler : MonoBehaviour, IPointerClickHandler
{
    public UnityEngine.Events.UnityEvent OnClick;

    public void OnPointerClick(PointerEventData eventData)
    {
        Debug.LogError("Click");
        if (OnClick != null) {
            OnClick.Invoke();
        }
    }
}

public class PointerClickRatracedForward : MonoBehaviour, IPointerClickHandler
{
    public void OnPointerClick(PointerEventData eventData)
    {
        RaycastHit hit;
        // Casts from the main camera through Input.mousePosition rather than the event's position,
        // reaching 100 units; it forwards only when the hit object has a click handler.
        if (Physics.Raycast(Camera.main.ScreenPointToRay(Input.mousePosition), out hit, 100)) {
            GameObject go = hit.collider.gameObject;

            if (go != null && go.GetComponent<IPointerClickHandler>() != null) {
                go.SendMessage("OnPointerClick", eventData);
            }
        }
    }
}
