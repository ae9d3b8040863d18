/*
 * A scroll rect that ignores drags while more than one finger touches the screen.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace FlyAngry
{
	public class MapScrollRect : UnityEngine.UI.ScrollRect
	{
		public override void OnBeginDrag(PointerEventData eventData)
		{
			if (Input.touchCount > 1)
				return;

			base.OnBeginDrag(eventData);
		}

		public override void OnDrag(PointerEventData eventData)
		{
			if (Input.touchCount > 1)
			{
				// A second finger ends a drag already in progress instead of just pausing it.
				OnEndDrag(eventData);
				return;
			}

			base.OnDrag(eventData);
		}
	}
}
