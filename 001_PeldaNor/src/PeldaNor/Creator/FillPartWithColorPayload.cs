using UnityEngine;

namespace PeldaNor.Creator
{
    /// <summary>
    /// Payload of CREATOR_FILL_WITH_COLOR: which part of the current drawing gets which colour.
    /// </summary>
    public class FillPartWithColorPayload
    {
        public int DrawingPartIndex;
        public Color Color;
    }
}
