using System.Collections.Generic;
using System.IO;
using FlyAngry;
using FluxUnity;
using MKExternal;
using UnityEngine;
using UnityEngine.SceneManagement;
using PeldaNorPlayer;
using Xunit;

namespace Tests
{
    public class FlyAngryTests
    {
        class Observer : IFluxStoreObserver
        {
            public readonly List<IFluxEvent> Seen = new List<IFluxEvent>();
            public void Refresh(IFluxEvent e) { if (e != null) Seen.Add(e); }
        }

        /// <summary>
        /// What the host does before the content opens: a fresh dispatcher (the navigation store
        /// registers itself once per run) and the bridge pointed at the tester host.
        /// </summary>
        static FlyAngryConfigurationStore Open()
        {
            var nav = GameNavigationStore.Instance;
            ABDispatcher.Instance.Clear();
            ABDispatcher.Instance.RegisterStore(nav);
            PeldaNor.MKInterfaceTester.Instance.Initialize();
            return FlyAngryConfigurationStore.Instance;
        }

        static LevelParameters Level(int id, int slots = 3)
        {
            var lp = ScriptableObject.CreateInstance<LevelParameters>();
            lp.LevelID = id;
            lp.Slots = slots;
            return lp;
        }

        static GameObject Child(GameObject parent, string name)
        {
            var go = new GameObject(name);
            go.transform.SetParent(parent.transform, false);
            return go;
        }

        /// <summary>
        /// The game scene's objects: the round store (with its audio source), the camera, a team
        /// area prefab with three sling slots and one special slot, and the slingshot prefab.
        /// </summary>
        static FlyAngryStore GameScene()
        {
            var area = new GameObject("TeamArea");
            var team = area.AddComponent<TeamArea>();
            team.SlingshotPosition = Child(area, "Slingshot").transform;
            team.SelectionCamPos = Child(area, "CamPos").transform;
            team.StartBase = Child(area, "Base");
            team.SlingSpawnRoot = Child(area, "Slots").transform;
            for (int i = 0; i < 4; i++)
                Child(team.SlingSpawnRoot.gameObject, "Slot" + i).AddComponent<SlingSpawnpoint>().IsSpecial = i == 3;

            var go = new GameObject("FlyAngryStore");
            go.SetActive(false);
            go.AddComponent<AudioSource>();
            var store = go.AddComponent<FlyAngryStore>();
            var cam = new GameObject("Camera");
            cam.AddComponent<SmoothFollow>();
            store.CamHandler = cam.AddComponent<CameraHandler>();
            store.CamHandler.FadeImage = new GameObject("Fade").AddComponent<UnityEngine.UI.Image>();
            store.TeamAreaPrefab = team;
            store.SlingshotPrefab = new GameObject("SlingshotPrefab");
            go.SetActive(true);
            return store;
        }

        static T Bird<T>() where T : BaseFlier
        {
            var go = new GameObject(typeof(T).Name);
            go.SetActive(false);
            return go.AddComponent<T>();
        }

        /// <summary>
        /// Starts a level from the campaign map and places the birds in the sling slots.
        /// </summary>
        static FlyAngryStore StartRound(FlyAngryConfigurationStore config, int level, params BaseFlier[] birds)
        {
            ABDispatcher.Instance.Dispatch(new StartGame { Parameters = Level(level) });
            var store = GameScene();
            EngineHost.Step();
            ABDispatcher.Instance.Dispatch(new MapInitialized { Position = Vector3.zero });
            ABDispatcher.Instance.Dispatch(new TeamselectorInitialized());
            for (int i = 0; i < birds.Length; i++)
                store.TeamArea.SlingSpawnList[i].SetFlier(birds[i]);
            ABDispatcher.Instance.Dispatch(new TeamSelected());
            return store;
        }

