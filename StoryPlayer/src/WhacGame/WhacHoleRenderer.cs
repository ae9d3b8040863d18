/*
 * One hole of the board. PopUp shows the first frame of an item and its back layer, then schedules
 * GoDown after the up time. A tap while the item is up shows the whacked frame, cuts the stay to
 * 0.3 s and dispatches a whack; any other tap dispatches a miss. IsUp tells the board which holes
 * are free.
 */
using FluxUnity;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace StoryPlayer.WhacGame
{
	/// <summary>
	/// One hole: an item pops up for a while; a tap on it whacks it, a tap on the empty hole misses.
	/// </summary>
	public class WhacHoleRenderer : MonoBehaviour, IPointerClickHandler
	{
		public Image ItemImage;
		public Image BackLayerImage;

		public bool IsUp { get; private set; }

		private WhackItem m_Item;

		public void PopUp(WhackItem item, float upTime)
		{
			m_Item = item;
			IsUp = true;
			ItemImage.sprite = FirstSprite(item.ItemAnimation);
			ItemImage.gameObject.SetActive(true);
			if (BackLayerImage != null)
			{
				BackLayerImage.sprite = FirstSprite(item.BackLayerAnim);
				BackLayerImage.gameObject.SetActive(item.BackLayerAnim != null);
			}
			// Cancelling first keeps an earlier scheduled GoDown from hiding the new item too
			// soon.
			CancelInvoke("GoDown");
			Invoke("GoDown", upTime);
		}

		public void OnPointerClick(PointerEventData eventData)
		{
			if (IsUp)
			{
				// IsUp is cleared at once, so a second tap during the 0.3 s counts as a miss
				// rather than a second whack.
				IsUp = false;
				if (m_Item.WhackedAnim != null)
					ItemImage.sprite = FirstSprite(m_Item.WhackedAnim);
				CancelInvoke("GoDown");
				Invoke("GoDown", 0.3f);
				FluxDispatcher<SPDispatcher>.Instance.Dispatch(new WHAC_ITEM_WHACKED());
			}
			else
			{
				FluxDispatcher<SPDispatcher>.Instance.Dispatch(new WHAC_ITEM_MISSED());
			}
		}

		private void GoDown()
		{
			IsUp = false;
			ItemImage.gameObject.SetActive(false);
			if (BackLayerImage != null)
				BackLayerImage.gameObject.SetActive(false);
		}

		private static Sprite FirstSprite(AnimatedSprite animation)
		{
			return animation != null && animation.SpriteList != null && animation.SpriteList.Count > 0 ? animation.SpriteList[0] : null;
		}
	}
}
