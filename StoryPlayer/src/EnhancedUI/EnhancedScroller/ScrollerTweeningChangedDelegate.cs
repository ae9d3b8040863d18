using UnityEngine;
using UnityEngine.UI;

namespace StoryPlayer.EnhancedUI.EnhancedScroller
{
	/// <summary>
	/// Scroller tweening changed delegate
	/// </summary>
	/// <remarks>
	/// Called when tweening starts and stops.
	/// </remarks>
	public delegate void ScrollerTweeningChangedDelegate(EnhancedScroller scroller, bool tweening); 
}