        [Fact]
        public void TheHubOpensTheStartMenuAndTheFirstLevelPinOpensTheGame()
        {
            UnityMain.Run(() =>
            {
                ContentFromHub.Open(PeldaNor.ContentType.AngryBirds, 100, "angrybirds", FlyAngry.GameScene.MainMenuSceneName, PeldaNorPlayer.FlyAngryScenes.Register);
                var config = FlyAngryConfigurationStore.Instance;
                Assert.True(EngineHost.RunUntil(() => config.LanguageInitialized, 60));
                Assert.Equal("Play", config.GetLocalizationText("PLAY"));
                Assert.Equal(PeldaNor.AppNavigationStore.Instance.ActiveContent.DirPath, config.AppContextData.ContentSavePath);
                foreach (var p in UserInput.List()) System.Console.WriteLine("LIST " + p);
                UserInput.Idle();
                UserInput.Tap("Campaign/Map/Cell: 0/Level0/Pin(Clone)");
                System.Console.WriteLine("STATE " + config.State + " " + ABDispatcher.Instance.IsStoreRegistered(2));
                System.Console.WriteLine("SCENE " + SceneManager.GetActiveScene().name);
                foreach (var p in UserInput.List()) System.Console.WriteLine("LIST " + p);
                Assert.Equal(FlyAngry.GameScene.GameSceneName, SceneManager.GetActiveScene().name);
                Assert.Equal(GameNavigationStore.GameNavigationState.Game, GameNavigationStore.Instance.CurrentNavigationState);
                Assert.NotNull(FlyAngryStore.Instance.TeamArea);
            });
        }

        [Fact]
        public void MenuShowsTheCollectionAndTheCampaignWithItsTexts()
        {
            UnityMain.Run(() =>
            {
                var config = Open();
                Assert.Equal("PLAY", config.GetLocalizationText("PLAY"));
                var menu = FlyAngryScenes.StartMenu();
                EngineHost.Step();
                Assert.True(config.LanguageInitialized);
                Assert.Equal("Play", config.GetLocalizationText("PLAY"));
                Assert.Equal("Missing EXIT", config.GetLocalizationText("EXIT"));
                Assert.Equal("Jogar", menu.LocalizationHub.GetLocalization("pt")["PLAY"]);
                Assert.Equal(FlyAngryStartMenuState.Logo, config.State);
                Assert.False(menu.Root.activeSelf);

                ABDispatcher.Instance.Dispatch(new ShowBirdCollection());
                Assert.Equal(FlyAngryStartMenuState.CollectionView, config.State);
                Assert.True(menu.Root.activeSelf);
                var birds = menu.BirdContainer.GetComponentsInChildren<FlierCollectionControl>();
                Assert.True(birds[0].Unlocked);
                Assert.False(birds[1].Unlocked);

                // A bird bought with stars is shown unlocked half a second later.
                ABDispatcher.Instance.Dispatch(new UnlockFlierStar { FlierInfo = new StarUnlockFlierInfo { FlierType = FlierType.Red, Cost = 15 } });
                Assert.True(EngineHost.RunUntil(() => birds[1].Unlocked, 60));
                Assert.False(birds[1].LockedObject.activeSelf);

                ABDispatcher.Instance.Dispatch(new ShowCampaingMenu());
                Assert.Equal(FlyAngryStartMenuState.CampainView, config.State);
                Assert.False(menu.Root.activeSelf);
                ABDispatcher.Instance.Dispatch(new OpenMainMenu());
                Assert.Equal(FlyAngryStartMenuState.CollectionView, config.State);
                MKExternalInterface.Instance.AddStars(15, "test");
            });
        }

        [Fact]
        public void ClosingTheGameHandsBackToTheHost()
        {
            UnityMain.Run(() =>
            {
                var config = Open();
                var menu = FlyAngryScenes.StartMenu();
                EngineHost.Step();
                bool closed = false;
                MKExternalInterface.Instance.CloseExternalApp = () => closed = true;

                menu.CloseGame();
                Assert.True(closed);
                Assert.False(FlyAngryConfigurationStore.InstanceExists);
                Assert.False(ABDispatcher.Instance.IsStoreRegistered(config.FluxStoreID));
                PeldaNor.MKInterfaceTester.Instance.Initialize();
            });
        }

