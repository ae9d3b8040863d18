/*
 * Fills the object's Image with Color, adding the Image if needed; because of ExecuteInEditMode,
 * OnValidate repaints it whenever the color is edited in the inspector.
 */
using UnityEngine;
using UnityEngine.UI;

namespace PeldaNor.StoryPlayer
{
    [RequireComponent(typeof(RectTransform))]
    [ExecuteInEditMode]
    public class StoryColorRenderer : MonoBehaviour
    {
        public Color Color;

        private void Awake()
        {
        }

		private void OnValidate()
		{
			Render();
		}

        public void RenderColor(Color Color)
		{
			this.Color = Color;
			Render();
		}

        private void Render()
        {
            Image image = gameObject.EnsureComponent<Image>();
            image.color = Color;
        }

        public void Hide()
        {
        }
    }
}
