/*
 * Gives a UI element a pressed feel. On pointer down it shrinks to 90% scale over 0.2 s, and on
 * pointer up it springs back to full size over 0.3 s with an overshooting ease.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;

namespace StoryPlayer
{
    public class ButtonAnimation : MonoBehaviour, IPointerDownHandler, IPointerUpHandler
    {
        public bool AnimateChild = false;
        private Transform transformToAnimate;
        
        private void Awake()
        {
            // The target is picked once in Awake, so changing AnimateChild afterwards has no
            // effect. The child case needs at least one child to exist.
            if (AnimateChild)
            {
                transformToAnimate = transform.GetChild(0);
            }
            else
            {
                transformToAnimate = transform;
            }
        }
        
        public void OnPointerDown(PointerEventData eventData)
        {
            transformToAnimate.DOScale(0.9f, 0.2f);
        }

        public void OnPointerUp(PointerEventData eventData)
        {
            DOTween.Kill(transform);
            transformToAnimate.DOScale(1, 0.3f).SetEase(Ease.OutBack);
        }
    }
}
