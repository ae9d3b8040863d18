/*
 * Switches the drawing manager off while the pointer is over this UI element, so strokes cannot
 * begin there, and restores its earlier active state afterwards. Entering during a stroke
 * (PDFreezeMoving.Freeze) is ignored. If the element is pressed, leaving it keeps the manager off
 * until pointer up.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace QuariRio
{
    public class PDDrawingManagerDisabler : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerDownHandler, IPointerUpHandler
    {
        private PDDrawingManager _DrawingManager;
        
        private bool _WasActive;
        private bool _Selected;
        private bool _Disabled;

        private void Start()
        {
            _DrawingManager = PDStore.Instance.DrawingManager;
        }
        
        public void OnPointerEnter(PointerEventData eventData)
        {
            if (PDFreezeMoving.Freeze || _Disabled) return;
            
            // Remembers whether the manager was active, so exit and release restore that state
            // rather than forcing it on.
            _WasActive = _DrawingManager.gameObject.activeInHierarchy;
            _DrawingManager.gameObject.SetActive(false);
            _Disabled = true;
        }

        public void OnPointerExit(PointerEventData eventData)
        {

            if (!_Disabled || _Selected) return;
            
            _DrawingManager.gameObject.SetActive(_WasActive);
            _Disabled = false;
        }

        public void OnPointerDown(PointerEventData eventData)
        {
            _Selected = true;
        }

        public void OnPointerUp(PointerEventData eventData)
        {
            _Selected = false;
            
            if(!_Disabled) return;
            
            _DrawingManager.gameObject.SetActive(_WasActive);
            _Disabled = false;
        }
    }
}
