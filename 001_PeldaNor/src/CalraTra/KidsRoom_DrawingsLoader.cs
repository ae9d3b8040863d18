/*
 * Fills preset scene slots with drawings the user saved. On Start it asks the external interface
 * for free-draw and camera drawing file paths and pairs them with FreeDrawings and PhotoDrawings
 * by position. Paths or slots beyond the shorter list are ignored, and a path whose file is
 * missing skips that slot. Each filled slot gets its own material showing the image, is activated,
 * and is tagged with its area and path so that opening it reopens the same drawing.
 */
using MKExternal;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace CalraTra 
{
    public class KidsRoom_DrawingsLoader : MonoBehaviour
    {
        public List<KidsRoom_Drawing> FreeDrawings;
        public List<KidsRoom_Drawing> PhotoDrawings;
        public Material DrawingMaterial;

        void Start()
        {
            List<string> freeDrawingsPaths = MKExternalInterface.Instance.GetDrawings(DrawingCategory.FreeDraw);
            List<string> photoDrawingsPaths = MKExternalInterface.Instance.GetDrawings(DrawingCategory.Camera);

            // A null or empty list from the interface leaves every slot of that kind untouched.
            if(freeDrawingsPaths != null && freeDrawingsPaths.Count > 0)
            {
                for(int i = 0; i < FreeDrawings.Count && i < freeDrawingsPaths.Count; i++)
                {
                    if (!File.Exists(freeDrawingsPaths[i]))
                    {
                        continue;
                    }

                    SetupDrawing(KidsRoom_Area.FreeDraw, FreeDrawings[i], freeDrawingsPaths[i]);

                }
            }

            if (photoDrawingsPaths != null && photoDrawingsPaths.Count > 0)
            {
                for (int i = 0; i < PhotoDrawings.Count && i < photoDrawingsPaths.Count; i++)
                {
                    if (!File.Exists(photoDrawingsPaths[i]))
                    {
                        continue;
                    }

                    SetupDrawing(KidsRoom_Area.CameraDraw, PhotoDrawings[i], photoDrawingsPaths[i]);
                }
            }
        }

        private void SetupDrawing(KidsRoom_Area area, KidsRoom_Drawing drawing, string drawingPath)
        {
            byte[] imageData = File.ReadAllBytes(drawingPath);
            // The 1x1 size is a placeholder; LoadImage resizes the texture to the decoded PNG or
            // JPG.
            Texture2D texture = new Texture2D(1, 1);
            texture.LoadImage(imageData);
            texture.Apply();

            // A copy per slot, so setting mainTexture does not change the shared DrawingMaterial
            // or the other slots.
            Material material = Instantiate(DrawingMaterial);
            material.mainTexture = texture;

            drawing.gameObject.SetActive(true);
            drawing.Area = area;
            drawing.DrawingName = drawingPath;
            drawing.Renderer.material = material;
        }
    }
}
