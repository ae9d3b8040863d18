using System.Collections.Generic;
using System.IO;
using System.Linq;
using FluxUnity;
using GarneLia;
using MKExternal;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using PeldaNorPlayer;
using Xunit;
using Tester = PeldaNor.MKInterfaceTester;

namespace Tests
{
    public class GarneLiaTests
    {
        class Observer : IFluxStoreObserver
        {
            public readonly List<IFluxEvent> Seen = new List<IFluxEvent>();
            public void Refresh(IFluxEvent e) { if (e != null) Seen.Add(e); }
        }

        class Race
        {
            public CRConfigurationStore Config;
            public CRGameStore Store;
            public CRGameUIRenderer Hud;
            public Observer Events = new Observer();
            public BaseVehicle Car { get { return Store.CurrentVehicle; } }
        }

        static void Dispatch(IFluxAction action) { CRDispatcher.Instance.Dispatch(action); }

        static GameObject Child(GameObject parent, string name)
        {
            var go = new GameObject(name);
            go.transform.SetParent(parent.transform, false);
            return go;
        }

        /// <summary>
        /// The content opened outside the host: a fresh dispatcher, no context provider (the store
        /// sets up the tester bridge itself) and the configuration store with its QR list.
        /// </summary>
        static CRConfigurationStore Open(string qrCode = null, VehicleType qrVehicle = VehicleType.Muscle)
        {
            CRDispatcher.Instance.Clear();
            MKExternalInterface.Instance.GetAppContext = null;
            var qrList = new VehicleQRCodeDictionary();
            if (qrCode != null) qrList.Add(qrCode, qrVehicle);
            var store = GarneLiaScenes.StartMenu(qrList);
            Tester.Instance.StarCount = 500;
            return store;
        }

        static Observer Watch(CRConfigurationStore store)
        {
            var o = new Observer();
            store.RegisterObserver(o);
            return o;
        }

        static T Chunk<T>() where T : BaseChunk
        {
            var go = new GameObject(typeof(T).Name);
            go.SetActive(false);
            var chunk = go.AddComponent<T>();
            chunk.LengthType = LengthType.Single;
            var lanes = new WaypointPath[4];
            for (int i = 0; i < 4; i++)
            {
                lanes[i] = Child(go, "Lane" + i).AddComponent<WaypointPath>();
                for (int z = 0; z <= chunk.Length; z += 125)
                {
                    var node = Child(lanes[i].gameObject, "Node" + z);
                    node.transform.localPosition = new Vector3((i - 1.5f) * 10, 0, z);
                    lanes[i].WPNodeList.Add(node.AddComponent<WaypointNode>());
                }
            }
            chunk.Paths = new ChunkPaths { OuterLeftPath = lanes[0], InnerLeftPath = lanes[1], InnerRightPath = lanes[2], OuterRightPath = lanes[3] };
            return chunk;
        }

        static ChunkTypeList Prefabs(BaseChunk chunk)
        {
            var lengths = new LengthTypeDictionary();
            lengths.Add(chunk.LengthType, new LengthTypeList { PrefabList = new List<GameObject> { chunk.gameObject } });
            return new ChunkTypeList { LengthDictionary = lengths };
        }

        /// <summary>
        /// Level 1: a start chunk, 250-unit pathways up to 1000 and the end chunk (the road ends at
        /// 1250).
        /// </summary>
        static LevelParameters Level(int id)
        {
            var chunks = ScriptableObject.CreateInstance<ChunkList>();
            chunks.TypeDictionary.Add(ChunkType.Start, Prefabs(Chunk<StartChunk>()));
            chunks.TypeDictionary.Add(ChunkType.Pathway, Prefabs(Chunk<PathwayChunk>()));
            chunks.TypeDictionary.Add(ChunkType.End, Prefabs(Chunk<EndChunk>()));
            var level = ScriptableObject.CreateInstance<LevelParameters>();
            level.LevelID = id;
            level.ChunkList = chunks;
            level.SpawnParameters = ScriptableObject.CreateInstance<LevelSpawnParameters>();
            level.SpawnParameters.SpawnRequirementsDictionary = new SpawnRequirementsDictionary();
            level.LevelLength = 1000;
            return level;
        }

