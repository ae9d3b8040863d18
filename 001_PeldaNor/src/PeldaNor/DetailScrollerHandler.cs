/*
 * Feeds the current PlanetItem's detail entries to an EnhancedScroller as full-width pages, and
 * drives a pip bar that marks the snapped page. OnEnable wires the delegate and callbacks once,
 * then reloads from PlanetStore.CurrentItem on every enable. Cells are only fetched in
 * GetCellView. They receive their data, or are cleared, in the visibility callback, which indexes
 * m_DetailList by dataIndex, so the list and the scroller's cell count must stay in step.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Flux;
using StoryPlayer.EnhancedUI.EnhancedScroller;

namespace PeldaNor
{
	[RequireComponent(typeof(EnhancedScroller))]
	public class DetailScrollerHandler : MonoBehaviour, IEnhancedScrollerDelegate
	{
		public RectTransform CanvasRect;
		private EnhancedScroller m_Scroller;
		public EnhancedScrollerCellView cellViewPrefab;
		private List<DetailInfo> m_DetailList;
		public PipBarHandler PipBarHandler;

		private void OnEnable()
		{
			// Wiring happens only on the first enable; later enables only reload the data.
			if (m_Scroller == null)
			{
				m_Scroller = this.GetComponent<EnhancedScroller> ();
				m_Scroller.Delegate = this;
				m_Scroller.cellViewVisibilityChanged = this.CellViewVisibilityChanged;
				m_Scroller.scrollerSnapped = OnSnap;
			}
			if (PlanetStore.Instance.CurrentItem != null)
			{
				this.UpdateData (PlanetStore.Instance.CurrentItem);
			}
		}

		private void UpdateData(PlanetItem pItem)
		{
			this.Log ("UpdateData");
			if (pItem == null)
			{
				this.Log ("pItem is nuull");
			}
			if (pItem.AnsweredItems == null || pItem.UnAnsweredItems == null)
			{
				this.Log ("details is null");				
			}
			// The list is reused across reloads, so stale entries are cleared rather than
			// replaced.
			if (m_DetailList == null)
			{
				m_DetailList = new List<DetailInfo> ();
			}
			else
			{
				m_DetailList.Clear ();
			}

			// Unanswered entries come before answered ones, so the first page shows an entry still
			// to be answered.
			foreach(KeyValuePair<int, DetailInfo> kvp in pItem.UnAnsweredItems)
			{
				m_DetailList.Add (kvp.Value);
			}

			foreach(KeyValuePair<int, DetailInfo> kvp in pItem.AnsweredItems)
			{
				m_DetailList.Add (kvp.Value);
			}

			// There is one pip per detail page.
			this.PipBarHandler.SetPips ((uint)m_DetailList.Count);
			m_Scroller.ReloadData ();
			// Reopening always starts at page 0: jump immediately, zero the first child's anchored
			// position, then reset the scroller.
			m_Scroller.JumpToDataIndex (0, 0, 0, true, EnhancedScroller.TweenType.immediate, 0f);
			var RT = this.gameObject.transform.GetChild (0).GetComponent<RectTransform> ();
			RT.anchoredPosition = Vector2.zero;
			m_Scroller.Reset ();
		}

		/// <summary>
		/// Gets the number of cells.
		/// </summary>
		/// <returns>The number of cells.</returns>
		/// <param name="scroller">Scroller.</param>
		public int GetNumberOfCells(EnhancedScroller scroller)
		{
			if (m_DetailList == null)
			{
				// Before the first UpdateData the scroller sees zero cells.
				return 0;
			}
			return m_DetailList.Count;
		}

		/// <summary>
		/// Gets the size of the cell view.
		/// </summary>
		/// <returns>The cell view size.</returns>
		/// <param name="scroller">Scroller.</param>
		public float GetCellViewSize(EnhancedScroller scroller, int dataIndex)
		{
			// Every page is exactly one canvas width, so each snap shows one whole entry.
			return CanvasRect.rect.width * 1f;
		}
		
		/// <summary>
		/// Gets the cell view.
		/// </summary>
		/// <returns>The cell view.</returns>
		/// <param name="scroller">Scroller.</param>
		public EnhancedScrollerCellView GetCellView(EnhancedScroller scroller, int dataIndex, int cellIndex)
		{
			// The scroller hands back a pooled or new prefab instance; data is bound in
			// CellViewVisibilityChanged, not here.
			DetailCellView cellView = scroller.GetCellView(cellViewPrefab) as DetailCellView;
			cellView.name = "Cell " + dataIndex;
			return cellView;
		}

		private void OnSnap(EnhancedScroller scroller, int cellIndex, int dataIndex)
		{
			// The snapped dataIndex selects the pip, e.g. the third page lights pip 2.
			this.PipBarHandler.SetActivePip ((uint)dataIndex);
		}

		private void CellViewVisibilityChanged (EnhancedScrollerCellView cellView)
		{
			DetailCellView dCellView = cellView as DetailCellView;
			// Visible cells load the entry at their dataIndex; hidden cells drop their images to
			// free memory.
			if (cellView.active)
			{
				dCellView.SetData (this.m_DetailList [cellView.dataIndex]);
			}
			else
			{
				dCellView.ClearImages ();
			}
		}
	}
}
