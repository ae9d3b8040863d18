/*
 * Pulses an overlay image between black and a power color. Start(Color) begins a one-second fade
 * in, and each fade-out restarts the fade in while _Animating is set. DisabledOverlay clears the
 * flag, so the loop ends once the current fade returns to black.
 */
using DG.Tweening;
using FlyAngry;
using UnityEngine;
using UnityEngine.UI;

namespace FlyAngry
{
	public class PowerOverlayControl : MonoBehaviour
	{
		private Image _OverlayImage;
		private bool _Animating;
		private Color _PowerColor;

		void Start()
		{
			if (_OverlayImage == null)
			{
				_OverlayImage = GetComponent<Image>();
			}

			_OverlayImage.color = new Color(0, 0, 0);
			_Animating = false;
		}

		public void Start(Color pColor)
		{
			if (_OverlayImage == null)
			{
				_OverlayImage = GetComponent<Image>();
			}
			_PowerColor = pColor;

			_Animating = true;
			_OverlayImage.color = new Color(0, 0, 0);
			FadeIn();
		}

		public void DisabledOverlay()
		{
			_Animating = false;
		}

		void FadeIn()
		{
			_OverlayImage.DOColor(_PowerColor, 1).OnComplete(() => FadeOut());
		}

		void FadeOut()
		{
			_OverlayImage.DOColor(new Color(0, 0, 0), 1).OnComplete(() =>
				{
					if (_Animating)
					{
						FadeIn();
					}
				});
		}
	}
}
