/*
 * Tests whether a layer index, or an object's layer, has its bit set in a LayerMask.
 */
using UnityEngine;

namespace GarneLia
{
    public static class LayerMaskExtensions
    {
        public static bool IsInLayerMask(this LayerMask mask, int layer)
        {
            // Layer n corresponds to bit 1 << n. For example, layer 3 checks the value 8.
            return 0 < (mask.value & (1 << layer));
        }

        public static bool IsInLayerMask(this LayerMask mask, GameObject obj)
        {
            return 0 < (mask.value & (1 << obj.layer));
        }
    }
}
