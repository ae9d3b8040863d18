using System;
using UnityEngine;

namespace MeldeRia
{
    /// <summary>
    /// CameraFeed shows the camera before the photo is taken; Main paints over it; the pencil box
    /// opens in ColorPencilSet.
    /// </summary>
    public enum PPUIState
    {
        None,
        CameraFeed,
        Main,
        Paint,
        ColorPencilSet
    }

    [Serializable]
    public class PPSettings
    {
        public Color StartColor = Color.red;
        public Texture2D BrushTexture;
        public Vector2 PaintCanvasSize = new Vector2(1280, 720);
    }
}
