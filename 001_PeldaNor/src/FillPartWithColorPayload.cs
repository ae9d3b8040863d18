/*
 * Bundles a drawing part index with the Color to fill that part.
 */
using UnityEngine;

public struct FillPartWithColorPayload
{
    public int DrawingPartIndex;
    public Color Color;
}
