/*
 * These tests drive the FlyAngry content through simulated taps, drags and engine frames inside
 * UnityMain.Run, then check the stores, the active scene, the saved data and the host's star
 * count. The helpers build on each other. OpenLevel writes a save for child "1" and then calls
 * Open, which resets navigation and loads the start menu. Next OpenLevel taps a map pin,
 * StartRound fills the sling slots and presses Play, Launch releases the slingshot and UsePower
 * waits for the power button and taps it. Tests register an Observer on a store to collect the
 * events it reports. They then search those events for result, power or toy events.
 */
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
        /// <summary>
        /// Collects the events a store reports to its observers, in arrival order, so a test can
        /// later search them by type.
        /// </summary>
        class Observer : IFluxStoreObserver
        {
            public readonly List<IFluxEvent> Seen = new List<IFluxEvent>();
            /// <summary>
            /// Null refreshes are dropped, so Seen holds only events that were actually sent.
            /// </summary>
            public void Refresh(IFluxEvent e) { if (e != null) Seen.Add(e); }
        }

        /// <summary>
        /// The content opened outside the host (the store sets up the tester bridge), from the
        /// player's start menu scene. The navigation store is a plain object that lives for the
        /// whole run: a fresh app starts it on the start menu.
        /// </summary>
        static FlyAngryConfigurationStore Open()
        {
            // The navigation store lives for the whole run, so it is reset first; otherwise the
            // previous test's navigation state would carry over into this one.
            FreshNavigation();
            MKExternalInterface.Instance.GetAppContext = null;
            // Every test opened this way starts from 500 stars. The collection test relies on
            // this: buying a 15-star bird leaves 485.
            PeldaNor.MKInterfaceTester.Instance.StarCount = 500;
            FlyAngryScenes.Register();
            SceneManager.LoadScene(FlyAngry.GameScene.MainMenuSceneName);
            UserInput.Idle();
            return FlyAngryConfigurationStore.Instance;
        }

        /// <summary>
        /// Puts the shared navigation store back in the state a fresh app starts with. It writes
        /// the private fields by reflection: the navigation state becomes MainMenu and the scene
        /// state becomes null.
        /// </summary>
        static void FreshNavigation()
        {
            var nav = GameNavigationStore.Instance;
            typeof(GameNavigationStore).GetField("_CurNavState", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).SetValue(nav, GameNavigationStore.GameNavigationState.MainMenu);
            typeof(GameNavigationStore).GetField("_SceneState", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).SetValue(nav, null);
        }

        /// <summary>The content opened from the hub, as the app opens it (its bootstrap scene holds the permission prompt's listener).</summary>
        static FlyAngryConfigurationStore FromHub()
        {
            FreshNavigation();
            // The hub path takes the scene registration as a callback instead of calling
            // FlyAngryScenes.Register directly as Open does.
            ContentFromHub.Open(PeldaNor.ContentType.AngryBirds, 100, "angrybirds", FlyAngry.GameScene.MainMenuSceneName, FlyAngryScenes.Register);
            UserInput.Idle();
            return FlyAngryConfigurationStore.Instance;
        }

        /// <summary>
        /// Finds a bird's collection tile by the enum value's name under StartMenu/Root/Birds.
        /// Tests read its Unlocked flag to see whether the save holds the bird.
        /// </summary>
        static FlierCollectionControl Entry(FlierType type)
        {
            return UserInput.Find("StartMenu/Root/Birds/" + type).GetComponent<FlierCollectionControl>();
        }

        /// <summary>
        /// Reads the string shown by the UI Text component at the given scene path.
        /// </summary>
        static string Text(string path) { return UserInput.Find(path).GetComponent<UnityEngine.UI.Text>().text; }

        /// <summary>
        /// Taps a level's pin on the map (a level past the first, and each bird past the
        /// hatchling, is open when an earlier session saved it): the game scene opens, builds the
        /// level and shows the team selection.
        /// </summary>
        static FlyAngryStore OpenLevel(int level, params FlierType[] birds)
        {
            // The save belongs to child "1"; the flight test finds it on disk as
            // PersistentData1.json. It is saved before Open so the menu starts with these levels
            // and birds already available.
            var saved = PersistentData.Create("1");
            // Level 1 needs no record. A later level gets its campaign entry so that its pin is
            // present on the map.
            if (level > 1) saved.RegisterCampaignLevel(level, 0, 0);
            foreach (var bird in birds) saved.UnlockFlier(bird);
            saved.Save();
            Open();
            // The map holds three levels per cell. Level 6 gives (6-1)/3 = 1 and (6-1)%3 = 2, so
            // "Cell: 1/Level2"; level 1 gives "Cell: 0/Level0".
            UserInput.Tap("Campaign/Map/Cell: " + (level - 1) / 3 + "/Level" + (level - 1) % 3 + "/Pin(Clone)");
            // Tapping a pin must switch to the game scene, load exactly that level and stop at
            // team selection.
            Assert.Equal(FlyAngry.GameScene.GameSceneName, SceneManager.GetActiveScene().name);
            Assert.Equal(level, FlyAngryStore.Instance.LevelParameters.LevelID);
            Assert.Equal(GameState.TeamSelection, FlyAngryStore.Instance.State);
            return FlyAngryStore.Instance;
        }

        /// <summary>Starts a level from the map: its birds' portraits tapped into the sling slots, then Play.</summary>
        static FlyAngryStore StartRound(int level, params FlierType[] birds)
        {
            var store = OpenLevel(level, birds);
            // Each listed bird is tapped once, in order, so a bird listed twice fills two slots;
            // AFreedBirdComesBackToTheTeam uses this to start with two lives.
            foreach (var bird in birds)
                UserInput.Tap("TeamSelection/Root/Portraits/" + bird);
            UserInput.Tap("TeamSelection/Root/Bars/Play");
            // Play must move the round from team selection to aiming, ready for Launch.
            Assert.Equal(GameState.Aiming, store.State);
            return store;
        }

        /// <summary>The slingshot pulled straight down from the middle of the screen and let go: it fires the first bird of the team up the way.</summary>
        static BaseFlier Launch(FlyAngryStore store)
        {
            // The drag is in screen pixels from (960, 540) to (960, 100); after release the store
            // must be Flying, and the launched bird is read from CurrentBird.
            UserInput.Drag("SlingshotPrefab(Clone)/Drag", 960, 540, 960, 100);
            Assert.Equal(GameState.Flying, store.State);
            return store.CurrentBird;
        }

        /// <summary>A basket the bird catches fills the power bar; the HUD's power button shows and is tapped.</summary>
        static void UsePower(FlyAngryStore store)
        {
            // Runs up to 1500 frames until the power button is active; the assert fails if the
            // bird has not filled the bar by then.
            Assert.True(EngineHost.RunUntil(() => Object.FindObjectOfType<PowerBarControler>().PowerButton.activeSelf, 1500));
            UserInput.Tap("UI/Root/Top/PowerBar/Power");
        }

        [Fact]
        public void TheHubOpensTheStartMenuAndTheFirstLevelPinOpensTheGame()
        {
            UnityMain.Run(() =>
            {
                var config = FromHub();
                // The hub start must load the language: "PLAY" has a translation, while a key
                // without one comes back as "Missing " followed by the key.
                Assert.True(config.LanguageInitialized);
                Assert.Equal("Play", config.GetLocalizationText("PLAY"));
                Assert.Equal("Missing EXIT", config.GetLocalizationText("EXIT"));
                // The content's save path is taken from the hub's active content directory.
                Assert.Equal(PeldaNor.AppNavigationStore.Instance.ActiveContent.DirPath, config.AppContextData.ContentSavePath);
                // The start menu opens on the logo; the other tests press Back to leave it.
                Assert.Equal(FlyAngryStartMenuState.Logo, config.State);

                // The first pin is open without any save, and tapping it switches navigation to
                // Game with level 1 and a team area built.
                UserInput.Tap("Campaign/Map/Cell: 0/Level0/Pin(Clone)");
                Assert.Equal(FlyAngry.GameScene.GameSceneName, SceneManager.GetActiveScene().name);
                Assert.Equal(GameNavigationStore.GameNavigationState.Game, GameNavigationStore.Instance.CurrentNavigationState);
                Assert.Equal(1, FlyAngryStore.Instance.LevelParameters.LevelID);
                Assert.NotNull(FlyAngryStore.Instance.TeamArea);
            });
        }

        [Fact]
        public void ALockedBirdOfTheCollectionIsBoughtWithStarsAtARisingCostAndNotWithTooFew()
        {
            UnityMain.Run(() =>
            {
                var config = Open();
                // Back from the logo goes to the collection view, where the hatchling is owned and
                // the red bird is not.
                UserInput.Back();
                Assert.Equal(FlyAngryStartMenuState.CollectionView, config.State);
                Assert.True(Entry(FlierType.Hatchling).Unlocked);
                Assert.False(Entry(FlierType.Red).Unlocked);

                UserInput.Tap("StartMenu/Root/Birds/Red");
                // Red costs 15 stars. Unlocking it opens the unlock scene with Red's preview and
                // takes the stars: 500 - 15 = 485.
                Assert.Equal("15", Text("StartMenu/UnlockMenu/Popup/Cost"));
                UserInput.Tap("StartMenu/UnlockMenu/Popup/Unlock");
                Assert.Equal(FlyAngry.GameScene.FlierUnlockSceneName, SceneManager.GetActiveScene().name);
                Assert.Equal("RedPreview(Clone)", UserInput.Find("FlierUnlock/Spawn").transform.GetChild(0).name);
                Assert.Equal(485, MKExternalInterface.Instance.GetStars());

                UserInput.Tap("FlierUnlock/Continue");
                Assert.Equal(FlyAngry.GameScene.MainMenuSceneName, SceneManager.GetActiveScene().name);
                Assert.True(Entry(FlierType.Red).Unlocked);
                // With the pool cut to 5, Yellow's cost of 20 cannot be paid. The unlock leaves
                // the scene unchanged, writes no flier data and keeps all 5 stars.
                PeldaNor.MKInterfaceTester.Instance.StarCount = 5;
                UserInput.Tap("StartMenu/Root/Birds/Yellow");
                Assert.Equal("20", Text("StartMenu/UnlockMenu/Popup/Cost"));
                UserInput.Tap("StartMenu/UnlockMenu/Popup/Unlock");
                Assert.Equal(FlyAngry.GameScene.MainMenuSceneName, SceneManager.GetActiveScene().name);
                Assert.Null(config.PersistentData.GetFlierData(FlierType.Yellow));
                Assert.Equal(5, MKExternalInterface.Instance.GetStars());

                // Play in the collection moves the menu to the campaign view.
                UserInput.Tap("StartMenu/Root/Play");
                Assert.Equal(FlyAngryStartMenuState.CampainView, config.State);
            });
        }

        [Fact]
        public void TheQRScreenUnlocksAListedBirdAndShowsItsReveal()
        {
            UnityMain.Run(() =>
            {
                var config = FromHub();
                UserInput.Back();
                UserInput.Tap("StartMenu/Root/QR");
                // The QR tile switches the navigation store to its QR state before any code is
                // read.
                Assert.Equal(GameNavigationStore.GameNavigationState.QR, GameNavigationStore.Instance.CurrentNavigationState);

                // The camera's decoder reports what it read; an unlisted code is skipped.
                var scanner = UserInput.Find("StartMenu/LoadScreen/QR/Scanner").GetComponent<MobileQRScanner>();
                scanner.OnCodeScanned("AB-NONE");
                scanner.OnCodeScanned("AB-YELLOW");
                // Only the listed code counts. After "AB-NONE" is skipped, "AB-YELLOW" gives
                // Yellow an unlock count of exactly 1.
                Assert.Equal(1, config.PersistentData.GetFlierData(FlierType.Yellow).UnlockedCount);
                // The scene change comes some frames after the scan; up to 200 frames are allowed,
                // then one more step lets the preview spawn before its name is checked.
                Assert.True(EngineHost.RunUntil(() => SceneManager.GetActiveScene().name == FlyAngry.GameScene.FlierUnlockSceneName, 200));
                EngineHost.Step();
                Assert.Equal("YellowPreview(Clone)", UserInput.Find("FlierUnlock/Spawn").transform.GetChild(0).name);
            });
        }

        [Fact]
        public void ClosingTheGameHandsBackToTheHost()
        {
            UnityMain.Run(() =>
            {
                var config = Open();
                bool closed = false;
                // The host close hook is replaced so the test can see that Close calls it.
                MKExternalInterface.Instance.CloseExternalApp = () => closed = true;
                UserInput.Back();
                UserInput.Tap("StartMenu/Root/Close");
                Assert.True(closed);
                // Closing also disposes the configuration store and removes it from the
                // dispatcher, so no stale instance or registration stays behind.
                Assert.False(FlyAngryConfigurationStore.InstanceExists);
                Assert.False(ABDispatcher.Instance.IsStoreRegistered(config.FluxStoreID));
                // The tester is initialized again because this test replaced its close hook.
                PeldaNor.MKInterfaceTester.Instance.Initialize();
            });
        }

        [Fact]
        public void AFlightThroughTheFirstLevelsRingsCatchesEggsPassesTheCheckpointsAndLandsWithThreeStarsSaved()
        {
            UnityMain.Run(() =>
            {
                var store = StartRound(1, FlierType.Red);
                var config = FlyAngryConfigurationStore.Instance;
                // The host's count is read after the round starts, so the check below measures
                // only what this level pays: 3 stars add exactly 3.
                int hostStars = MKExternalInterface.Instance.GetStars();
                var seen = new Observer();
                store.RegisterObserver(seen);

                // The rings lift the bird on; baskets it catches fill the power bar; the checkpoint gates and the end chunk's landing take it.
                Launch(store);
                // Eggs must be caught within 900 frames, and by then the baskets have filled the
                // power bar to its cap.
                Assert.True(EngineHost.RunUntil(() => store.EggPoints > 0, 900));
                Assert.Equal(store.PowerCap, store.PowerLevel);
                // The round must reach its result within 3000 frames. The last checkpoint passed
                // is then the one at z = 4000.
                Assert.True(EngineHost.RunUntil(() => store.State == GameState.Result, 3000));
                Assert.Equal(new Vector3(0, 0, 4000), store.CurrentCheckpoint);
                Assert.Contains(seen.Seen, e => e is ShowResultEvent && ((ShowResultEvent)e).Landed);
                // A landing with three stars is saved with the round's egg points as the high
                // score, and it opens level 2 by creating its campaign entry.
                Assert.Equal(3, config.PersistentData.GetCampaignLevelData(1).Stars);
                Assert.Equal(store.EggPoints, config.PersistentData.GetCampaignLevelData(1).HighScore);
                Assert.NotNull(config.PersistentData.GetCampaignLevelData(2));
                Assert.Equal(hostStars + 3, MKExternalInterface.Instance.GetStars());

                // The save reaches disk: a fresh PersistentData for child "1" reads the same three
                // stars back.
                Assert.True(File.Exists(Application.persistentDataPath + "/PersistentData1.json"));
                Assert.Equal(3, PersistentData.Create("1").GetCampaignLevelData(1).Stars);

                // The result shows the three stars lit and the next level; its Play Next opens it.
                var result = UserInput.Find("Result").GetComponent<GameResultRenderer>();
                Assert.True(result.ResultView.activeInHierarchy);
                // A star is lit when its material is not the grayscale one, and all three must be
                // lit.
                Assert.All(result.StarList, star => Assert.NotEqual(result.GrayScaleMat, star.material));
                Assert.Equal("Level 2", result.NextLevelTx.text);
                UserInput.Tap("Result/Canvas/View/PlayNext");
                Assert.Equal(2, FlyAngryStore.Instance.LevelParameters.LevelID);
                Assert.Equal(GameState.TeamSelection, FlyAngryStore.Instance.State);
                // Spends three stars through the host interface, the same number this level paid
                // in.
                MKExternalInterface.Instance.UseStars(3, "test");
            });
        }

        [Fact]
        public void TheLastLevelsLandingOpensTheEndGameWhoseContinueShowsTheMenu()
        {
            UnityMain.Run(() =>
            {
                // Level 6 from an earlier session's save; its rings, too, lift the bird on to the end chunk's landing.
                var store = StartRound(6, FlierType.Red);
                Launch(store);
                Assert.True(EngineHost.RunUntil(() => store.State == GameState.Result, 3000));
                // Play Next must be visible after this landing, because only a landed round offers
                // the next level.
                Assert.True(UserInput.Find("Result/Canvas/View/PlayNext").activeInHierarchy); // shown only after a landing
                UserInput.Tap("Result/Canvas/View/PlayNext");
                Assert.Equal(FlyAngry.GameScene.EndGameSceneName, SceneManager.GetActiveScene().name);
                // The end scene's Continue button starts hidden.
                Assert.False(UserInput.Find("EndGame").GetComponent<EndGameRenderer>().ContinueButton.activeSelf);

                // Advances 2.1 seconds of game time so that the Continue button is showing before
                // it is tapped.
                EngineHost.Step(2.1f);
                UserInput.Tap("EndGame/Continue");
                Assert.Equal(FlyAngry.GameScene.MainMenuSceneName, SceneManager.GetActiveScene().name);
                // Continue returns to the menu scene and puts navigation back on MainMenu.
                Assert.Equal(GameNavigationStore.GameNavigationState.MainMenu, GameNavigationStore.Instance.CurrentNavigationState);

                // The map, on level 6's cell, shows its pins (the scroll view's first report fills it); level 6's pin opens its team selection.
                UserInput.Tap("Campaign/Map/Cell: 1/Level2/Pin(Clone)");
                Assert.Equal(6, FlyAngryStore.Instance.LevelParameters.LevelID);
                Assert.Equal(GameState.TeamSelection, FlyAngryStore.Instance.State);
            });
        }

        [Fact]
        public void ADragOnTheSurfaceDuringTheFlightSteersTheBirdSidewaysAndItStillLands()
        {
            UnityMain.Run(() =>
            {
                var store = StartRound(1, FlierType.Red);
                var seen = new Observer();
                store.RegisterObserver(seen);
                var red = Launch(store);
                EngineHost.Run(30);
                // After 30 frames of flight with no steering, the bird is still on the centre line
                // at x = 0.
                Assert.Equal(0, red.transform.position.x);

                // Dragged 40 px right, the bird goes to the right side of the way (its movement's limit, over the ground):
                // it flies past the baskets in the middle, through the rings, and lands.
                UserInput.Drag("UI/DragSurface", 960, 540, 1000, 540);
                Assert.Equal(125, red.transform.position.x);
                Assert.True(EngineHost.RunUntil(() => store.State == GameState.Result, 3000));
                Assert.Contains(seen.Seen, e => e is ShowResultEvent && ((ShowResultEvent)e).Landed);
                // The baskets sit in the middle of the way, so a bird flying along the right edge
                // catches no eggs and scores 0.
                Assert.Equal(0, store.EggPoints);
            });
        }

        [Fact]
        public void LosingEveryBirdEndsTheRoundWithoutStarsAndEasesTheLevel()
        {
            UnityMain.Run(() =>
            {
                var store = StartRound(2, FlierType.Red);
                var config = FlyAngryConfigurationStore.Instance;
                var seen = new Observer();
                store.RegisterObserver(seen);

                // Shot sideways, past the rings, the bird falls onto the ground: its crash, the camera's close-up, then the store ends the round.
                UserInput.Drag("SlingshotPrefab(Clone)/Drag", 960, 540, 1500, 540);
                var red = store.CurrentBird;
                // With one bird, one loss ends the round: within 900 frames the bird is dead, no
                // lives are left and the result shows a round that did not land.
                Assert.True(EngineHost.RunUntil(() => store.State == GameState.Result, 900));
                Assert.True(red.IsDead);
                Assert.Equal(0, store.CurrentLives);
                Assert.Equal(GameState.Result, store.State);
                Assert.Contains(seen.Seen, e => e is ShowResultEvent && !((ShowResultEvent)e).Landed);
                // The failed round saves 0 stars and an ease of 1 for level 2, and it does not
                // open level 3.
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
                var store = StartRound(1, FlierType.Red, FlierType.Red);
                var red = Launch(store);
                // The dispatched crash knocks out the launched bird: the lives go from 2 to 1 and
                // Red is recorded as the knocked-out bird.
                ABDispatcher.Instance.Dispatch(new ProcessCrash());
                Assert.Equal(1, store.CurrentLives);
                Assert.Equal(FlierType.Red, store.GetKnockedOutBird());

                // Freeing that same bird restores the life and clears the knocked-out bird, so the
                // team is whole again.
                ABDispatcher.Instance.Dispatch(new FreeFlier { Flier = red }); // a cage the bird breaks (collision)
                Assert.Equal(2, store.CurrentLives);
                Assert.Null(store.GetKnockedOutBird());
            });
        }

        /// <summary>
        /// Lists the chunk manager's active children as "PrefabName@localZ", so two builds can be
        /// compared by both prefab and position; inactive children are left out.
        /// </summary>
        static List<string> Chunks(ChunkManager manager)
        {
            var names = new List<string>();
            foreach (Transform t in manager.transform)
                if (t.gameObject.activeSelf)
                    names.Add(t.GetComponent<BaseChunk>().PrefabName + "@" + t.localPosition.z);
            return names;
        }

        /// <summary>The chunks a level's game scene builds, in a fresh app whose random state was stirred first.</summary>
        static List<string> BuildLevel(int levelId, int stir)
        {
            List<string> names = null;
            UnityMain.Run(() =>
            {
                // The global random state is seeded before the level is opened. If the build drew
                // from it, different stir values would yield different chunk lists.
                Random.InitState(stir);
                OpenLevel(levelId);
                names = Chunks(Object.FindObjectOfType<ChunkManager>());
            });
            return names;
        }

        [Fact]
        public void TheSameLevelSeedBuildsTheSameChunks()
        {
            // Level 1 is built with stirs 1 and 99 and must match itself, while level 2 with stir
            // 1 must differ. The count check keeps an empty or single-chunk list from passing
            // trivially.
            var first = BuildLevel(1, 1);
            var again = BuildLevel(1, 99);
            var other = BuildLevel(2, 1);
            Assert.True(first.Count > 1);
            Assert.Equal(first, again);
            Assert.NotEqual(first, other);
        }

        [Fact]
        public void ALevelRunsThroughItsCheckpointsToItsEnd()
        {
            UnityMain.Run(() =>
            {
                var store = StartRound(3, FlierType.Red);
                var manager = Object.FindObjectOfType<ChunkManager>();
                var red = Launch(store);

                // Maps each chunk's local z to its type. A chunk seen at several bird positions
                // simply overwrites its own entry, and the sorted keys give the order along the
                // way.
                var types = new SortedDictionary<float, ChunkType>();
                // The bird is moved from z = 0 to z = 7000 in steps of 250, which is 29 positions.
                // Three frames at each position let the manager stream chunks in around it.
                for (int z = 0; z <= 7000; z += 250)
                {
                    red.transform.position = new Vector3(0, 0, z);
                    EngineHost.Run(3);
                    foreach (var chunk in manager.GetComponentsInChildren<BaseChunk>())
                        types[chunk.transform.localPosition.z] = chunk.ChunkType;
                }

                // The level runs Start at 0, checkpoints at 2000 and 4000, and End at 6000. No
                // chunk lies past 6000, even though the bird went on to 7000, and exactly two
                // checkpoints exist.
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
                var store = StartRound(5, FlierType.Red, FlierType.Blue);
                var manager = Object.FindObjectOfType<ChunkManager>();
                var red = Launch(store);

                // The bird flies on; chunks stream in ahead of it and those behind are dropped.
                var built = new Dictionary<float, string>();
                // Records each child chunk by its local z as its prefab name plus the number of
                // FighterPig components under it. A later call overwrites the entries at the same
                // z.
                void Record() { foreach (Transform t in manager.transform) built[t.localPosition.z] = t.GetComponent<BaseChunk>().PrefabName + t.GetComponentsInChildren<FighterPig>().Length; }
                // At z = 2600 the chunks around the checkpoint are loaded and recorded. The bird
                // is then taken back to 2250 and moved on to 3400, and the chunks built further
                // ahead are recorded as well.
                red.transform.position = new Vector3(0, 0, 2600);
                EngineHost.Run(20);
                Record();
                red.transform.position = new Vector3(0, 0, 2250); // through the checkpoint's gate
                EngineHost.Run(3);
                red.transform.position = new Vector3(0, 0, 3400);
                EngineHost.Run(20);
                Record();
                // At least one pig has a Clock assigned; the same check after the rebuild shows
                // that the rebuilt pigs get theirs again.
                Assert.Contains(manager.GetComponentsInChildren<FighterPig>(), p => p.Clock != null);

                // The crash costs one of the two lives, moves the team area to the checkpoint at z
                // = 2000 and returns the round to aiming within 200 frames.
                ABDispatcher.Instance.Dispatch(new ProcessCrash());
                Assert.Equal(1, store.CurrentLives);
                Assert.Equal(new Vector3(0, 0, 2000), store.TeamArea.transform.position);
                Assert.True(EngineHost.RunUntil(() => store.State == GameState.Aiming, 200));
                EngineHost.Run(2);

                // The chunk holding the checkpoint and those after it come back as they were.
                var current = manager.CurrentChunk;
                // The current chunk must span z = 2000: it starts at or before 2000 and ends after
                // it.
                Assert.True(current.transform.position.z <= 2000 && current.transform.position.z + current.Length > 2000);
                // Every chunk now present must match the record taken at its z with the same
                // prefab and pig count. A chunk at a z that was never recorded makes the lookup
                // throw and fails the test.
                foreach (Transform t in manager.transform)
                    Assert.Equal(built[t.localPosition.z], t.GetComponent<BaseChunk>().PrefabName + t.GetComponentsInChildren<FighterPig>().Length);
                Assert.Contains(manager.GetComponentsInChildren<FighterPig>(), p => p.Clock != null);
            });
        }

        [Fact]
        public void PowerOnboardingShowsOncePerBirdAndPausesTime()
        {
            UnityMain.Run(() =>
            {
                // Yellow's tip count is raised three times in the save before the round is opened,
                // so that Yellow counts as a bird whose tip has already been seen three times.
                var earlier = PersistentData.Create("1");
                for (int i = 0; i < 3; i++)
                    earlier.IncreasePowerOnboardingCount(FlierType.Yellow);
                var store = StartRound(1, FlierType.Red, FlierType.Yellow);
                var config = FlyAngryConfigurationStore.Instance;
                Launch(store);

                UsePower(store);
                // Red's first power use shows the tip, raises Red's count to 1 and pauses time
                // until the tip's Close is tapped.
                Assert.Equal(1, config.PersistentData.GetPowerOnboardingCount(FlierType.Red).Key);
                Assert.True(TimeManager.Instance.Paused);
                UserInput.Tap("UI/PowerTip/Popup/Close");
                Assert.False(TimeManager.Instance.Paused);

                // The red bird's power drains the bar (baskets caught meanwhile refill half their eggs).
                Assert.True(EngineHost.RunUntil(() => store.PowerLevel < store.PowerCap, 300));
                // Red's count stays at 1 after the bar starts to drain, so the tip was shown once
                // during this flight.
                Assert.Equal(1, config.PersistentData.GetPowerOnboardingCount(FlierType.Red).Key);
                Assert.False(TimeManager.Instance.Paused);

                // A bird whose tip was seen three times in earlier sessions gets it no more.
                ABDispatcher.Instance.Dispatch(new ProcessCrash());
                Assert.True(EngineHost.RunUntil(() => store.State == GameState.Aiming, 200));
                Assert.Equal(FlierType.Yellow, Launch(store).FlierType);
                UsePower(store);
                // Yellow's power is used without pausing time, and its count stays at 3.
                Assert.False(TimeManager.Instance.Paused);
                Assert.Equal(3, config.PersistentData.GetPowerOnboardingCount(FlierType.Yellow).Key);

                // The team selection's toy showed its tip once.
                Assert.Equal(1, config.PersistentData.ToyOnboardingCount);
            });
        }

        [Fact]
        public void YellowsPowerSlowsTheWorldDownUnderTheCamerasTint()
        {
            UnityMain.Run(() =>
            {
                var store = StartRound(1, FlierType.Yellow);
                var seen = new Observer();
                store.RegisterObserver(seen);
                Launch(store);
                // Exceptions raised during these steps are collected, not thrown, and the assert
                // after the block requires there to be none.
                var errors = UnityMain.Exceptions(() =>
                {
                    UsePower(store);
                    // The full bar shows as filled; a second tap while the power starts starts no second one.
                    Assert.True(Object.FindObjectOfType<PowerBarControler>().PowerbarAnimator.GetBool("Filled"));
                    UserInput.Tap("UI/PowerTip/Popup/Close");
                    // This second tap on Power comes after the tip is closed, while the first
                    // power is still starting, and 45 frames are then run.
                    UserInput.Tap("UI/Root/Top/PowerBar/Power");
                    EngineHost.Run(45);
                });
                Assert.Empty(errors);
                // Only one power activation is reported. The world clock group then runs at 0.1 of
                // normal speed, and the camera's slow-motion correction is on.
                Assert.Single(seen.Seen, e => e is PowerActivatedEvent);
                Assert.Equal(0.1f, TimeManager.Instance.GetGroupTimeScale(ClockGroup.World));
                Assert.True(store.CamHandler.SlomoCorrection.enabled);
            });
        }

        [Fact]
        public void TheToyBonusFillsThePowerBarAndCoolsDownForFiveMinutes()
        {
            UnityMain.Run(() =>
            {
                // The round stays at team selection with no birds chosen, where the toy is used.
                var store = OpenLevel(3);
                var config = FlyAngryConfigurationStore.Instance;
                var seen = new Observer();
                store.RegisterObserver(seen);

                // The toy's three contact points on the screen (PhysicalToyInterface), a device, not a button. The
                // HUD's bonus box draws its bonus (the seed picks the half bar) and is closed once shown.
                Random.InitState(4);
                ABDispatcher.Instance.Dispatch(new ToyDetected());
                // The first detection is reported as enabled. After 90 frames the bonus box can be
                // closed, and FillBar50 has put the power level at half the cap.
                Assert.True(((ToyUsedEvent)seen.Seen.FindLast(e => e is ToyUsedEvent)).IsEnabled);
                EngineHost.Run(90);
                UserInput.Tap("UI/ToyBonus/Root/Close");
                Assert.Equal(store.PowerCap / 2, store.PowerLevel);
                Assert.Equal(ToyBonusType.FillBar50, config.CurrentGameInfo.UnlockedBonus);

                ABDispatcher.Instance.Dispatch(new ToyDetected());
                // A second detection within the cooldown is reported as disabled.
                Assert.False(((ToyUsedEvent)seen.Seen.FindLast(e => e is ToyUsedEvent)).IsEnabled);

                // After BonusCooldownMinutes × 60 seconds of game time, the toy is reported as
                // enabled again.
                EngineHost.Step(config.BonusCooldownMinutes * 60f);
                ABDispatcher.Instance.Dispatch(new ToyDetected());
                Assert.True(((ToyUsedEvent)seen.Seen.FindLast(e => e is ToyUsedEvent)).IsEnabled);
            });
        }
    }
}
