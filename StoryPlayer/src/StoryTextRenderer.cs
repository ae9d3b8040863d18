/*
 * Applies a StoryText to a UI text component: content passed through the text delegate,
 * right-to-left mode for the display language, font, size limits, alignment and color. RenderText
 * stores the text and size and applies all of it; ForceTextContentRefresh rewrites only the
 * content.
 */
using System;
using UnityEngine;
using PeldaNor.StoryPlayer;
namespace StoryPlayer
{
	
	[RequireComponent(typeof(RectTransform))]
	public class StoryTextRenderer : MonoBehaviour
	{
		public StoryText Text;
		
		public StoryElementSize TextSize;

		
		private StoryPlayerUIText m_TextRenderer;

		void Awake()
		{
			m_TextRenderer = GetComponent<StoryPlayerUIText>();
			if(m_TextRenderer == null)
			{
				m_TextRenderer = gameObject.AddComponent<StoryPlayerUIText>();
			}
		}

		public void ClearText() {
			m_TextRenderer.text = "";
		}

		
		public void RenderText(StoryText text, StoryElementSize textSize)
		{
			Text = text;

			TextSize = textSize;

			Render();
		}

		public void ForceTextContentRefresh() 
		{
			SetTextContent();
		}

		private void SetTextContent() 
		{
			string textToRender = (string)Text;
			var text = StoryPlayContext.Current.TextRendererDelegate.WillRenderText(textToRender);
			if (text != null) 
			{
				textToRender = text;
			}

			// Turns the two-character sequence backslash n in the stored text into real line
			// breaks.
			textToRender = textToRender.Replace("\\n", "\n");
			m_TextRenderer.text = textToRender;
		}

		private void Render()
		{
			// With no text only RTL is reset; the string shown before and its settings stay in
			// place.
			if(Text == null)
			{
				m_TextRenderer.IsRTL = false;
				return;
			}
			
			StoryLanguage language = StoryPlayContext.Current.CurrentDisplayLanguage;
			m_TextRenderer.IsRTL = language == StoryLanguage.Arabic || language == StoryLanguage.Hebrew;

            SetTextContent();

			m_TextRenderer.resizeTextMinSize = Text.Attributes.MinSize;
			m_TextRenderer.resizeTextMaxSize = Text.Attributes.MaxSize;
			
			m_TextRenderer.fontSize = Text.Attributes.FontSize;

			if(Text.Attributes.Font.FontAsset != null)
			{
				m_TextRenderer.font = Text.Attributes.Font.FontAsset;
			}

			// Best fit is used only for a parent-percentage height with an absolute width; any
			// other combination keeps the fixed font size.
			if(TextSize.HeightType == StoryElementSizeType.ParentPercentage && TextSize.WidthType == StoryElementSizeType.Absolute)
			{
				m_TextRenderer.resizeTextForBestFit = true;
			}
			else 
			{
				m_TextRenderer.resizeTextForBestFit = false;
			}

			m_TextRenderer.alignment = TextAnchor.MiddleCenter;
			m_TextRenderer.color = Text.Attributes.Color.IsValid ? (Color)Text.Attributes.Color : Color.white;
		}
		
	}
}
