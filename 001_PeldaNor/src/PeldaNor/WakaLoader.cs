/*
 * Holds the game's root object and canvas. Start binds the canvas to the main camera with the
 * configured plane distance and sorting order, while Show and Hide toggle the root and can bring
 * up onboarding.
 */
using UnityEngine;
using UnityEngine.Events;

namespace PeldaNor
{
    [PrefabSettings("wakaloaderprefab", false)]
    public class WakaLoader : AssetSingleton<WakaLoader>
    {
        public GameObject Root;
        public Canvas GameCanvas;
        public WakaOnboardingRenderer OnBoardingRenderer;
        public float PlaneDistance = 1.2f;
        public int OrderLayer = 600;
        public bool IsClosed { get; private set; }

        private void Start()
        {
            // Honours a closed state set before Start runs.
            Root.SetActive(!IsClosed);
            GameCanvas.worldCamera = Camera.main;
            GameCanvas.planeDistance = PlaneDistance;
            GameCanvas.sortingOrder = OrderLayer;
        }

        public void Show(UnityAction doneCallback, bool showOnbarding = true)
        {
            Root.SetActive(true);
            IsClosed = false;
            // Onboarding is shown unless the caller passes false.
            if (showOnbarding) OnBoardingRenderer.ShowOnBoarding();
        }

        public void Hide()
        {
            Root.SetActive(false);
        }
    }
}
