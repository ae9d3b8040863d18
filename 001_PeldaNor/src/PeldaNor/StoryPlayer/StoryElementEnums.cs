/*
 * Sizing modes and horizontal and vertical alignment options for story elements.
 */
using UnityEngine;
using UnityEngine.UI;

namespace PeldaNor.StoryPlayer {
	public enum StoryElementSizeType {
		Absolute,
		FitContent
	}

	public enum HorizontalAlignment
	{
		Left,
		Center,
		Right
	}

	public enum VerticalAlignment
	{
		Top,
		Center,
		Bottom
	}
}
