/*
 * A scrolling country picker: EnhancedScroller asks it for the cell count, a fixed cell size and
 * pooled cell views, and the visibility callback fills each shown cell with a country name. Each
 * scroll movement restyles every active cell by its distance from the scroller's current index.
 * SetData only stores the list and the target index; the next Update reloads the scroller and
 * jumps to that index. GetSelection reads the scroller's current index, so it reflects what is
 * centered at that moment.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using StoryPlayer.EnhancedUI.EnhancedScroller;

namespace PeldaNor
{
	[RequireComponent(typeof(EnhancedScroller))]
	public class CountryScrollPicker : MonoBehaviour, IEnhancedScrollerDelegate, ICellSelect 
	{
		public EnhancedScroller Scroller { get; private set; }

		public StringPickerCell CellPrefab;

		public Color Tier1Color;
		public Color Tier2Color;
		public Color Tier3Color;

		private List<Country> m_CellDataList;
		private int m_SelectedIndex;
		private bool m_DataSet;

		public int SelectedNumber { get; private set; }

		void OnEnable()
		{
			Initialize();
		}

		/// <summary>
		/// The null check makes the wiring run once, so the ScrollRect listener is not added again
		/// each time the object is re-enabled.
		/// </summary>
		void Initialize()
		{
			if (Scroller == null)
			{
				Scroller = GetComponent<EnhancedScroller>();
				Scroller.Delegate = this;
				Scroller.cellViewVisibilityChanged = CellViewVisibilityChanged;
				Scroller.scrollerSnapped = ScrollerSnapped;
				GetComponent<ScrollRect>().onValueChanged.AddListener( ScrollRect_OnValueChanged );
			}
		}

		void ScrollRect_OnValueChanged(Vector2 val)
		{
			UpdateColors();
		}

		/// <summary>
		/// Restyles all active cells; it runs on every ScrollRect value change, so the tiers follow
		/// the scroll continuously.
		/// </summary>
		void UpdateColors()
		{
			SmallList<EnhancedScrollerCellView> cells = Scroller.GetActiveCells();
			for (int i = 0; i < cells.Count; ++i)
			{
				StringPickerCell cView = cells[i] as StringPickerCell;
				UpdateColors(cView);
			}
		}

		/// <summary>
		/// dist1 and dist2 measure distance across the end of the list. With 10 countries, current
		/// index 0 and cell 9: dist0 = 9 and dist1 = |9 - 10 - 0| = 1, so cell 9 gets Tier2. With
		/// current index 9 and cell 0: dist2 = |0 + 10 - 9| = 1.
		/// </summary>
		void UpdateColors(StringPickerCell cView)
		{
			int currIndex = Scroller.GetCurIndex();
			int dist0 = Math.Abs(cView.dataIndex - currIndex);
			int dist1 = Math.Abs(cView.dataIndex - m_CellDataList.Count - currIndex);
			int dist2 = Math.Abs(cView.dataIndex + m_CellDataList.Count - currIndex);
			if (cView.active)
			{
				Color txtCol;
				int size;
				if (cView.dataIndex == currIndex)
				{
					txtCol = Tier1Color;
					size = 33;
				}
				else if (dist0 == 1 || dist1 == 1 || dist2 == 1)
				{
					txtCol = Tier2Color;
					size = 28;
				}
				else if (dist0 == 2 || dist1 == 2 || dist2 == 2)
				{
					txtCol = Tier3Color;
					size = 23;
				}
				else
				{
					// Cells more than two steps from the current index get white text and a font
					// size of 1.
					txtCol = Color.white;
					size = 1;
				}
				cView.UpdateColor(txtCol, size);
			}
		}
		/// <summary>
		/// If no country has the given id, the selection stays at index 0.
		/// </summary>
		public void SetData(List<Country> data, int id)
		{
			m_CellDataList = data;
			m_SelectedIndex = 0;

			for (int i = 0; i < data.Count; i++)
			{
				if (data[i].CountryID == id)
				{

					m_SelectedIndex = i;
					break;
				}
			}
			// The reload and jump are deferred to Update through this flag.
			m_DataSet = true;
		}

		public Country GetSelection()
		{
			int index = Scroller.GetCurIndex();
			return m_CellDataList[index];

		}

		void Update()
		{
			if (m_DataSet)
			{
				m_DataSet = false;
				// Reloading before the jump gives the scroller the new cell count for the index it
				// jumps to.
				Scroller.ReloadData();
				Scroller.JumpToDataIndex(m_SelectedIndex, 0.5f, 0.5f, true, EnhancedScroller.TweenType.immediate);
			}
		}

		/// <summary>
		/// Unlike the immediate jump in Update, this one animates linearly over 0.1.
		/// </summary>
		public void SelectCell(int dataIndex)
		{
			m_SelectedIndex = dataIndex;
			Scroller.JumpToDataIndex(m_SelectedIndex, 0.5f, 0.5f, true, EnhancedScroller.TweenType.linear, 0.1f, () => 
			{
			});
		}


		public int GetNumberOfCells(EnhancedScroller scroller) 
		{
			if (m_CellDataList == null)
				return 0;

			return m_CellDataList.Count;
		}

		public float GetCellViewSize(EnhancedScroller scroller, int dataIndex) 
		{
			return 40;
		}

		/// <summary>
		/// Only obtains a view from the scroller's pool and names it; text and styling are applied
		/// in CellViewVisibilityChanged.
		/// </summary>
		public EnhancedScrollerCellView GetCellView(EnhancedScroller scroller, int dataIndex, int cellIndex) 
		{
			StringPickerCell cellView = scroller.GetCellView(CellPrefab) as StringPickerCell;
			cellView.name = "Cell " + dataIndex.ToString();
			return cellView;
		}
		
		private void CellViewVisibilityChanged(EnhancedScrollerCellView cellView)
		{
			StringPickerCell cell = cellView as StringPickerCell;
			if (cellView.active)
			{
				// Data is bound when a cell becomes visible, then styled at once so it does not
				// show stale tier colors.
				cell.SetData(m_CellDataList[cellView.dataIndex].Name, this, cellView.dataIndex);
				UpdateColors(cell);
			}
			else
			{
				cell.Clear();
			}
		}

		private void ScrollerSnapped(EnhancedScroller scroller, int cellIndex, int dataIndex)
		{
			m_SelectedIndex = dataIndex;
		}
	}
}
