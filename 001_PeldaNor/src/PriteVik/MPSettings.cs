/*
 * Keeps the colouring game's defaults in an asset: tool, colour, the gallery of pages, the blank
 * free-drawing page, line and bucket materials, brush texture and canvas size.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace PriteVik
{
    [CreateAssetMenu(fileName = "MPSettings", menuName = "Data/MP Settings", order = 1)]
    public class MPSettings : ScriptableObject
    {
        public MPTool DefaultPaintTool = MPTool.Brush;
        public Color StartColor = Color.red;
        public MPGallery Gallery = new MPGallery();
        public MPDrawing EmptyDrawing = new MPDrawing { IsFreeDrawing = true };
        public Material LineMaterial;
        public Material BucketFill;
        public Texture2D BrushTexture;
        public Vector2 PaintCanvasSize = new Vector2(1280, 720);
    }

    /// <summary>
    /// The colouring pages in gallery order; each drawing's Index is its place in the list.
    /// </summary>
    [Serializable]
    public class MPGallery : ISerializationCallbackReceiver
    {
        public List<MPDrawing> Drawings = new List<MPDrawing>();

        public void OnBeforeSerialize()
        {
        }

        public void OnAfterDeserialize()
        {
            for (int i = 0; i < Drawings.Count; i++)
            {
                // Renumbering on every load keeps Index equal to list position even after pages
                // are reordered in the asset.
                Drawings[i].Index = i;
            }
        }
    }
}