        [Fact]
        public void BirdsUnlockWithStarsAtARisingCostAndNotWithTooFew()
        {
            UnityMain.Run(() =>
            {
                var config = Open();
                var host = MKExternalInterface.Instance;
                var seen = new Observer();
                config.RegisterObserver(seen);

                int cost = config.PersistentData.GetFlierUnlockCost();
                Assert.Equal(15, cost);
                int stars = host.GetStars();
                ABDispatcher.Instance.Dispatch(new UnlockFlierStar { FlierInfo = new StarUnlockFlierInfo { FlierType = FlierType.Red, Cost = cost } });
                Assert.Equal(1, config.PersistentData.GetFlierData(FlierType.Red).UnlockedCount);
                Assert.Equal(stars - cost, host.GetStars());
                Assert.Contains(seen.Seen, e => e is BirdUnlockedEvent && ((BirdUnlockedEvent)e).FlierType == FlierType.Red);
                Assert.Equal(20, config.PersistentData.GetFlierUnlockCost());

                host.UseStars(stars - cost - 5, "test");
                ABDispatcher.Instance.Dispatch(new UnlockFlierStar { FlierInfo = new StarUnlockFlierInfo { FlierType = FlierType.Blue, Cost = 20 } });
                Assert.Null(config.PersistentData.GetFlierData(FlierType.Blue));
                Assert.Equal(5, host.GetStars());
                host.AddStars(stars - 5, "test");
            });
        }

        [Fact]
        public void AQRCodeFromTheListUnlocksItsBird()
        {
            UnityMain.Run(() =>
            {
                var config = Open();
                config.QRList = new BirdQRCodeDictionary { { "AB-YELLOW", FlierType.Yellow } };

                ABDispatcher.Instance.Dispatch(new UnlockFlierQR { FlierInfo = new QRUnlockFlierInfo { QRCode = "AB-NONE" } });
                Assert.Null(config.PersistentData.GetFlierData(FlierType.Yellow));
                ABDispatcher.Instance.Dispatch(new UnlockFlierQR { FlierInfo = new QRUnlockFlierInfo { QRCode = "AB-YELLOW" } });
                Assert.Equal(1, config.PersistentData.GetFlierData(FlierType.Yellow).UnlockedCount);
            });
        }

        [Fact]
        public void TheScanScreenUnlocksAListedBirdOncePerDay()
        {
            UnityMain.Run(() =>
            {
                var config = Open();
                config.QRList = new BirdQRCodeDictionary { { "AB-YELLOW", FlierType.Yellow }, { "AB-BLUE", FlierType.Blue } };
                EngineHost.RegisterScene("FlyAngry_FlierUnlockScene", () => { });
                ABDispatcher.Instance.Dispatch(new OpenQR());

                var go = new GameObject("QR");
                go.SetActive(false);
                var screen = go.AddComponent<QRCodeRenderer>();
                screen.Root = Child(go, "Root");
                screen.QRCanvas = Child(go, "Canvas").AddComponent<Canvas>();
                screen.ScreenspaceCamera = Child(go, "Camera").AddComponent<Camera>();
                screen.LiveScanner = Child(go, "Scanner").AddComponent<MobileQRScanner>();
                screen.CrossairAnimator = Child(go, "Crosshair").AddComponent<Animator>();
                screen.ErrorBox = Child(go, "Error");
                screen.ErrorBoxText = Child(screen.ErrorBox, "Text").AddComponent<UnityEngine.UI.Text>();
                screen.BlockPanel = Child(go, "Block");
                screen.QRList = config.QRList;
                go.SetActive(true);
                EngineHost.Step();

                // The camera's decoder reports what it read; an unlisted code is skipped.
                screen.LiveScanner.OnCodeScanned("AB-NONE");
                screen.LiveScanner.OnCodeScanned("AB-YELLOW");
                Assert.Equal(1, config.PersistentData.GetFlierData(FlierType.Yellow).UnlockedCount);
                Assert.True(EngineHost.RunUntil(() => GameNavigationStore.Instance.CurrentNavigationState == GameNavigationStore.GameNavigationState.FlierUnlock, 100));

                // A code already used today shows the error instead.
                config.PersistentData.RegisterQR("AB-BLUE", "" + System.DateTime.Now.Year + System.DateTime.Now.Month + System.DateTime.Now.Day);
                screen.CloseErrorBox();
                screen.LiveScanner.OnCodeScanned("AB-BLUE");
                Assert.True(screen.ErrorBox.activeSelf);
                Assert.Null(config.PersistentData.GetFlierData(FlierType.Blue));

                // Leaving the screen lets it sign off from the store while the store is still there.
                Object.Destroy(go);
                EngineHost.Step();
            });
        }

