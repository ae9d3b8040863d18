using UnityEngine;
using UnityEngine.UI;

namespace StoryPlayer.EnhancedUI.EnhancedScroller
{
	/// <summary>
	/// Scroller snapped delegate
	/// </summary>
	public delegate void ScrollerSnappedDelegate(EnhancedScroller scroller, int cellIndex, int dataIndex); 
}
