/*
 * Invokes Callback only when a pointer is released over this object's Button while that Button is
 * not interactable.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.EventSystems;

public class ChildAvatarConfirmationButton : MonoBehaviour, IPointerUpHandler {
	public UnityEvent Callback;

	// Button component
	private Button _Button;

	public void OnPointerUp(PointerEventData eventData) {
		// The Button is fetched on the first release and then reused.
		if(_Button == null) _Button = GetComponent<Button>();

		if(_Button.interactable == false) {
			if(Callback != null) Callback.Invoke();
		}
	}
}
