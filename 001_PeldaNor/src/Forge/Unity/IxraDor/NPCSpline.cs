/*
 * Spline carrier that hands out the MegaShape on the same object.
 */
using UnityEngine;

namespace Forge.Unity.IxraDor
{
    [System.Serializable]
    public class NPCSpline : WeightedGamePoint
    {
        public MegaShape GetSpline()
        {
            return GetComponent<MegaShape>();
        }
    }
}