        [Fact]
        public void NavigationOpensTheSceneOfEachScreen()
        {
            UnityMain.Run(() =>
            {
                Open();
                var nav = GameNavigationStore.Instance;
                var opened = new List<string>();
                foreach (var name in new[] { "FlyAngry_StartMenuScene", "FlyAngry_FlierUnlockScene" })
                    EngineHost.RegisterScene(name, () => opened.Add(name));
                ABDispatcher.Instance.Dispatch(new OpenMainMenu());
                ABDispatcher.Instance.Dispatch(new OpenFlierUnlock { FlierType = FlierType.Pink });
                EngineHost.Step();
                Assert.Equal(GameNavigationStore.GameNavigationState.FlierUnlock, nav.CurrentNavigationState);
                Assert.Equal(FlierType.Pink, nav.LoadPayload);
                Assert.Equal("FlyAngry_FlierUnlockScene", SceneManager.GetActiveScene().name);

                ABDispatcher.Instance.Dispatch(new CloseFlierUnlock());
                EngineHost.Step();
                Assert.Equal(GameNavigationStore.GameNavigationState.MainMenu, nav.CurrentNavigationState);
                Assert.Equal("FlyAngry_StartMenuScene", SceneManager.GetActiveScene().name);
                Assert.Equal("FlyAngry_FlierUnlockScene", opened[opened.Count - 2]);
                Assert.True(FlyAngryConfigurationStore.InstanceExists);
            });
        }

        [Fact]
        public void ARoundWithEggsACheckpointACrashAndALandingSavesTwoStarsAndUnlocksTheNextLevel()
        {
            UnityMain.Run(() =>
            {
                var config = Open();
                int hostStars = MKExternalInterface.Instance.GetStars();
                var red = Bird<RedBird>();
                var store = StartRound(config, 4, red, Bird<YellowBird>(), Bird<BlueBird>());
                Assert.Equal(GameState.Aiming, store.State);
                Assert.Equal(3, store.CurrentLives);

                ABDispatcher.Instance.Dispatch(new SlingshotFired { Flier = red });
                Assert.Equal(GameState.Flying, store.State);
                ABDispatcher.Instance.Dispatch(new EggCollected { EggPower = 150 });
                ABDispatcher.Instance.Dispatch(new EggCollected { EggPower = 150 });
                Assert.Equal(300, store.EggPoints);
                Assert.Equal(store.PowerCap, store.PowerLevel);
                Assert.True(store.CanUsePower());

                var checkpoint = new Vector3(0, 0, 2000);
                ABDispatcher.Instance.Dispatch(new ActivateCheckPoint { Position = checkpoint });
                ABDispatcher.Instance.Dispatch(new ActivateCheckPoint { Position = new Vector3(0, 0, 1000) });
                Assert.Equal(checkpoint, store.CurrentCheckpoint);

                // The camera closes in on the crash and then hands it back to the store.
                ABDispatcher.Instance.Dispatch(new FlierCrashed());
                Assert.True(EngineHost.RunUntil(() => store.CurrentLives == 2, 600));
                Assert.Equal(checkpoint, store.TeamArea.transform.position);

                ABDispatcher.Instance.Dispatch(new FlierLanded());
                Assert.Equal(GameState.Result, store.State);
                Assert.Equal(2, config.PersistentData.GetCampaignLevelData(4).Stars);
                Assert.Equal(300, config.PersistentData.GetCampaignLevelData(4).HighScore);
                Assert.NotNull(config.PersistentData.GetCampaignLevelData(5));
                Assert.Equal(hostStars + 2, MKExternalInterface.Instance.GetStars());

                string saved = Application.persistentDataPath + "/PersistentData1.json";
                Assert.True(File.Exists(saved));
                Assert.Equal(2, PersistentData.Create("1").GetCampaignLevelData(4).Stars);
                Assert.Null(PersistentData.Create("2").GetCampaignLevelData(4));
                MKExternalInterface.Instance.UseStars(2, "test");
            });
        }

