/*
 * Feeds DAStore's color palette to an EnhancedScroller as a scrolling row of DAColorPickRenderer
 * cells. When assets are ready, it records the palette size, dispatches DA_COLOR_SELECTED for the
 * first color so one is chosen from the start, and reloads the scroller. The scroller then calls
 * back for the cell count, a fixed width taken from the prefab's LayoutElement, and a cell for
 * each data index. Cells are recolored whenever they become visible. Update plays a spinning sound
 * while the row keeps moving fast after release.
 */
using FluxUnity;
using StoryPlayer;
using StoryPlayer.EnhancedUI.EnhancedScroller;
using System;
using UnityEngine;
using UnityEngine.UI;

namespace StoryPlayer.DrawingActivity
{
	[DefaultExecutionOrder( -300 )]
	public class DAPaletteRenderer : FluxBaseRenderer, IEnhancedScrollerDelegate
	{
		public EnhancedScroller Scroller;
		public DAColorPickRenderer ColorPickPrefab;
		public Transform CenterPointTransform;
		public AudioSource SpinningAudioSource;

		private DAStore		m_Store;
		private bool		m_Unregistered;
		private int			m_NumCells;

		private void Awake()
		{
			// These are set in Awake so the delegate exists before Start, where LoadAssets may
			// already reload the scroller.
			Scroller.Delegate = this;
			Scroller.cellViewVisibilityChanged = CellViewVisibilityChanged;
		}

		private void Start ()
		{
			m_Store = FluxBaseMonoBehaviourStore<DAStore>.Instance;
			m_Store.RegisterObserver (this);

			if(m_Store.GameState >= MiniGameState.Ready)
				LoadAssets();
		}

		private void OnDestroy ()
		{
			if (!m_Unregistered) 
			{
				m_Unregistered = true;

				if (m_Store != null)
					m_Store.UnregisterObserver (this);
			}
		}

		public void LoadAssets()
		{
			// The count is cached for GetNumberOfCells. The palette needs at least one color,
			// since entry 0 is read next.
			m_NumCells = m_Store.ColorPalette.Count;

			FluxDispatcher<SPDispatcher>.Instance.Dispatch(new DA_COLOR_SELECTED(){ Color = FluxBaseMonoBehaviourStore<DAStore>.Instance.ColorPalette[0] });

			Scroller.ReloadData();
		}

		private void Update ()
		{
			// If the user stops swiping while the scroller still moves fast, play the spinning sound
			if(Input.touchCount == 0 && !Input.GetMouseButton(0) && Mathf.Abs(Scroller.LinearVelocity) > 1500f && !SpinningAudioSource.isPlaying)
			{
				SpinningAudioSource.Play();
			}
		}

		public override void Refresh (IFluxEvent refreshEvent)
		{
			if(refreshEvent is DAAssetsLoaded)
			{
				LoadAssets();
			}
		}

		#region IEnhancedScrollerDelegate implementation

		public int GetNumberOfCells (EnhancedScroller scroller)
		{
			return m_NumCells;
		}

		public float GetCellViewSize (EnhancedScroller scroller, int dataIndex)
		{
			return ColorPickPrefab.GetComponent<LayoutElement>().preferredWidth;
		}

		public EnhancedScrollerCellView GetCellView (EnhancedScroller scroller, int dataIndex, int cellIndex)
		{
			Color32 scoreColor = FluxBaseMonoBehaviourStore<DAStore>.Instance.ColorPalette[dataIndex];

			// The scroller supplies a cell from the prefab, possibly a reused one, so color,
			// scroller and name are all set anew.
			DAColorPickRenderer pickRenderer = scroller.GetCellView(ColorPickPrefab) as DAColorPickRenderer;
			pickRenderer.Color = scoreColor;
			pickRenderer.ParentScroller = scroller;
			pickRenderer.name = "Color " + dataIndex;  

			return pickRenderer;
		}

		private void CellViewVisibilityChanged (EnhancedScrollerCellView cellView)
		{
			DAColorPickRenderer pickRenderer = cellView as DAColorPickRenderer;

			// Only cells being shown are recolored from the palette; VisibilityChanged then
			// toggles the object and plays the click sound.
			if(cellView.active)
			{
				pickRenderer.Color = FluxBaseMonoBehaviourStore<DAStore>.Instance.ColorPalette[cellView.dataIndex];
			}

			pickRenderer.VisibilityChanged();
		}
		#endregion
	}

}
