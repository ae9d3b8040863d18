/*
 * Pulses an overlay image between black and a power colour, one second each way, until disabled.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
namespace GarneLia
{

    public class PowerOverlayControl : MonoBehaviour
	{
        Image _OverlayImage;
        bool _Animating;
        private Color _PowerColor;

        private void Start()
        {
            if (_OverlayImage == null)
            {
                _OverlayImage = GetComponent<Image>();
            }
            _OverlayImage.color = Color.black;

            _Animating = false;
        }

        /// <summary>
        /// Overload that begins the pulse; it is not the Unity Start message. It fetches the image
        /// itself in case it runs before that message.
        /// </summary>
        public void Start(Color pColor)
        {
            if (_OverlayImage == null)
            {
                _OverlayImage = GetComponent<Image>();
            }

            _PowerColor = pColor;

            _Animating = true;
            this._OverlayImage.color = Color.black;
            FadeIn();
        }

        /// <summary>
        /// Only clears the flag. The loop stops after the next fade back to black finishes, so the
        /// overlay ends black.
        /// </summary>
        public void DisabledOverlay()
        {
            _Animating = false;
        }

        private void FadeIn()
        {         
            _OverlayImage.DOColor(_PowerColor, 1).OnComplete(() => FadeOut());            
        }

        private void FadeOut()
        {
            _OverlayImage.DOColor(Color.black, 1).OnComplete(() =>
            {
                if (_Animating)
                {
                    FadeIn();
                }
            });            
        }
    }
}
