/*
 * Shows the campaign map whenever the configuration store is out of its Main state, and turns
 * level choices into game-start dispatches. Start registers with FlyAngryConfigurationStore, whose
 * changes drive Refresh. OpenView and Play send StartGame followed by OpenGame, Escape asks for
 * the bird collection, and OnDestroy unregisters once.
 */
using DG.Tweening;
using FluxUnity;
using UnityEngine;

namespace FlyAngry
{
    public class CampaignMenuRenderer : FluxBaseRenderer
    {
        public GameObject Root;
        public CampaignMapScroller MapScroller;
        public GameObject LoadingScreen;

        private FlyAngryConfigurationStore _Store;
        private bool _Unregistered;
        /// <summary>
        /// Set only by OpenView; Play reuses it, so Play before any OpenView sends StartGame with
        /// null parameters.
        /// </summary>
        private LevelParameters _CurrentLevelParams;

        private void Start()
        {
            _Store = FlyAngryConfigurationStore.Instance;
            _Store.RegisterObserver(this);
        }

        public override void Refresh(IFluxEvent refreshEvent)
        {
            // Root, map and loading screen all follow the store State; for example, StartingGame
            // shows the map and the loading screen together.
            bool active = _Store.State != FlyAngryStartMenuState.Main;
            Root.SetActive(active);
            MapScroller.gameObject.SetActive(active);
            if (active && _Store.LevelParameters != null)
                MapScroller.GoLevel(_Store.LevelParameters.LevelID);

            LoadingScreen.SetActive(_Store.State == FlyAngryStartMenuState.StartingGame);
        }

       
        public void OpenView(LevelParameters parameters)
        {
            // Shows the loading screen at once instead of waiting for a Refresh in StartingGame.
            LoadingScreen.SetActive(true);
            _CurrentLevelParams = parameters;

            FluxDispatcher<ABDispatcher>.Instance.Dispatch(new StartGame {Parameters = _CurrentLevelParams});
            FluxDispatcher<ABDispatcher>.Instance.Dispatch(new OpenGame());
        }

        public void Play()
        {
            FluxDispatcher<ABDispatcher>.Instance.Dispatch(new StartGame {Parameters = _CurrentLevelParams});
            FluxDispatcher<ABDispatcher>.Instance.Dispatch(new OpenGame());
        }

        // Update is called once per frame
        void Update()
        {
            if (Input.GetKeyDown(KeyCode.Escape))
            {
                ProcessBackButton();
                return;
            }
        }

        public void ProcessBackButton()
        {
            FluxDispatcher<ABDispatcher>.Instance.Dispatch(new ShowBirdCollection());
        }

        private void OnDestroy()
        {
            // The flag keeps unregistering to a single call, and the null check covers destruction
            // before Start ran.
            if (!_Unregistered)
            {
                _Unregistered = true;
                if(_Store != null)
                    _Store.UnregisterObserver(this);
            }
        }
    }
}
