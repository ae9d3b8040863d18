/*
 * Turns a horizontal drag over this UI element into a MoveLeft or MoveRight event. It records the
 * mouse x on pointer-down and compares it on pointer-up, ignoring drags of 30 pixels or less.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.EventSystems;

public class TutorialSlider : MonoBehaviour, IPointerDownHandler, IPointerUpHandler
{
    public UnityEvent MoveLeft;
    public UnityEvent MoveRight;
    private float _DragStart;

    public void OnPointerDown(PointerEventData eventData) {
        _DragStart = Input.mousePosition.x;
    }

    public void OnPointerUp(PointerEventData eventData) {
        float deltaDrag = Input.mousePosition.x - _DragStart;

        if (Mathf.Abs(deltaDrag) > 30) {
            // A rightward drag raises MoveLeft, e.g. from x 100 to 150 gives +50.
            if (deltaDrag > 0) {
                MoveLeft.Invoke();
            } else {
                MoveRight.Invoke();
            }
        }
    }
}