        /// <summary>
        /// The menu picks the Muscle car and starts level 1; the game scene then holds the race
        /// store (vehicle and prefab databases, camera, path manager, music), the HUD and the road.
        /// </summary>
        static Race StartRace(float maxFuel = 100)
        {
            var race = new Race { Config = Open() };
            Dispatch(new CRShowCampaingMenu { VehicleType = VehicleType.Muscle });
            Dispatch(new CRStartGame { Parameters = Level(1) });

            var car = new GameObject("MuscleCar");
            car.transform.position = new Vector3(0, 0, -500);
            car.AddComponent<Rigidbody>();
            var muscle = car.AddComponent<MuscleCar>();
            muscle.Driver = car.AddComponent<VehicleDriver>();
            muscle.ExplosionFX = Child(car, "Explosion").AddComponent<ParticleSystem>();
            var vehicles = ScriptableObject.CreateInstance<VehicleDB>();
            vehicles.VehicleList.Add(VehicleType.Muscle, new VehicleData
            {
                VehicleType = VehicleType.Muscle,
                Stats = new VehicleStats { BaseSpeed = 150, Acceleration = 300, MaxFuel = maxFuel, Strength = 1 }
            });
            var prefabs = ScriptableObject.CreateInstance<PrefabDatabase>();
            prefabs.VehicleList.Add(VehicleType.Muscle, car);

            var storeGo = new GameObject("CRGameStore");
            storeGo.SetActive(false);
            race.Store = storeGo.AddComponent<CRGameStore>();
            race.Store.MusicSource = storeGo.AddComponent<AudioSource>();
            race.Store.VehicleDB = vehicles;
            race.Store.PrefabDatabase = prefabs;
            race.Store.CamHandler = new GameObject("Camera").AddComponent<CameraHandler>();
            race.Store.PathManager = new GameObject("PathManager").AddComponent<PathManager>();
            storeGo.SetActive(true);
            race.Store.RegisterObserver(race.Events);

            var hudGo = new GameObject("HUD");
            hudGo.SetActive(false);
            var hud = race.Hud = hudGo.AddComponent<CRGameUIRenderer>();
            hud.Root = Child(hudGo, "Root");
            hud.FuelFillImage = Child(hudGo, "Fuel").AddComponent<Image>();
            hud.LivesList = new List<GameObject> { Child(hudGo, "Life1"), Child(hudGo, "Life2"), Child(hudGo, "Life3") };
            hud.LoadPanel = Child(hudGo, "Loading");
            hud.StartingBlocker = Child(hudGo, "Blocker");
            hud.FadeImage = Child(hudGo, "Fade").AddComponent<Image>();
            hud.GaugeParticles = Child(hudGo, "Gauge");
            hud.BoostParticles = Child(hudGo, "Boost").AddComponent<ParticleSystem>();
            hud.CountDownText = Child(hudGo, "Countdown");
            hudGo.SetActive(true);

            var road = new GameObject("ChunkManager");
            road.SetActive(false);
            var chunks = road.AddComponent<ChunkManager>();
            chunks.ChunkList = race.Config.LevelParameters.ChunkList;
            chunks.ViewMinLength = 500;
            road.SetActive(true);
            return race;
        }

        static void DriveUntil(System.Func<bool> condition, int maxFrames = 1200)
        {
            Assert.True(EngineHost.RunUntil(condition, maxFrames));
        }

        static void Collide(BaseVehicle car, GameObject other)
        {
            car.gameObject.SendMessage("OnCollisionEnter", new Collision { collider = other.AddComponent<BoxCollider>() });
        }

        static void Touch(BaseVehicle car, GameObject other)
        {
            car.gameObject.SendMessage("OnTriggerEnter", other.AddComponent<BoxCollider>());
        }

        static PersistentData Reload(CRConfigurationStore config)
        {
            return PersistentData.Create(null, config.AppContextData.ContentSavePath);
        }

        [Fact]
        public void Menu_TheHubOpensTheStartMenuWithItsStore()
        {
            UnityMain.Run(() =>
            {
                ContentFromHub.Open(PeldaNor.ContentType.HotWheels, 101, "hotwheels", GameScene.MainMenuSceneName, PeldaNorPlayer.GarneLiaScenes.Register);
                Assert.True(CRConfigurationStore.InstanceExists);
                var config = CRConfigurationStore.Instance;
                Assert.Equal(CRStartMenuState.CampainView, config.State);
                Assert.Equal(PeldaNor.AppNavigationStore.Instance.ActiveContent.DirPath, config.AppContextData.ContentSavePath);
                Assert.True(File.Exists(config.PersistentData.FilePath));
            });
        }

