/*
 * Turns the ADDrawingManager object off while the pointer is over this UI element, so no stroke
 * can begin there, and turns it back on afterwards. The manager's state before the first disable
 * is remembered and restored. A press on the element keeps drawing disabled after the pointer
 * leaves, until the button is released.
 */
namespace DorraFen
{
    using UnityEngine;
    using UnityEngine.EventSystems;

    public class ADDrawingManagerDisabler : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerDownHandler, IPointerUpHandler
    {
        private ADDrawingManager _DrawingManager;

        private bool _WasActive;
        private bool _Selected;
        private bool _Disabled;

        private void Start()
        {
            _DrawingManager = ADStore.Instance.DrawingManager;
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            // Entering during a stroke, when ADFreezeMoving.Freeze is set, leaves drawing alone.
            if (ADFreezeMoving.Freeze)
            {
                return;
            }
            if (!_Disabled)
            {
                _WasActive = _DrawingManager.gameObject.activeInHierarchy;
            }
            _DrawingManager.gameObject.SetActive(false);
            _Disabled = true;
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            if (!this._Disabled || this._Selected)
            {
                return;
            }
            _DrawingManager.gameObject.SetActive(_WasActive);
            _Disabled = false;
        }

        public void OnPointerDown(PointerEventData eventData)
        {
            this._Selected = true;
        }

        public void OnPointerUp(PointerEventData eventData)
        {
            this._Selected = false;
            if (!this._Disabled)
            {
                return;
            }
            _DrawingManager.gameObject.SetActive(_WasActive);
            _Disabled = false;
        }
    }
}
