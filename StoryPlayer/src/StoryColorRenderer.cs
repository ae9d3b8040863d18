/*
 * Fills the object's UI Image with a given color, adding the Image if missing; Hide does nothing.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace StoryPlayer {
	[RequireComponent(typeof(RectTransform))]
	public class StoryColorRenderer : MonoBehaviour {
		public Color Color;

		private void Awake() {
		}

		public void RenderColor(Color Color) {
			this.Color = Color;
			Render();
		}

		private void Render() {
			Image img = gameObject.EnsureComponent<Image>();
			img.color = Color;
		}

		public void Hide() { }
	}
}
