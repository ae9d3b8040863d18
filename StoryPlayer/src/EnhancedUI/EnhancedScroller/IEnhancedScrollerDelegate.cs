using UnityEngine;
using UnityEngine.UI;

namespace StoryPlayer.EnhancedUI.EnhancedScroller
{
	/// <summary>
	/// Enhanced scroller delegate
	/// </summary>
	public interface IEnhancedScrollerDelegate
	{
		/// <summary>
		/// Gets the number of cells.
		/// </summary>
		/// <param name="scroller">Scroller.</param>
		/// <returns>The number of cells.</returns>
		int GetNumberOfCells(EnhancedScroller scroller);

		/// <summary>
		/// Gets the cell size.
		/// </summary>
		/// <param name="scroller">Scroller.</param>
		/// <param name="dataIndex">Data index.</param>
		/// <returns></returns>
		float GetCellViewSize(EnhancedScroller scroller, int dataIndex);

		/// <summary>
		/// Gets the cell view.
		/// </summary>
		/// <param name="scroller">Scroller.</param>
		/// <param name="dataIndex">Data index.</param>
		/// <param name="cellIndex">Cell index.</param>
		/// <returns>The cell view.</returns>
		EnhancedScrollerCellView GetCellView(EnhancedScroller scroller, int dataIndex, int cellIndex);
	}
}
