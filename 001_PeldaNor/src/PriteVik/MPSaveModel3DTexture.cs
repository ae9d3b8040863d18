/*
 * Carries the painting's texture; dispatched when the UI enters Model3D.
 */
using FluxUnity;
using UnityEngine;

namespace PriteVik
{
    public class MPSaveModel3DTexture : IFluxAction
    {
        public Texture Texture;
    }
}
