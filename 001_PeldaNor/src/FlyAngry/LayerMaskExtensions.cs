/*
 * LayerMask helpers that test whether a layer index, or an object's layer, has its bit set. For
 * example, layer 3 checks bit value 8.
 */
using UnityEngine;

namespace FlyAngry
{
	public static class LayerMaskExtensions
	{
		public static bool IsInLayerMask(this LayerMask mask, int layer)
		{
			return (mask.value & (1 << layer)) > 0;
		}
		public static bool IsInLayerMask(this LayerMask mask, GameObject obj)
		{
			return (mask.value & (1 << obj.layer)) > 0;
		}
	}

}
