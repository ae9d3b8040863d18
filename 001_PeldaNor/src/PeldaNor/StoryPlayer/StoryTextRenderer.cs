/*
 * Applies a StoryText's content, size limits, font and colour to a UI Text on the same object,
 * creating that Text if none exists. It also runs in edit mode, where OnValidate renders again
 * once Text, TextSize and the Text component are all set.
 */
using UnityEngine;
using UnityEngine.UI;

namespace PeldaNor.StoryPlayer
{
	[ExecuteInEditMode()]
	[RequireComponent (typeof(RectTransform))]
	public class StoryTextRenderer : MonoBehaviour 
	{

		public StoryText Text;
		public StoryElementSize TextSize;
		Text TextRenderer;

		void Awake ()
		{
			TextRenderer = GetComponent<Text> ();

			if (TextRenderer == null)
				TextRenderer = gameObject.AddComponent<Text> ();
		}

		void OnValidate ()
		{
			if (Text != null && TextSize != null && TextRenderer != null)
				Render ();
		}

		public void RenderText (StoryText Text, StoryElementSize TextSize)
		{
			this.Text = Text;
			this.TextSize = TextSize;

			Render ();
		}

		/// <summary>
		/// Without completeReplace the new string is appended to the story text, not to what is
		/// currently displayed.
		/// </summary>
		public void SetText (string newText, bool completeReplace = false)
		{
			if (completeReplace)
				TextRenderer.text = newText;
			
			else
				TextRenderer.text = (string)Text + newText;
		}
			
		void Render ()
		{
			if (Text == null)
				return;

			TextRenderer.text = (string)Text;

			TextRenderer.resizeTextMinSize = Text.Attributes.MinSize;
			TextRenderer.resizeTextMaxSize = Text.Attributes.MaxSize;
			TextRenderer.fontSize = Text.Attributes.FontSize;

			// The asset exists only after a font load operation filled it from the cache.
			// Otherwise the current font is kept.
			if (Text.Attributes.Font.FontAsset != null)
				TextRenderer.font = Text.Attributes.Font.FontAsset;
			
			// Best fit is enabled only when both dimensions wrap their content.
			if (TextSize.HeightType == StoreTypeExactSize.WrapContent &&
				TextSize.WidthType == StoreTypeExactSize.WrapContent)
				TextRenderer.resizeTextForBestFit = true;
			
			else
				TextRenderer.resizeTextForBestFit = false;
			
			//Aligned default to center
			TextRenderer.alignment = TextAnchor.MiddleCenter;

			if (Text.Attributes.Color.IsValid)
				TextRenderer.color = (Color)Text.Attributes.Color;
			else
				TextRenderer.color = Color.white;
			
		}

		public void Hide ()
		{

		}
	}
}
