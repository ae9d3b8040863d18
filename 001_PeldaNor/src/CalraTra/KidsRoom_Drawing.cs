/*
 * Represents a drawing placed in the room; Open passes its DrawingName, with a category chosen
 * from Area, to the external interface's OpenDrawingMode.
 */
using MKExternal;
using UnityEngine;

namespace CalraTra 
{
    public class KidsRoom_Drawing : MonoBehaviour
    {
        public KidsRoom_Area Area;
        /// <summary>
        /// For drawings filled in by KidsRoom_DrawingsLoader this holds the image file path.
        /// </summary>
        public string DrawingName;
        public MeshRenderer Renderer;

        public void Open()
        {
            if (string.IsNullOrEmpty(DrawingName))
            {
                Debug.LogError("Failed to open drawing because name is empty");
                return; 
            }

            // Only these three areas map to a category; any other Area value does nothing.
            switch (Area) 
            {
                case KidsRoom_Area.MagicPaint:
                    MKExternalInterface.Instance.OpenDrawingMode.Invoke(DrawingCategory.Magic, DrawingName);
                    break;
                case KidsRoom_Area.FreeDraw:
                    MKExternalInterface.Instance.OpenDrawingMode.Invoke(DrawingCategory.FreeDraw, DrawingName);
                    break;
                case KidsRoom_Area.CameraDraw:
                    MKExternalInterface.Instance.OpenDrawingMode.Invoke(DrawingCategory.Camera, DrawingName);
                    break;
            }
        }
    }
}
