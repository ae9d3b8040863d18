/*
 * A toolbar button that observes DAStore: once the store's assets are loaded, it shows its tool's
 * icon and takes the store's selected colour while its tool is selected. A click changes no state
 * directly; it dispatches a selection action, and the DAToolSelected refresh that follows updates
 * the tint. Start catches up if assets were loaded before registration, and OnDestroy unregisters
 * once.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using FluxUnity;

namespace StoryPlayer.DrawingActivity {

    [DefaultExecutionOrder(-300)] // Lower number will execute first
    public class DAToolButtonRenderer : FluxBaseRenderer, IPointerClickHandler {

        public DAStore.Tool Tool; // which tool the button belongs to
        public Image ButtonImage; // image of the tool displayed by the button
        public Image ButtonShadow; // image of the background (a "shadow") for the button

        bool m_Unregistered;
        DAStore m_Store;
        /// <summary>
        /// The image colour before any tint, restored when another tool is selected.
        /// </summary>
        Color32 m_DefaultColor;

        void Start() {
            m_Store = FluxBaseMonoBehaviourStore<DAStore>.Instance;
            m_Store.RegisterObserver(this);
            // Covers a DAAssetsLoaded event that fired before this button registered.
            if (m_Store.GameState >= DAStore.eGameState.AssetsLoaded) LoadAssets();
        }

        void OnDestroy() {
            if (!m_Unregistered) {
                m_Unregistered = true;
                // m_Store is still null if the object is destroyed before Start ran.
                if (m_Store != null) {
                    m_Store.UnregisterObserver(this);
                }
            }
        }

        public void LoadAssets() {
            // Any tool without a case below keeps this default icon.
            Sprite s = m_Store.BucketIcon;
            switch (Tool) {
                case DAStore.Tool.Rubber:
                    s = m_Store.RubberIcon;
                    break;
                case DAStore.Tool.Bucket:
                    s = m_Store.BucketIcon;
                    break;
            }
            ButtonImage.sprite = s;
            ButtonShadow.sprite = s;

            // Captured before tinting so deselection returns to the original colour.
            m_DefaultColor = ButtonImage.color;
            ButtonImage.color = (m_Store.SelectedTool == Tool) ? m_Store.SelectedButtonColor : m_DefaultColor;
        }

        #region IPointerClickHandler implementation
        public void OnPointerClick (PointerEventData eventData)
        {
            // Any tool other than Rubber or Bucket dispatches the brush selection.
            switch (Tool) {
                case DAStore.Tool.Rubber:
                    DA_RUBBER_SELECTED action = new DA_RUBBER_SELECTED();
                    FluxDispatcher<SPDispatcher>.Instance.Dispatch(action);
                    break;
                case DAStore.Tool.Bucket:
                    DA_BUCKET_SELECTED action2 = new DA_BUCKET_SELECTED();
                    FluxDispatcher<SPDispatcher>.Instance.Dispatch(action2);
                    break;
                default:
                    DA_BRUSH_SELECTED action3 = new DA_BRUSH_SELECTED();
                    FluxDispatcher<SPDispatcher>.Instance.Dispatch(action3);
                    break;
            }
        }
        #endregion

        #region implemented abstract members of FluxBaseRenderer
        override public void Refresh (IFluxEvent refreshEvent)
        {
            if (refreshEvent is DAAssetsLoaded) {
                LoadAssets();
            }
            else {
                // Compares with the tool carried by the event, not the store's field.
                if (refreshEvent is DAToolSelected) {
                    DAToolSelected evt = (DAToolSelected)refreshEvent;

                    ButtonImage.color = (evt.SelectedTool == Tool) ? m_Store.SelectedButtonColor : m_DefaultColor;
                }
            }
        }
        #endregion

        private void ShowOnBoarding() {
            if (FluxUnity.FluxBaseStore<OnBoarding.OnBoardingStore>.Instance.DrawingBrushOnBoardCompleted) return;

            OnBoarding.OnBoardingControl.Instance.ShowClickHoverUiElement(ButtonImage.rectTransform);
        }
    }
}
