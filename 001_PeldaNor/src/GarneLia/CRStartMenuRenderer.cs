using System.Collections.Generic;
using FluxUnity;
using MKExternal;
using UnityEngine;

namespace GarneLia
{
    /// <summary>
    /// The start menu. The vehicle collection and the campaign map follow the store State on every
    /// refresh: the tiles show each vehicle locked or unlocked, a tile opens the vehicle panel, and
    /// the map shows a pin for every level with saved data.
    /// </summary>
    public class CRStartMenuRenderer : FluxBaseRenderer
    {
        public GameObject CollectionRoot;
        public GameObject CampaignRoot;
        public List<VehicleCollectionControl> VehicleList;
        public CRVehiclePannel VehiclePannel;
        public VehicleDB VehicleDB;
        public CampaignLevelList LevelList;
        public List<CampaignMapLevelPin> PinList;
        public int VehicleCost = 15;

        private CRConfigurationStore _Store;
        private bool _Unregistered;

        private void Start()
        {
            Screen.orientation = ScreenOrientation.LandscapeLeft;
            _Store = FluxBaseMonoBehaviourStore<CRConfigurationStore>.Instance;
            _Store.RegisterObserver(this);
        }

        public override void Refresh(IFluxEvent refreshEvent)
        {
            CollectionRoot.SetActive(_Store.State == CRStartMenuState.CollectionView);
            CampaignRoot.SetActive(_Store.State == CRStartMenuState.CampainView);

            if (refreshEvent is ShowMainMenuUnlock)
            {
                OpenVehicle(VehicleDB.VehicleList[((ShowMainMenuUnlock)refreshEvent).VehicleType]);
                return;
            }

            foreach (var tile in VehicleList)
            {
                tile.Initialize(VehicleDB.VehicleList[tile.VehicleType], _Store.PersistentData.IsVehicleUnlocked(tile.VehicleType), OpenVehicle);
            }

            // Pin i shows level i + 1; levels never reached have no saved data and no pin.
            for (int i = 0; i < PinList.Count; i++)
            {
                LevelParameters level;
                var data = LevelList.LevelDictionary.TryGetValue(i + 1, out level) ? _Store.PersistentData.GetCampaignLevelData(level.LevelID) : null;
                PinList[i].gameObject.SetActive(data != null);
                if (data != null)
                {
                    PinList[i].Initialize(level, data.Stars);
                }
            }
        }

        /// <summary>
        /// The panel gets the vehicle, its lock, the unlock cost and the player's current stars.
        /// </summary>
        private void OpenVehicle(VehicleData data)
        {
            VehiclePannel.Open(data, _Store.PersistentData.IsVehicleUnlocked(data.VehicleType), VehicleCost, MKExternalInterface.Instance.GetStars());
        }

        public void OpenCollection()
        {
            FluxDispatcher<CRDispatcher>.Instance.Dispatch(new CRShowVehicleCollection());
        }

        private void Update()
        {
            // Escape also catches the Android back button: from the map it goes to the collection.
            if (Input.GetKeyDown(KeyCode.Escape) && _Store.State == CRStartMenuState.CampainView)
            {
                OpenCollection();
            }
        }

        private void OnDestroy()
        {
            if (!_Unregistered)
            {
                _Unregistered = true;
                if (_Store != null)
                {
                    _Store.UnregisterObserver(this);
                }
            }
        }
    }
}
