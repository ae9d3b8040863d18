/*
 * Mirrors pointer presses on a UI element into an Animator bool: the named parameter is true while
 * pressed and false on release.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace PeldaNor
{
    public class UIBoolAnimator : MonoBehaviour, IPointerDownHandler, IPointerUpHandler
    {
        [SerializeField]
        private Animator _Animator;
        [SerializeField]
        private string _ParamName;
        
        
        public void OnPointerDown(PointerEventData eventData)
        {
            _Animator.SetBool(_ParamName, true);

        }

        public void OnPointerUp(PointerEventData eventData)
        {
            _Animator.SetBool(_ParamName, false);
        }
    }
}
