/*
 * Effect that blends the camera's background color and each listed material's color between a from
 * color and a to color. An interpolation of 0.5 gives the midpoint. Runs in edit mode as well.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

namespace PeldaNor.Utils
{
    [ExecuteInEditMode]
    public class BackgroundColorMixer : EffectController
    {
        [Serializable]
        public class Background
        {
            public Material BackgroundMaterial;
            public Color ColorFrom;
            public Color ColorTo;
        }
        public Camera MainCamera;
        public Color CameraFrom, CameraTo;
        public List<Background> Backgrounds;
        public override void ApplyChanges(float interpolation)
        {
            // The camera is optional.
            if (MainCamera != null)
                MainCamera.backgroundColor = Color.Lerp(CameraFrom, CameraTo, interpolation);

            foreach (var background in Backgrounds)
            {
                background.BackgroundMaterial.color = Color.Lerp(background.ColorFrom, background.ColorTo, interpolation);
            }
        }
    }
}
