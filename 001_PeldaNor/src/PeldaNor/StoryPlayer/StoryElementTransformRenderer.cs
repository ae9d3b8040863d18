/*
 * Places an element inside its parent from its alignment, distances and rotation. The alignment
 * picks an anchor point at a corner, an edge midpoint or the centre. Both anchor corners are set
 * to that point, so the element never stretches. The distances are padded by half the element's
 * absolute size, sign-flipped for top and right, and become the anchored position, so a positive
 * distance moves the element inward from the edge it is aligned to.
 */
using UnityEngine;

namespace PeldaNor.StoryPlayer
{
    [RequireComponent(typeof(RectTransform))]
    [ExecuteInEditMode]
    public class StoryElementTransformRenderer : MonoBehaviour
    {
        public StoryElementTransform ElementTransform;
        
        /// <summary>
        /// Size passed with the last RenderTransform call; being private and unserialized, it is
        /// what OnValidate renders with.
        /// </summary>
        private StoryElementSize ElementSize;
        
        private RectTransform RectTransform;
        
        private void Awake()
        {
            RectTransform = GetComponent<RectTransform>();
        }
        
        private void OnValidate()
        {
            if (RectTransform == null)
            {
                RectTransform = GetComponent<RectTransform>();
            }
            Render();
        }

        public void RenderTransform(StoryElementTransform ElementTransform, StoryElementSize ElementSize)
        {
            this.ElementSize = ElementSize;
            this.ElementTransform = ElementTransform;
            Render();
        }

        void Render()
        {
            Vector2 AnchorPoint;
            CalcAnchorPoint(ElementTransform.Position.VerticalAlignment, ElementTransform.Position.HorizontalAlignment, out AnchorPoint);
            
            Vector2 UnprocessedDistance = new Vector2(ElementTransform.Position.HorizontalDistance, ElementTransform.Position.VerticalDistance);
            // On a non-centre axis with an absolute size, half the size is added so the distance
            // reaches the element's near edge when its pivot is centred; fit-content axes get no
            // padding.
            if (ElementSize.WidthType == StoryElementSizeType.Absolute && ElementTransform.Position.HorizontalAlignment != HorizontalAlignment.Center)
            {
                UnprocessedDistance.x += (ElementSize.Width / 2f);
            }
            if (ElementSize.HeightType == StoryElementSizeType.Absolute && ElementTransform.Position.VerticalAlignment != VerticalAlignment.Center)
            {
                UnprocessedDistance.y += (ElementSize.Height / 2f);
            }
            
            // Example: Right alignment, a distance of 50 and an absolute width of 200 give 50 +
            // 100 = 150, flipped to -150 from the right-edge anchor.
            Vector2 MyDistance = GetProcessedDistance(UnprocessedDistance, ElementTransform.Position.VerticalAlignment, ElementTransform.Position.HorizontalAlignment);
            
            RectTransform.anchorMax = AnchorPoint;
            RectTransform.anchorMin = AnchorPoint;
            
            //set position of element
            RectTransform.anchoredPosition = MyDistance;
            
            // AngleAxis takes degrees, so Rotation is in degrees about the z axis.
            transform.localRotation = Quaternion.AngleAxis (ElementTransform.Rotation, Vector3.forward);
        }

		void CalcAnchorPoint(VerticalAlignment VerticalAlignment, HorizontalAlignment HorizontalAlignment, out Vector2 AnchorPoint)
		{
			// An alignment value outside the three handled for each axis leaves that coordinate at
			// 0, the bottom or left.
			AnchorPoint = Vector2.zero;

			if (VerticalAlignment == VerticalAlignment.Top)
			{
				AnchorPoint.y = 1;
			}
			else if (VerticalAlignment == VerticalAlignment.Center)
			{
				AnchorPoint.y = 0.5f;
			}
			else if (VerticalAlignment == VerticalAlignment.Bottom)
			{
				AnchorPoint.y = 0;
			}

			if (HorizontalAlignment == HorizontalAlignment.Left)
			{
				AnchorPoint.x = 0;
			}
			else if (HorizontalAlignment == HorizontalAlignment.Center)
			{
				AnchorPoint.x = 0.5f;
			}
			else if (HorizontalAlignment == HorizontalAlignment.Right)
			{
				AnchorPoint.x = 1;
			}
		}

		Vector2 GetProcessedDistance(Vector2 originalDistance, VerticalAlignment VerticalAlignment, HorizontalAlignment HorizontalAlignment)
		{
			var AnchoredPosition = originalDistance;
			// Anchored y grows upward, so a top-aligned distance is negated to move down from the
			// top; Right likewise negates x, while Bottom and Left keep their sign.
			if (VerticalAlignment == VerticalAlignment.Top)
			{
				AnchoredPosition.y = -AnchoredPosition.y;
			}

			if (HorizontalAlignment == HorizontalAlignment.Right)
			{
				AnchoredPosition.x = -AnchoredPosition.x;
			}
			return AnchoredPosition;
		}

        public void Hide()
        {
        }
    }
}
