/*
 * Implements one palette cell of the horizontal scroller; clicking its button dispatches
 * DA_COLOR_SELECTED with the cell's color. Each LateUpdate, it evaluates an animation curve at the
 * cell's normalized horizontal place in the scroller and sets the inner child's vertical offset
 * from the result. DAPaletteRenderer sets Color and ParentScroller when it hands out the cell, and
 * calls VisibilityChanged when the scroller shows or hides it.
 */
using UnityEngine;
using UnityEngine.UI;
using FluxUnity;
using StoryPlayer.EnhancedUI.EnhancedScroller;

namespace StoryPlayer.DrawingActivity
{
	public class DAColorPickRenderer : EnhancedScrollerCellView
	{
		public Color32 Color
		{
			get { return ColorImage.color; }
			set { ColorImage.color = value; }
		}

		public RectTransform InnerChildTransform;
		public AnimationCurve VerticalDisplacementWithHorizontalDistance;

		public Image			ColorImage;
		public Button			Button;
		public AudioSource		SpinningClickAudioSource;
		public EnhancedScroller ParentScroller;

		private bool			m_JustBecameVisible;
		private RectTransform	m_Rect;

		private void Awake()
		{
			// The lambda reads Color at click time, so a reused cell dispatches the color it
			// currently shows.
			Button.onClick.AddListener(() => FluxDispatcher<SPDispatcher>.Instance.Dispatch (new DA_COLOR_SELECTED() {Color = this.Color}));
			m_Rect = GetComponent<RectTransform>();
		}

		public void VisibilityChanged()
		{
			gameObject.SetActive(active);
			
			UpdateVerticalDisplacement();
			m_JustBecameVisible = true;

			if(active)
			{
				SpinningClickAudioSource.Play();
			}
		}

		private void LateUpdate ()
		{
			UpdateVerticalDisplacement();
		}

		private void UpdateVerticalDisplacement()
		{
			// This flag is set by VisibilityChanged right after it has already updated the offset,
			// so the next LateUpdate skips one update.
			if(m_JustBecameVisible)
			{
				m_JustBecameVisible = false;
				return;
			}

			Vector2 inChildPos = InnerChildTransform.anchoredPosition;
			float normalizedPos = NormalizedPosInScroller;
			float vPos = VerticalDisplacementWithHorizontalDistance.Evaluate(normalizedPos);
			inChildPos.y = vPos;
			InnerChildTransform.anchoredPosition = inChildPos;
		}

		private float NormalizedPosInScroller
		{
			get
			{
				float startPos, endPos;
				ParentScroller.CalculateStartAndEndPosition(out startPos, out endPos);

				// Moving the start back by one cell width widens the range. For example, with
				// start 0, end 1000 and width 100, the range becomes -100..1000, and a cell at x =
				// 450 maps to 550/1100 = 0.5.
				startPos -= m_Rect.sizeDelta.x;
				                             
				Vector2 pos = m_Rect.anchoredPosition; 
				float diffFromCenter = pos.x - startPos;
				float totalHorizontalArea = endPos - startPos;

				float normalizedPos = diffFromCenter / totalHorizontalArea;

				return normalizedPos;
			}
		}
	}
}
