/*
 * Shared base for waypoints and splines: an accepted-size mask plus run-time busy and weight state
 * used for weighted random picks.
 */
using UnityEngine;

namespace Forge.Unity.IxraDor
{
    [System.Serializable]
    public class WeightedGamePoint : MonoBehaviour
    {
        [EnumFlagsField]
        public FishesTable.FishSizeMask acceptedFishSize;

        /// <summary>
        /// Not serialized, so these values exist only at run time and start from these defaults
        /// whenever the object loads.
        /// </summary>
        [System.NonSerialized, HideInInspector]
        public bool busy = false;

        [System.NonSerialized, HideInInspector]
        public float weight = 1f;
        [System.NonSerialized, HideInInspector]
        public float currentWeight = 1f;
    }
}
