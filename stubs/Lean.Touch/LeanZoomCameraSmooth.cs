// Stand-in for Lean Touch (touch-input asset): the smooth camera-zoom component, holding the zoom limits the project sets.
using UnityEngine;

namespace Lean.Touch
{
    public partial class LeanZoomCameraSmooth : MonoBehaviour
    {
        public float Minimum;
        public float Maximum;
    }
}