        [Fact]
        public void Menu_PickingAVehicleOpensTheCampaignAndStartsALevel()
        {
            UnityMain.Run(() =>
            {
                var config = Open();
                var seen = Watch(config);
                Dispatch(new CRShowVehicleCollection());
                Assert.Equal(CRStartMenuState.CollectionView, config.State);

                Dispatch(new CRShowCampaingMenu { VehicleType = VehicleType.Muscle });
                Assert.Equal(CRStartMenuState.CampainView, config.State);
                Assert.Equal(VehicleType.Muscle, config.SelectedVehicleType);

                Dispatch(new CRStartGame { Parameters = Level(1) });
                Assert.Equal(CRStartMenuState.StartingGame, config.State);
                Assert.Equal(1, config.CurrentCampaignData.Level);
                Assert.Equal(-1, config.CurrentCampaignData.Stars);
                Assert.Equal(3, seen.Seen.OfType<CRMainMenuStateChange>().Count());
            });
        }

        [Fact]
        public void Unlock_WithStarsSpendsThemAndSavesTheVehicle()
        {
            UnityMain.Run(() =>
            {
                var config = Open();
                var seen = Watch(config);
                Tester.Instance.StarCount = 120;
                Dispatch(new UnlockVehicleStar { VehicleInfo = new StarUnlockFlierInfo { VehicleType = VehicleType.BlitzSpeeder, Cost = 100 } });

                Assert.Equal(20, MKExternalInterface.Instance.GetStars());
                Assert.Equal(VehicleType.BlitzSpeeder, seen.Seen.OfType<VehicleUnlockedEvent>().Single().VehicleType);
                Assert.Equal(VehicleType.BlitzSpeeder, config.SelectedVehicleType);
                Assert.Equal(CRStartMenuState.CampainView, config.State);
                Assert.True(Reload(config).IsVehicleUnlocked(VehicleType.BlitzSpeeder));
            });
        }

        [Fact]
        public void Unlock_WithTooFewStarsChangesNothing()
        {
            UnityMain.Run(() =>
            {
                var config = Open();
                var seen = Watch(config);
                Tester.Instance.StarCount = 99;
                Dispatch(new UnlockVehicleStar { VehicleInfo = new StarUnlockFlierInfo { VehicleType = VehicleType.GTHunter, Cost = 100 } });

                Assert.Equal(99, MKExternalInterface.Instance.GetStars());
                Assert.False(config.PersistentData.IsVehicleUnlocked(VehicleType.GTHunter));
                Assert.Empty(seen.Seen.OfType<VehicleUnlockedEvent>());
            });
        }

        [Fact]
        public void Unlock_WithAQrCodeFromTheListUnlocksItsVehicle()
        {
            UnityMain.Run(() =>
            {
                var config = Open("GL-DAWG", VehicleType.Dawgzilla);
                var seen = Watch(config);
                Dispatch(new UnlockVehicleQR { VehicleInfo = new QRUnlockVehicleInfo { QRCode = "GL-DAWG" } });

                Assert.True(Reload(config).IsVehicleUnlocked(VehicleType.Dawgzilla));
                Assert.Equal(VehicleType.Dawgzilla, seen.Seen.OfType<VehicleUnlockedEvent>().Single().VehicleType);
                Assert.Equal(VehicleType.Dawgzilla, config.SelectedVehicleType);
            });
        }

        [Fact]
        public void Unlock_WithAnUnknownQrCodeIsIgnored()
        {
            UnityMain.Run(() =>
            {
                var config = Open("GL-DAWG", VehicleType.Dawgzilla);
                var seen = Watch(config);
                Dispatch(new UnlockVehicleQR { VehicleInfo = new QRUnlockVehicleInfo { QRCode = "GL-NOPE" } });

                Assert.Empty(seen.Seen);
                Assert.False(config.PersistentData.IsVehicleUnlocked(VehicleType.Dawgzilla));
            });
        }

        [Fact]
        public void Save_ANewPlayerHasTheMuscleCarAndLevelOneOpen()
        {
            UnityMain.Run(() =>
            {
                var config = Open();
                Assert.EndsWith("/ContentManager/ObdeLia/", config.AppContextData.ContentSavePath);
                Assert.True(File.Exists(config.PersistentData.FilePath));

                var saved = Reload(config);
                Assert.True(saved.IsVehicleUnlocked(VehicleType.Muscle));
                Assert.False(saved.IsVehicleUnlocked(VehicleType.Futurismo));
                Assert.Equal(-1, saved.GetCampaignLevelData(1).Stars);
                Assert.Null(saved.GetCampaignLevelData(2));
                Assert.Equal(3, saved.RegisterCampaignLevel(2, 7).Stars);
            });
        }