        [Fact]
        public void LosingEveryBirdEndsTheRoundWithoutStarsAndEasesTheLevel()
        {
            UnityMain.Run(() =>
            {
                var config = Open();
                var red = Bird<RedBird>();
                var store = StartRound(config, 2, red);
                var seen = new Observer();
                store.RegisterObserver(seen);

                ABDispatcher.Instance.Dispatch(new SlingshotFired { Flier = red });
                ABDispatcher.Instance.Dispatch(new ProcessCrash());
                Assert.Equal(0, store.CurrentLives);
                Assert.Equal(GameState.Result, store.State);
                Assert.Contains(seen.Seen, e => e is ShowResultEvent && !((ShowResultEvent)e).Landed);
                Assert.Equal(0, config.PersistentData.GetCampaignLevelData(2).Stars);
                Assert.Equal(1, config.PersistentData.GetCampaignLevelData(2).CurrentEase);
                Assert.Null(config.PersistentData.GetCampaignLevelData(3));
            });
        }

        [Fact]
        public void AFreedBirdComesBackToTheTeam()
        {
            UnityMain.Run(() =>
            {
                var config = Open();
                var red = Bird<RedBird>();
                var store = StartRound(config, 1, red, Bird<RedBird>());
                ABDispatcher.Instance.Dispatch(new SlingshotFired { Flier = red });
                ABDispatcher.Instance.Dispatch(new ProcessCrash());
                Assert.Equal(1, store.CurrentLives);
                Assert.Equal(FlierType.Red, store.GetKnockedOutBird());

                ABDispatcher.Instance.Dispatch(new FreeFlier { Flier = red });
                Assert.Equal(2, store.CurrentLives);
                Assert.Null(store.GetKnockedOutBird());
            });
        }

        /// <summary>
        /// A level whose chunk catalogue holds one start chunk and pathways of three lengths, each
        /// pathway with two spawn points for pig fighters from the prefab listing.
        /// </summary>
        static ChunkManager BuildLevel(int levelId, int viewLength, int length = 0, int checkpoints = 0)
        {
            Open();
            var chunks = ScriptableObject.CreateInstance<ChunkList>();
            var prefabs = new GameObject("Prefabs");
            prefabs.SetActive(false);
            var listing = ScriptableObject.CreateInstance<PrefabListing>();
            listing.PList[SpawnType.FighterPig] = Child(prefabs, "FighterPig");
            listing.PList[SpawnType.FighterPig].AddComponent<FighterPig>();
            GameObject Add<T>(ChunkType type, LengthType length, string name) where T : BaseChunk
            {
                var go = Child(prefabs, name);
                go.AddComponent<T>().LengthType = length;
                if (!chunks.TypeDictionary.ContainsKey(type))
                    chunks.TypeDictionary[type] = new ChunkTypeList { LengthDictionary = new LengthTypeDictionary() };
                var lengths = chunks.TypeDictionary[type].LengthDictionary;
                if (!lengths.ContainsKey(length))
                    lengths[length] = new LengthTypeList { PrefabList = new List<GameObject>() };
                lengths[length].PrefabList.Add(go);
                return go;
            }
            var start = Add<StartChunk>(ChunkType.Start, LengthType.Double, "Start");
            start.GetComponent<StartChunk>().SlingshotAnchor = Child(start, "Anchor").transform;
            foreach (LengthType l in new[] { LengthType.Single, LengthType.Double, LengthType.Triple })
                for (int i = 0; i < 3; i++)
                {
                    var chunk = Add<PathwayChunk>(ChunkType.Pathway, l, "Path" + l + i);
                    var root = Child(chunk, "Spawns");
                    chunk.GetComponent<PathwayChunk>().SpawnRoot = root.transform;
                    for (int j = 0; j < 2; j++)
                    {
                        var sp = Child(root, "Point" + j).AddComponent<BaseSpawnPoint>();
                        sp.SpawnType = SpawnType.FighterPig;
                        sp.Weight = 1;
                        sp.IgnoreBounds = true;
                        sp.transform.localPosition = new Vector3(j * 50, 0, 100);
                    }
                }

            Add<CheckpointChunk>(ChunkType.Checkpoint, LengthType.Double, "Checkpoint");
            Add<EndChunk>(ChunkType.End, LengthType.Double, "End");

            var lp = Level(levelId);
            lp.LevelLength = length;
            lp.CheckPointCount = checkpoints;
            lp.ChunkList = chunks;
            lp.SpawnParameters = ScriptableObject.CreateInstance<LevelSpawnParameters>();
            ABDispatcher.Instance.Dispatch(new StartGame { Parameters = lp });
            var store = GameScene();
            store.PrefabListing = listing;
            var manager = new GameObject("Chunks").AddComponent<ChunkManager>();
            manager.ViewMinLength = viewLength;
            Assert.True(EngineHost.RunUntil(() => store.TeamArea != null, 200));
            return manager;
        }

