// Stand-in for Unity Standard Assets image effects: the colour-lookup camera effect, keeping its strength (nothing is rendered).
using UnityEngine;

namespace UnityStandardAssets.ImageEffects
{
    public partial class ColorCorrectionLookup : MonoBehaviour
    {
        public float Strength;
    }
}
