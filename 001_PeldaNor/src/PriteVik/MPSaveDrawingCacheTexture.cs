/*
 * Flux action carrying a RenderTexture together with a drawing index.
 */
using FluxUnity;
using UnityEngine;

namespace PriteVik
{
    public class MPSaveDrawingCacheTexture : IFluxAction
    {
        public RenderTexture Tex;
        public int DrawingIndex;
    }
}
