/*
 * Places an element inside its parent from a StoryElementTransform. The alignment picks one anchor
 * point, with anchorMin equal to anchorMax, so the element never stretches with its parent. The
 * distances become anchoredPosition, with their signs flipped so they measure inward from a top or
 * right edge. The pivot comes from its own settings, and the rotation is set about the Z axis.
 * Render relies on Awake having cached the RectTransform.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using PeldaNor.StoryPlayer;

namespace StoryPlayer {
	[RequireComponent (typeof(RectTransform))]
	public class StoryElementTransformRenderer : MonoBehaviour {
		public StoryElementTransform ElementTransform;
		private RectTransform RectTransform;

		private void Awake () {
			RectTransform = GetComponent<RectTransform>();
		}

		public void RenderTransform (StoryElementTransform ElementTransform) {
			this.ElementTransform = ElementTransform;
			Render ();
		}

		private void Render () {
			Vector2 anchor;
			CalcAnchorPoint (ElementTransform.Position.VerticalAlignment, ElementTransform.Position.HorizontalAlignment, out anchor);

			Vector2 distance = new Vector2 (ElementTransform.Position.HorizontalDistance, ElementTransform.Position.VerticalDistance);
			// The distance must be processed with the same alignments used for the anchor, or the
			// sign flips would point away from the wrong edge.
			distance = GetProcessedDistance (distance, ElementTransform.Position.VerticalAlignment, ElementTransform.Position.HorizontalAlignment);

			// anchoredPosition is the pivot's offset from the anchor, so the pivot decides which
			// point of the element lands at that distance. Example: Right alignment, right pivot
			// and HorizontalDistance 20 give x = -20, so the right edge sits 20 units inside the
			// parent's right edge.
			RectTransform.pivot = GetPivotVector (ElementTransform.Pivot);
			RectTransform.anchorMax = anchor;
			RectTransform.anchorMin = anchor;
			RectTransform.anchoredPosition = distance;
			// This replaces any earlier rotation instead of adding to it. The angle is in degrees
			// and turns the element about the pivot set above.
			RectTransform.localRotation = Quaternion.AngleAxis (ElementTransform.Rotation, Vector3.forward);
		}

		/// <summary>
		/// Top/Center/Bottom map to y 1/0.5/0, and Left/Center/Right map to x 0/0.5/1. Any other
		/// value leaves 0.
		/// </summary>
		private void CalcAnchorPoint (VerticalAlignment VerticalAlignment, HorizontalAlignment HorizontalAlignment, out Vector2 AnchorPoint) {
			AnchorPoint = Vector2.zero;

			if (VerticalAlignment == VerticalAlignment.Top) {
				AnchorPoint.y = 1.0f;
			} else if (VerticalAlignment == VerticalAlignment.Center) {
				AnchorPoint.y = 0.5f;
			} else if (VerticalAlignment == VerticalAlignment.Bottom) {
				AnchorPoint.y = 0.0f;
			}

			if (HorizontalAlignment == HorizontalAlignment.Left) {
				AnchorPoint.x = 0f;
			} else if (HorizontalAlignment == HorizontalAlignment.Center) {
				AnchorPoint.x = 0.5f;
			} else if (HorizontalAlignment == HorizontalAlignment.Right) {
				AnchorPoint.x = 1.0f;
			}
		}

		/// <summary>
		/// Unrecognised pivot values fall back to 0, meaning left or bottom.
		/// </summary>
		private Vector2 GetPivotVector (StoryElementTransformPivot pivot) {
			// x
			float squareX = 0;
			// Pivot values are separate from the alignment values, so an element can be anchored
			// to one edge while pivoting on its center or on the opposite side.
			if (pivot.HorizontalPivot == StoryElementTransformHorizontalPivot.Left) {
				squareX = 0;
			} else if (pivot.HorizontalPivot == StoryElementTransformHorizontalPivot.Center) {
				squareX = 0.5f;
			} else if (pivot.HorizontalPivot == StoryElementTransformHorizontalPivot.Right) {
				squareX = 1f;
			}

			// y
			float squareY = 0;
			if (pivot.VerticalPivot == StoryElementTransformVerticalPivot.Bottom) {
				squareY = 0;
			} else if (pivot.VerticalPivot == StoryElementTransformVerticalPivot.Center) {
				squareY = 0.5f;
			} else if (pivot.VerticalPivot == StoryElementTransformVerticalPivot.Top) {
				squareY = 1f;
			}

			return new Vector2 (squareX, squareY);
		}

		/// <summary>
		/// Distances point inward from the aligned edge. Example: Top alignment with
		/// VerticalDistance 40 gives y = -40, which is 40 units below the top. Center, Left and
		/// Bottom keep their sign.
		/// </summary>
		private Vector2 GetProcessedDistance (Vector2 originalDistance, VerticalAlignment VerticalAlignment, HorizontalAlignment HorizontalAlignment) {
			Vector2 finalDistance = originalDistance;

			if (VerticalAlignment == VerticalAlignment.Top) {
				finalDistance.y = -finalDistance.y;
			}

			// Right mirrors the Top case on the x axis. Example: HorizontalDistance 30 becomes x =
			// -30, which is 30 units left of the parent's right edge.
			if (HorizontalAlignment == HorizontalAlignment.Right) {
				finalDistance.x = -finalDistance.x;
			}

			return finalDistance;
		}

		public void Hide () { }
	}
}
