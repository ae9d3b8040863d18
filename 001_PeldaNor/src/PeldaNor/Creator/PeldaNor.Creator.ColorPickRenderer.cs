/*
 * A single colour cell in the scrolling palette. It shows its colour in ColorImage and dispatches
 * CREATOR_SELECT_COLOR with that colour when pressed. It plays a click sound when the scroller
 * makes it visible. In every LateUpdate it lifts its inner child along a curve, based on where the
 * cell sits across the parent scroller.
 */
namespace PeldaNor.Creator {

	using UnityEngine;
	using global::StoryPlayer.EnhancedUI.EnhancedScroller;
	using Flux;

	public class ColorPickRenderer : EnhancedScrollerCellView {

        public RectTransform InnerChildTransform;

        public AnimationCurve VerticalDisplacementWithHorizontalDistance;

		public UnityEngine.UI.Image ColorImage;
		public UnityEngine.UI.Button Button;

        public AudioSource SpinningClickAudioSource;

        public EnhancedScroller parentScroller;

        /// <summary>
        /// Set by VisibilityChanged so the next LateUpdate leaves the inner child where it is for
        /// one frame.
        /// </summary>
        private bool justBecameVisible;

        private RectTransform rt;

		public Color Color {
			get { return ColorImage.color; }
			set { ColorImage.color = value; }
		}

		private void Awake() {
			// Color is read when the click happens, so a recycled cell sends the colour it shows
			// at that moment.
			Button.onClick.AddListener (() => {
				FluxDispatcher.Instance.Dispatch(new FluxAction(FluxActionType.CREATOR_SELECT_COLOR, Color));
			});
           rt = GetComponent<RectTransform>();
		}

		public void VisibilityChanged() {
			// The active flag comes from the scroller cell view, and the GameObject follows it.
			gameObject.SetActive (active);
            justBecameVisible = true;
            if (active) {
                SpinningClickAudioSource.Play();
            }
		}

        private void LateUpdate() {
            UpdateVerticalDisplacement();
        }

        private void UpdateVerticalDisplacement() {

            if (justBecameVisible) {
                justBecameVisible = false;
                return;
            }

            Vector2 anchoredPosition = InnerChildTransform.anchoredPosition;
            float normalizedPosInScroller = NormalizedPosInScroller;
            float vDisp = VerticalDisplacementWithHorizontalDistance.Evaluate(normalizedPosInScroller);
            anchoredPosition.y = vDisp;
            InnerChildTransform.anchoredPosition = anchoredPosition;
        }

        /// <summary>
        /// For example, with start 0, end 1000 and a cell width of 100, start becomes -100 and the
        /// range becomes 1100; a cell at x = 450 gives 550 / 1100 = 0.5. Moving start back by one
        /// width lets a cell that is just entering begin near 0.
        /// </summary>
        private float NormalizedPosInScroller {
            get {
                float startPosition;
                float endPosition;
                parentScroller.CalculateStartAndEndPosition(out startPosition, out endPosition);
                startPosition -= rt.sizeDelta.x;
                Vector2 anchoredPosition = rt.anchoredPosition;
                float timeInScroller = anchoredPosition.x - startPosition;
                float worldSizeAvailableInScroller = endPosition - startPosition;
                float result = timeInScroller / worldSizeAvailableInScroller;
                return result;
            }
        }
	}
}