        static List<string> Chunks(ChunkManager manager)
        {
            var names = new List<string>();
            foreach (Transform t in manager.transform)
                if (t.gameObject.activeSelf)
                    names.Add(t.GetComponent<BaseChunk>().PrefabName + "@" + t.localPosition.z);
            return names;
        }

        static List<string> BuildLevel(int levelId)
        {
            EngineHost.Reset();
            return Chunks(BuildLevel(levelId, 6000));
        }

        [Fact]
        public void TheSameLevelSeedBuildsTheSameChunks()
        {
            UnityMain.Run(() =>
            {
                var first = BuildLevel(7);
                Random.InitState(99);
                Random.Range(0, 100);
                var again = BuildLevel(7);
                var other = BuildLevel(8);
                Assert.True(first.Count > 5);
                Assert.Equal(first, again);
                Assert.NotEqual(first, other);
            });
        }

        [Fact]
        public void ALevelRunsThroughItsCheckpointsToItsEnd()
        {
            UnityMain.Run(() =>
            {
                var manager = BuildLevel(3, 1500, 6000, 2);
                var store = FlyAngryStore.Instance;
                var red = Bird<RedBird>();
                store.TeamArea.SlingSpawnList[0].SetFlier(red);
                ABDispatcher.Instance.Dispatch(new TeamSelected());
                ABDispatcher.Instance.Dispatch(new SlingshotFired { Flier = red });

                var types = new SortedDictionary<float, ChunkType>();
                for (int z = 0; z <= 7000; z += 250)
                {
                    red.transform.position = new Vector3(0, 0, z);
                    EngineHost.Run(3);
                    foreach (var chunk in manager.GetComponentsInChildren<BaseChunk>())
                        types[chunk.transform.localPosition.z] = chunk.ChunkType;
                }

                Assert.Equal(ChunkType.Start, types[0]);
                Assert.Equal(ChunkType.Checkpoint, types[2000]);
                Assert.Equal(ChunkType.Checkpoint, types[4000]);
                Assert.Equal(ChunkType.End, types[6000]);
                Assert.Equal(6000, System.Linq.Enumerable.Last(types.Keys));
                Assert.Equal(2, System.Linq.Enumerable.Count(types.Values, t => t == ChunkType.Checkpoint));
            });
        }

        [Fact]
        public void ACrashRebuildsTheLevelFromTheCheckpoint()
        {
            UnityMain.Run(() =>
            {
                var manager = BuildLevel(5, 1500);
                var store = FlyAngryStore.Instance;
                ABDispatcher.Instance.Dispatch(new TeamselectorInitialized());
                var red = Bird<RedBird>();
                store.TeamArea.SlingSpawnList[0].SetFlier(red);
                store.TeamArea.SlingSpawnList[1].SetFlier(Bird<BlueBird>());
                ABDispatcher.Instance.Dispatch(new TeamSelected());
                ABDispatcher.Instance.Dispatch(new SlingshotFired { Flier = red });

                // The bird flies on; chunks stream in ahead of it and those behind are dropped.
                var built = new Dictionary<float, string>();
                void Record() { foreach (Transform t in manager.transform) built[t.localPosition.z] = t.GetComponent<BaseChunk>().PrefabName; }
                red.transform.position = new Vector3(0, 0, 2600);
                EngineHost.Run(20);
                Record();
                ABDispatcher.Instance.Dispatch(new ActivateCheckPoint { Position = new Vector3(0, 0, 2000) });
                red.transform.position = new Vector3(0, 0, 3400);
                EngineHost.Run(20);
                Record();
                Assert.Contains(manager.GetComponentsInChildren<FighterPig>(), p => p.Clock != null);

                ABDispatcher.Instance.Dispatch(new ProcessCrash());
                Assert.Equal(1, store.CurrentLives);
                Assert.Equal(new Vector3(0, 0, 2000), store.TeamArea.transform.position);
                Assert.True(EngineHost.RunUntil(() => store.State == GameState.Aiming, 200));
                EngineHost.Run(2);

                // The chunk holding the checkpoint and those after it come back as they were.
                var current = manager.CurrentChunk;
                Assert.True(current.transform.position.z <= 2000 && current.transform.position.z + current.Length > 2000);
                foreach (Transform t in manager.transform)
                    Assert.Equal(built[t.localPosition.z], t.GetComponent<BaseChunk>().PrefabName);
                Assert.Equal(2, current.GetComponentsInChildren<FighterPig>().Length);
            });
        }