        [Fact]
        public void Race_CountdownLanesBoostAndTheEndWinStarsAndUnlockTheNextLevel()
        {
            UnityMain.Run(() =>
            {
                var race = StartRace();
                DriveUntil(() => race.Store.State == GameState.Coundown);
                Assert.False(race.Car.IsRacing);
                DriveUntil(() => race.Store.State == GameState.Driving);
                Assert.True(race.Car.IsRacing);
                Assert.Equal(1, race.Car.Driver.CurrentPath.Index);
                EngineHost.Run(10);
                Assert.True(race.Car.transform.position.z > 0);

                // Oil makes the car slide into a neighbour lane.
                var oil = new GameObject("OilSpill").AddComponent<OilSpill>();
                oil.AudioEffect = oil.gameObject.AddComponent<AudioSource>();
                Touch(race.Car, oil.gameObject);
                var lane = race.Car.Driver.CurrentPath;
                Assert.NotEqual(1, lane.Index);
                EngineHost.Run(30);
                Assert.Equal(lane.WPNodeList[0].transform.position.x, race.Car.transform.position.x, 2);

                float fuel = race.Car.Fuel, z = race.Car.transform.position.z;
                EngineHost.Run(10);
                var normalBurn = (fuel - race.Car.Fuel) / (race.Car.transform.position.z - z);
                race.Hud.UseCarBoost();
                Assert.True(race.Car.IsBoosting);
                fuel = race.Car.Fuel; z = race.Car.transform.position.z;
                EngineHost.Run(10);
                var boostBurn = (fuel - race.Car.Fuel) / (race.Car.transform.position.z - z);
                Assert.Equal(normalBurn * 1.2f, boostBurn, 4);
                Assert.Single(race.Events.Seen.OfType<BoostUsedEvent>());

                DriveUntil(() => race.Store.State == GameState.Result);
                Assert.True(race.Events.Seen.OfType<ShowResultEvent>().Single().ReachedGoal);
                Assert.Equal(VehicleState.Parked, race.Car.State);
                Assert.True(race.Car.transform.position.z >= 1250);
                Assert.Equal(503, MKExternalInterface.Instance.GetStars());
                var saved = Reload(race.Config);
                Assert.Equal(3, saved.GetCampaignLevelData(1).Stars);
                Assert.Equal(-1, saved.GetCampaignLevelData(2).Stars);
            });
        }

        [Fact]
        public void Race_AWinPaysOnlyTheStarsAboveTheLevelsRecord()
        {
            UnityMain.Run(() =>
            {
                var race = StartRace();
                race.Config.PersistentData.RegisterCampaignLevel(1, 1);
                DriveUntil(() => race.Store.State == GameState.Result, 2400);
                Assert.Equal(3, race.Store.CurrentLives);
                Assert.Equal(502, MKExternalInterface.Instance.GetStars());
                Assert.Equal(3, Reload(race.Config).GetCampaignLevelData(1).Stars);
            });
        }

        [Fact]
        public void Race_APetrolCanRefillsAndRunningOutOfFuelLoses()
        {
            UnityMain.Run(() =>
            {
                var race = StartRace(maxFuel: 3);
                DriveUntil(() => race.Store.State == GameState.Driving);
                DriveUntil(() => race.Car.Fuel < 1.5f);
                var fuel = race.Car.Fuel;

                var can = new GameObject("Jerrycan").AddComponent<Jerrycan>();
                can.SoundSource = can.gameObject.AddComponent<AudioSource>();
                Touch(race.Car, can.gameObject);
                Assert.Equal(fuel + 3 * 0.35f, race.Car.Fuel, 4);
                Assert.False(can.gameObject.activeSelf);

                DriveUntil(() => race.Store.State == GameState.Result);
                Assert.Equal(VehicleState.OutOfFuel, race.Car.State);
                Assert.Equal(0, race.Store.CurrentLives);
                Assert.False(race.Events.Seen.OfType<ShowResultEvent>().Single().ReachedGoal);
                Assert.Equal(-1, Reload(race.Config).GetCampaignLevelData(1).Stars);
                Assert.Null(Reload(race.Config).GetCampaignLevelData(2));
            });
        }

