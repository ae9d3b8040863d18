/*
 * Feeds the store's AvailableColors into an EnhancedScroller as a strip of recycled
 * ColorPickRenderer cells. Awake registers this class as the scroller's delegate and visibility
 * callback. The scroller then asks it for the cell count, the cell size and a configured cell for
 * each data index. Start selects the first colour, and Update plays a spin sound while the strip
 * coasts.
 */
namespace PeldaNor.Creator {

	using Flux;
	using UnityEngine;
	using global::StoryPlayer.EnhancedUI.EnhancedScroller;

    public class ColorCollectionRenderer : FluxBaseMonoBehaviourRenderer, IEnhancedScrollerDelegate {
		/// <summary>
		/// This is our scroller we will be a delegate for
		/// </summary>
		public EnhancedScroller scroller;

		/// <summary>
		/// This is our prefab when creating cells
		/// </summary>
		public ColorPickRenderer colorPickPrefab;

		public Transform CenterPointTransform;

		public AudioSource spinningAudioSource;

		/// <summary>
		/// One cell per store colour; the count is read each time the scroller asks.
		/// </summary>
		int IEnhancedScrollerDelegate.GetNumberOfCells (EnhancedScroller scroller) {
			return FluxBaseMonoBehaviourStore<CreatorStore> .Instance.AvailableColors.Count;
		}

		/// <summary>
		/// Every cell has the same size, taken from the prefab's LayoutElement preferred width,
		/// whatever the index.
		/// </summary>
		float IEnhancedScrollerDelegate.GetCellViewSize(EnhancedScroller scroller, int dataIndex) {
			return colorPickPrefab.GetComponent<UnityEngine.UI.LayoutElement> ().preferredWidth;
		}

		EnhancedScrollerCellView IEnhancedScrollerDelegate.GetCellView(EnhancedScroller scroller, int dataIndex, int cellIndex) {
			Color color = FluxBaseMonoBehaviourStore<CreatorStore> .Instance.AvailableColors[dataIndex];

			// The scroller can hand back a recycled view, so the colour, the parent scroller and
			// the name are set again each time.
			ColorPickRenderer cellView = scroller.GetCellView(colorPickPrefab) as ColorPickRenderer;
            cellView.Color = color;
            cellView.parentScroller = scroller;

			cellView.name = "Color " + dataIndex;

			return cellView;
		}

		public override StoreType StoreType { get { return StoreType.CREATOR_STORE; } }

		private void Awake() {
			// Both hooks must be set before the scroller first asks for cells.
			scroller.Delegate = this;
			scroller.cellViewVisibilityChanged = CellViewVisibilityChanged;
		}

		/// <summary>
		/// Needs at least one available colour; an empty list makes index 0 throw.
		/// </summary>
		private void Start() {
			FluxDispatcher.Instance.Dispatch (new FluxAction (FluxActionType.CREATOR_SELECT_COLOR, 
				FluxBaseMonoBehaviourStore<CreatorStore> .Instance.AvailableColors[0]));
		}

		public override void Refresh(IFluxEvent transition) {
		}

		private void CellViewVisibilityChanged(EnhancedScrollerCellView cellView) {
			
			ColorPickRenderer garbage = cellView as ColorPickRenderer;

			// Only an active cell has a data index worth reading. VisibilityChanged still runs for
			// inactive cells so their GameObject is switched off.
			if (cellView.active) {
                garbage.Color = FluxBaseMonoBehaviourStore<CreatorStore>.Instance.AvailableColors[cellView.dataIndex];
			}

			garbage.VisibilityChanged();
		}

		private void Update() {
			// The spin sound plays while the list coasts fast with no touch or mouse held; a
			// playing sound is not restarted.
			if (Input.touchCount == 0 && !Input.GetMouseButton (0) && Mathf.Abs(scroller.LinearVelocity) > 1500f && !spinningAudioSource.isPlaying) {
				spinningAudioSource.Play ();
			} 
		}
	}
}