        [Fact]
        public void PowerOnboardingShowsOncePerBirdAndPausesTime()
        {
            UnityMain.Run(() =>
            {
                var earlier = PersistentData.Create("1");
                for (int i = 0; i < 3; i++)
                    earlier.IncreasePowerOnboardingCount(FlierType.Yellow);
                var config = Open();
                var red = Bird<RedBird>();
                var store = StartRound(config, 1, red);
                ABDispatcher.Instance.Dispatch(new SlingshotFired { Flier = red });

                ABDispatcher.Instance.Dispatch(new PowerActivated());
                Assert.Equal(1, config.PersistentData.GetPowerOnboardingCount(FlierType.Red).Key);
                Assert.True(TimeManager.Instance.Paused);
                ABDispatcher.Instance.Dispatch(new PowerOnBoardingClosed());
                Assert.False(TimeManager.Instance.Paused);

                ABDispatcher.Instance.Dispatch(new PowerUsed());
                Assert.Equal(1, config.PersistentData.GetPowerOnboardingCount(FlierType.Red).Key);
                Assert.False(TimeManager.Instance.Paused);
                Assert.Equal(0, store.PowerLevel);

                // A bird whose tip was seen three times in earlier sessions gets it no more.
                var yellow = Bird<YellowBird>();
                ABDispatcher.Instance.Dispatch(new SlingshotFired { Flier = yellow });
                ABDispatcher.Instance.Dispatch(new PowerActivated());
                Assert.False(TimeManager.Instance.Paused);
                Assert.Equal(3, config.PersistentData.GetPowerOnboardingCount(FlierType.Yellow).Key);

                Assert.True(config.CanShowToyOnboarding());
                ABDispatcher.Instance.Dispatch(new ToyOnBoardingShown());
                Assert.False(config.CanShowToyOnboarding());
                Assert.Equal(1, config.PersistentData.ToyOnboardingCount);
            });
        }

        [Fact]
        public void TheToyBonusFillsThePowerBarAndCoolsDownForFiveMinutes()
        {
            UnityMain.Run(() =>
            {
                var config = Open();
                ABDispatcher.Instance.Dispatch(new StartGame { Parameters = Level(3) });
                var store = GameScene();
                ABDispatcher.Instance.Dispatch(new MapInitialized { Position = Vector3.zero });
                ABDispatcher.Instance.Dispatch(new TeamselectorInitialized());
                var seen = new Observer();
                store.RegisterObserver(seen);

                ABDispatcher.Instance.Dispatch(new ToyDetected());
                Assert.True(((ToyUsedEvent)seen.Seen.FindLast(e => e is ToyUsedEvent)).IsEnabled);

                ABDispatcher.Instance.Dispatch(new ToyBonusUsed { BonusType = ToyBonusType.FillBar50 });
                Assert.Equal(store.PowerCap / 2, store.PowerLevel);
                Assert.Equal(ToyBonusType.FillBar50, config.CurrentGameInfo.UnlockedBonus);

                ABDispatcher.Instance.Dispatch(new ToyDetected());
                Assert.False(((ToyUsedEvent)seen.Seen.FindLast(e => e is ToyUsedEvent)).IsEnabled);

                EngineHost.Step(config.BonusCooldownMinutes * 60f);
                ABDispatcher.Instance.Dispatch(new ToyDetected());
                Assert.True(((ToyUsedEvent)seen.Seen.FindLast(e => e is ToyUsedEvent)).IsEnabled);
            });
        }
    }
}