        [Fact]
        public void Race_EachCrashCostsALifeAndTheThirdLoses()
        {
            UnityMain.Run(() =>
            {
                var race = StartRace();
                DriveUntil(() => race.Store.State == GameState.Driving);
                for (int crash = 1; crash <= 3; crash++)
                {
                    EngineHost.Run(5);
                    var rock = new GameObject("Boulder");
                    rock.AddComponent<RoadBlock>();
                    Collide(race.Car, rock);
                    Assert.True(race.Car.HasCrashed);
                    if (crash == 3)
                    {
                        break;
                    }
                    // Reset on the current chunk's first node, a new countdown, then on again.
                    DriveUntil(() => race.Events.Seen.OfType<CRCrashReset>().Count() == crash);
                    Assert.Equal(3 - crash, race.Store.CurrentLives);
                    DriveUntil(() => race.Car.IsRacing);
                    Assert.Equal(race.Events.Seen.OfType<CRCrashReset>().Last().ResetNode.transform.position.z, race.Car.transform.position.z, 1);
                }
                DriveUntil(() => race.Store.State == GameState.Result);
                Assert.Equal(0, race.Store.CurrentLives);
                Assert.False(race.Events.Seen.OfType<ShowResultEvent>().Single().ReachedGoal);
                Assert.Equal(1, race.Config.PersistentData.GetCampaignLevelData(1).CurrentEase);
                Assert.Equal(500, MKExternalInterface.Instance.GetStars());
            });
        }

        static string Navigate(IFluxAction action)
        {
            var nav = CRNavigationStore.Instance;
            Dispatch(action);
            EngineHost.Step();
            return SceneManager.GetActiveScene().name;
        }

        static void RegisterScenes()
        {
            foreach (var name in new[] { GameScene.MainMenuSceneName, GameScene.GameSceneName, GameScene.FlierUnlockSceneName, GameScene.EndGameSceneName })
                EngineHost.RegisterScene(name, () => { });
        }

        [Fact]
        public void Navigation_EachStateOpensItsSceneThroughTheHostBridge()
        {
            UnityMain.Run(() =>
            {
                Open();
                RegisterScenes();
                Assert.Equal("GarneLia_Game", Navigate(new OpenGame()));
                Assert.Equal("GarneLia_EndGameScene", Navigate(new OpenEndGame()));
                Assert.Equal("GarneLia_UnlockScene", Navigate(new OpenVehicleUnlock { VehicleType = VehicleType.Futurismo }));

                // Leaving the host's QR service without a code shows the main menu.
                MKExternalInterface.Instance.OpenQRService = (onExit, onCode, orientation) => onExit();
                Assert.Equal("GarneLia_StartMenu", Navigate(new OpenQR()));
            });
        }

        [Fact]
        public void Navigation_AShownStateIsNotOpenedAgainAndTheUnlockClosesBackToItsOrigin()
        {
            UnityMain.Run(() =>
            {
                Open();
                var opened = new List<string>();
                MKExternalInterface.Instance.OpenScene = (name, onFinish, hide) => opened.Add(name);
                var nav = CRNavigationStore.Instance;
                Dispatch(new OpenGame());
                Dispatch(new OpenGame());
                Dispatch(new OpenVehicleUnlock { VehicleType = VehicleType.NightShifter });
                Dispatch(new CloseFlierUnlock());
                Dispatch(new CROpenMainMenu());
                Assert.Equal(new[] { "GarneLia_Game", "GarneLia_UnlockScene", "GarneLia_Game", "GarneLia_StartMenu" }, opened);
                Assert.Equal(CRNavigationStore.GameNavigationState.Game, nav.PreviousNavigationState);
            });
        }

        [Fact]
        public void Navigation_ACodeFromTheHostQrServiceUnlocksAndOpensTheUnlockScene()
        {
            UnityMain.Run(() =>
            {
                var config = Open("GL-GT", VehicleType.GTHunter);
                RegisterScenes();
                MKExternalInterface.Instance.OpenQRService = (onExit, onCode, orientation) => onCode("GL-GT");
                var nav = CRNavigationStore.Instance;
                Dispatch(new OpenQR());

                Assert.Equal(VehicleType.GTHunter, nav.LoadPayload);
                Assert.True(config.PersistentData.IsVehicleUnlocked(VehicleType.GTHunter));
                EngineHost.Step();
                Assert.Equal("GarneLia_UnlockScene", SceneManager.GetActiveScene().name);
            });
        }
    }
}
