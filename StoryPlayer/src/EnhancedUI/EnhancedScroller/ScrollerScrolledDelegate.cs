using UnityEngine;
using UnityEngine.UI;

namespace StoryPlayer.EnhancedUI.EnhancedScroller
{
	/// <summary>
	/// Scroller scrolled delegate
	/// </summary>
	/// <remarks>
	/// Called when the scroller moves.
	/// </remarks>
	public delegate void ScrollerScrolledDelegate(EnhancedScroller scroller, Vector2 val, float scrollPosition);
}
