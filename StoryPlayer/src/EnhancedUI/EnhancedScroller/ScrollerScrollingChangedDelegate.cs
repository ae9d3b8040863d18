using UnityEngine;
using UnityEngine.UI;

namespace StoryPlayer.EnhancedUI.EnhancedScroller
{
	/// <summary>
	/// Scroller scrolling changed delegate
	/// </summary>
	/// <remarks>
	/// Called when scrolling starts or stops.
	/// </remarks>
	public delegate void ScrollerScrollingChangedDelegate(EnhancedScroller scroller, bool scrolling); 
}
