/*
 * Reacts to pointer down on a UI element. It can flash the target image to the pressed colour and
 * fade it back over half a second. It then raises the configured UnityEvent.
 */
using DG.Tweening;
using GarneLia;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;
namespace GarneLia
{
	
    public class OnClickControl : MonoBehaviour, IPointerDownHandler
	{
		public bool Animate;
        public Image TargetImage;
        public Color NormalColor;
        public Color PressedColor;

        private Tweener _ColorChange;

        public UnityEvent OnPointerDownEvent;
        public void OnPointerDown(PointerEventData eventData)
        {
            if (Animate)
            {
                this.TargetImage.color = this.PressedColor;

                if (_ColorChange != null)
                {
                    // Stops an unfinished fade without completing it, so rapid presses restart
                    // from the pressed colour.
                    _ColorChange.Kill(false);
                }

                _ColorChange = this.TargetImage.DOColor(this.NormalColor, 0.5f);
            }

            if (OnPointerDownEvent != null)
            {
                OnPointerDownEvent.Invoke();
            }
        }
    }
}
