/*
 * Holds the animator's "click" bool true while a pointer is pressed on this UI element and clears
 * it when the pointer is released.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class CatalogItemPointerDownAnimator : MonoBehaviour, IPointerDownHandler, IPointerUpHandler {

    public Animator animator;

    public void OnPointerDown(PointerEventData data)
    {
        animator.SetBool("click", true);
    }
    public void OnPointerUp(PointerEventData data)
    {
        animator.SetBool("click", false);
    }
}
