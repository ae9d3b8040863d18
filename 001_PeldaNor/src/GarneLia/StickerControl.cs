/*
 * Places the sticker at a position and, among the children of its first child, shows only the one
 * mapped to the given vehicle type, hiding every other.
 */
using UnityEngine;

namespace GarneLia
{
	public class StickerControl : MonoBehaviour
	{
		public VehicleStickerictionary Stickers;

		public void Set(VehicleType vType, Vector3 pos)
		{
			this.transform.position = pos;
			var stickerRoot = transform.GetChild(0);
			for ( var i = 0; i < stickerRoot.childCount; i++)
			{
				var go = stickerRoot.GetChild(i).gameObject;
				go.SetActive( go == Stickers[vType]);
			}
		}
	}
	
	[System.Serializable]
	public class VehicleStickerictionary : SDictionary<VehicleType, GameObject>
	{
	}
}
