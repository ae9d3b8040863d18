/*
 * These tests drive the GarneLia racing content through simulated taps and swipes inside
 * UnityMain.Run, then check the race and configuration stores, the active scene, the host's stars
 * and the save. Open loads the start menu with no app context and 500 stars. Race taps a map pin
 * and registers an observer on the race store. DriveUntil then runs frames until a condition
 * holds, and fails the test if it does not hold in time. Reload builds a separate PersistentData
 * from the child ID and save path, so a check sees the saved state and not the live copy the
 * configuration store holds.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using FluxUnity;
using GarneLia;
using MKExternal;
using UnityEngine;
using UnityEngine.SceneManagement;
using PeldaNorPlayer;
using Xunit;
using Tester = PeldaNor.MKInterfaceTester;

namespace Tests
{
    public class GarneLiaTests
    {
        /// <summary>
        /// Collects each non-null event a store reports, in order, for later checks by type.
        /// </summary>
        class Observer : IFluxStoreObserver
        {
            public readonly List<IFluxEvent> Seen = new List<IFluxEvent>();
            public void Refresh(IFluxEvent e) { if (e != null) Seen.Add(e); }
        }

        /// <summary>
        /// The content opened outside the host: no context provider (the store sets up the tester
        /// bridge itself), 500 stars, and the player's start menu scene.
        /// </summary>
        static CRConfigurationStore Open()
        {
            MKExternalInterface.Instance.GetAppContext = null;
            Tester.Instance.StarCount = 500;
            GarneLiaScenes.Register();
            SceneManager.LoadScene(GameScene.MainMenuSceneName);
            UserInput.Idle();
            return CRConfigurationStore.Instance;
        }

        static PersistentData Reload(CRConfigurationStore config)
        {
            // Built from the configuration store's child ID and content save path, so it is kept
            // apart from config.PersistentData.
            return PersistentData.Create(config.ChildID, config.AppContextData.ContentSavePath);
        }

        /// <summary>Taps a level pin on the map: the game scene opens and the race store is read.</summary>
        static CRGameStore Race(int level, Observer events)
        {
            UserInput.Tap("Menu/Campaign/Level" + level);
            Assert.Equal(GameScene.GameSceneName, SceneManager.GetActiveScene().name);
            // The observer is registered once the game scene is active, so it collects events from
            // that point on.
            CRGameStore.Instance.RegisterObserver(events);
            return CRGameStore.Instance;
        }

        /// <summary>
        /// Runs frames until the condition holds, by default at most 1200. If the limit is reached
        /// first, the assert fails.
        /// </summary>
        static void DriveUntil(System.Func<bool> condition, int maxFrames = 1200)
        {
            Assert.True(EngineHost.RunUntil(condition, maxFrames));
        }

        [Fact]
        public void Menu_TheHubOpensTheMapWithThePerChildSave()
        {
            UnityMain.Run(() =>
            {
                ContentFromHub.Open(PeldaNor.ContentType.HotWheels, 101, "hotwheels", GameScene.MainMenuSceneName, GarneLiaScenes.Register);
                UserInput.Idle();
                var config = CRConfigurationStore.Instance;
                // Opened from the hub, the save path is the hub's content directory and the save
                // file is named per child: PersistentData + ChildID + ".json".
                Assert.Equal(PeldaNor.AppNavigationStore.Instance.ActiveContent.DirPath, config.AppContextData.ContentSavePath);
                Assert.EndsWith("PersistentData" + config.ChildID + ".json", config.PersistentData.FilePath);
                // Find throws an ArgumentException for a missing path (see the next test), so this
                // line by itself checks that level 1's pin exists.
                UserInput.Find("Menu/Campaign/Level1");
            });
        }

        [Fact]
        public void Menu_ARaceFromTheMapIsWonAndTheMenuShowsTheNextLevel()
        {
            UnityMain.Run(() =>
            {
                var config = Open();
                // Level 2's pin does not exist before level 1 has been won.
                Assert.Throws<System.ArgumentException>(() => UserInput.Find("Menu/Campaign/Level2"));
                var events = new Observer();
                var store = Race(1, events);
                DriveUntil(() => store.State == GameState.Driving);
                // The race starts with the default Muscle car, which is racing once the store
                // reaches Driving.
                Assert.True(store.CurrentVehicle.IsRacing);
                Assert.Equal(VehicleType.Muscle, store.VehicleData.VehicleType);
                UserInput.Tap("HUD/Root/Boost");
                Assert.True(store.CurrentVehicle.IsBoosting);
                // One tap on Boost starts the boost and sends exactly one BoostUsedEvent.
                Assert.Single(events.Seen.OfType<BoostUsedEvent>());

                DriveUntil(() => store.State == GameState.Result);
                Assert.True(events.Seen.OfType<ShowResultEvent>().Single().ReachedGoal);
                // A three-star win on a new level pays all three stars: 500 + 3 = 503, and the
                // save holds 3 stars.
                Assert.Equal(503, MKExternalInterface.Instance.GetStars());
                Assert.Equal(3, Reload(config).GetCampaignLevelData(1).Stars);

                UserInput.Tap("Result/UI/Menu");
                Assert.Equal(GameScene.MainMenuSceneName, SceneManager.GetActiveScene().name);
                // The result's Menu button returns to the campaign view, where level 2's pin now
                // exists.
                Assert.Equal(CRStartMenuState.CampainView, config.State);
                UserInput.Find("Menu/Campaign/Level2");
            });
        }

        [Fact]
        public void Unlock_ATileOpensThePanelWhoseStarsUnlockTheVehicleOnlyWhenTheyCoverItsCost()
        {
            UnityMain.Run(() =>
            {
                var config = Open();
                UserInput.Tap("Menu/Campaign/Garage");
                Assert.Equal(CRStartMenuState.CollectionView, config.State);
                // With 10 stars the unlock is refused: the stars stay at 10 and the vehicle stays
                // locked.
                Tester.Instance.StarCount = 10;
                UserInput.Tap("Menu/Collection/BlitzSpeeder");
                UserInput.Tap("Menu/VehiclePannel/UnlockPannel/Unlock");
                Assert.Equal(10, MKExternalInterface.Instance.GetStars());
                Assert.False(config.PersistentData.IsVehicleUnlocked(VehicleType.BlitzSpeeder));

                Tester.Instance.StarCount = 120;
                UserInput.Tap("Menu/Collection/BlitzSpeeder");
                var events = new Observer();
                // Registered just before the second unlock, so the list holds only the events of
                // that unlock.
                config.RegisterObserver(events);
                UserInput.Tap("Menu/VehiclePannel/UnlockPannel/Unlock");
                // The menu change goes out before the unlock event, as on the QR path.
                Assert.Equal(new[] { typeof(CRMainMenuStateChange), typeof(VehicleUnlockedEvent) }, events.Seen.Select(e => e.GetType()));
                Assert.Equal(GameScene.FlierUnlockSceneName, SceneManager.GetActiveScene().name);
                // With 120 stars the unlock succeeds and leaves 105, so the vehicle costs 15. The
                // unlock is also saved.
                Assert.Equal(105, MKExternalInterface.Instance.GetStars());
                Assert.True(Reload(config).IsVehicleUnlocked(VehicleType.BlitzSpeeder));
                Assert.Equal("BlitzSpeeder(Clone)", UserInput.Find("VehicleUnlock/Turntable").transform.GetChild(0).name);

                UserInput.Tap("VehicleUnlock/Continue");
                Assert.Equal(GameScene.MainMenuSceneName, SceneManager.GetActiveScene().name);
                // Continue makes the new vehicle the selected one and returns to the campaign
                // view.
                Assert.Equal(VehicleType.BlitzSpeeder, config.SelectedVehicleType);
                Assert.Equal(CRStartMenuState.CampainView, config.State);
            });
        }

        [Fact]
        public void Unlock_ACodeFromTheHostQrServiceUnlocksItsVehicleAndLeavingItShowsTheMenu()
        {
            UnityMain.Run(() =>
            {
                var config = Open();
                MKExternalInterface.Instance.OpenQRService = (onExit, onCode, orientation) => onCode("GL-GT");
                UserInput.Tap("Menu/Campaign/Garage");
                UserInput.Tap("Menu/Collection/GTHunter");
                UserInput.Tap("Menu/VehiclePannel/UnlockPannel/QR");
                Assert.Equal(GameScene.FlierUnlockSceneName, SceneManager.GetActiveScene().name);
                // The code unlocks GTHunter, saves it and passes it as the unlock scene's load
                // payload.
                Assert.Equal(VehicleType.GTHunter, CRNavigationStore.Instance.LoadPayload);
                Assert.True(Reload(config).IsVehicleUnlocked(VehicleType.GTHunter));

                UserInput.Tap("VehicleUnlock/Continue");
                // This time the QR service just exits. No vehicle is unlocked, and the menu scene
                // stays active.
                MKExternalInterface.Instance.OpenQRService = (onExit, onCode, orientation) => onExit();
                UserInput.Back();
                UserInput.Tap("Menu/Collection/BlitzSpeeder");
                UserInput.Tap("Menu/VehiclePannel/UnlockPannel/QR");
                Assert.Equal(GameScene.MainMenuSceneName, SceneManager.GetActiveScene().name);
                Assert.False(config.PersistentData.IsVehicleUnlocked(VehicleType.BlitzSpeeder));
            });
        }

        [Fact]
        public void Race_WinningTheLastLevelOpensTheEndGameWhoseContinueShowsTheMenu()
        {
            UnityMain.Run(() =>
            {
                // The level 6 record is written through one Open's configuration store. The second
                // Open then loads the menu again with level 6's pin on the map.
                Open().PersistentData.RegisterCampaignLevel(6, -1); // open since an earlier session
                Open();
                var store = Race(6, new Observer());
                // Level 6 is allowed up to 2400 frames, twice DriveUntil's default.
                DriveUntil(() => store.State == GameState.Result, 2400);
                UserInput.Tap("Result/UI/Next");
                Assert.Equal(GameScene.EndGameSceneName, SceneManager.GetActiveScene().name);
                // The end scene spawns the car that raced, named "Muscle".
                Assert.Equal("Muscle", UserInput.Find("EndGame/Spawn").transform.GetChild(0).name);

                // Advances 1.1 seconds of game time before Continue is tapped.
                EngineHost.Step(1.1f);
                UserInput.Tap("EndGame/Continue");
                Assert.Equal(GameScene.MainMenuSceneName, SceneManager.GetActiveScene().name);
            });
        }

        [Fact]
        public void Race_AWinPaysOnlyTheStarsAboveTheLevelsRecord()
        {
            UnityMain.Run(() =>
            {
                var config = Open();
                // Level 1 already holds 1 star, so a three-star win pays only the difference: 3 -
                // 1 = 2, giving 502. The record rises to 3.
                config.PersistentData.RegisterCampaignLevel(1, 1);
                var store = Race(1, new Observer());
                DriveUntil(() => store.State == GameState.Result, 2400);
                // A race with no crash keeps all three lives.
                Assert.Equal(3, store.CurrentLives);
                Assert.Equal(502, MKExternalInterface.Instance.GetStars());
                Assert.Equal(3, Reload(config).GetCampaignLevelData(1).Stars);
            });
        }

        [Fact]
        public void Race_APetrolCanRefillsAndRunningOutOfFuelLoses()
        {
            UnityMain.Run(() =>
            {
                var config = Open();
                // The vehicle is unlocked directly in the save, then chosen from the collection
                // and started with Play.
                config.PersistentData.UnlockVehicle(VehicleType.BlitzSpeeder);
                UserInput.Back();
                UserInput.Tap("Menu/Collection/BlitzSpeeder");
                UserInput.Tap("Menu/VehiclePannel/Play");
                var events = new Observer();
                var store = Race(1, events);
                DriveUntil(() => store.State == GameState.Driving);
                var car = store.CurrentVehicle;
                // The car drives through the jerrycans in its lane: each refills 35 % of the small tank.
                float last = car.Fuel, before = 0;
                // Evaluated once a frame: it moves the previous reading into before and reads Fuel
                // again. It holds at the first frame where fuel rose, so before is the level just
                // before the refill.
                DriveUntil(() => { before = last; last = car.Fuel; return last > before; });
                // One can adds 35 % of the small tank; the expected gain of 3 × 0.35 = 1.05
                // implies a tank of 3. The values are compared to one decimal place.
                Assert.Equal(before + 3 * 0.35f, car.Fuel, 1);

                // The tank then runs dry. The result reads DEFEAT, the goal is not reached and
                // level 2 is not opened.
                DriveUntil(() => store.State == GameState.Result);
                Assert.Equal("DEFEAT", UserInput.Find("Result/UI/Result").GetComponent<TMPro.TextMeshPro>().text);
                Assert.False(events.Seen.OfType<ShowResultEvent>().Single().ReachedGoal);
                Assert.Null(Reload(config).GetCampaignLevelData(2));
            });
        }

        [Fact]
        public void Race_ASwipeChangesTheCarsLaneAndTheRoadHoldsWrecks()
        {
            UnityMain.Run(() =>
            {
                Open();
                var store = Race(1, new Observer());
                DriveUntil(() => store.State == GameState.Driving);
                var car = store.CurrentVehicle;
                // The car starts on path index 1. A right swipe moves it to 2, and DriveUntil
                // waits until it is within 0.5 of x = 5.
                Assert.Equal(1, car.Driver.CurrentPath.Index);

                UserInput.Drag("GameInput", 600, 500, 1200, 500);
                Assert.Equal(2, car.Driver.CurrentPath.Index);
                DriveUntil(() => Mathf.Abs(car.transform.position.x - 5) < 0.5f);
                // Two left swipes step the car 2 → 1 → 0.
                UserInput.Drag("GameInput", 1200, 500, 600, 500);
                UserInput.Drag("GameInput", 1200, 500, 600, 500);
                Assert.Equal(0, car.Driver.CurrentPath.Index);

                // The pathways' wrecks stand in the inner right lane, ahead on the road.
                var wrecks = Object.FindObjectsOfType<RoadBlock>();
                Assert.NotEmpty(wrecks);
                // Every wreck stands at x = 5 to one decimal place, the x of path 2, and has a
                // collider to crash into.
                Assert.All(wrecks, w => Assert.Equal(5, w.transform.position.x, 1));
                Assert.NotNull(wrecks[0].GetComponent<Collider>());
            });
        }

        [Fact]
        public void Race_EachCrashCostsALifeAndTheThirdLoses()
        {
            UnityMain.Run(() =>
            {
                var config = Open();
                var events = new Observer();
                var store = Race(1, events);
                DriveUntil(() => store.State == GameState.Driving);
                var car = store.CurrentVehicle;
                for (int crash = 1; crash <= 3; crash++)
                {
                    // Steered into the wrecks' lane, the car drives into the next one.
                    UserInput.Drag("GameInput", 600, 500, 1200, 500);
                    DriveUntil(() => car.HasCrashed);
                    // The third crash ends the loop without waiting for a reset, since no life is
                    // left to continue with.
                    if (crash == 3)
                    {
                        break;
                    }
                    // Reset on the current chunk's first node, a new countdown, then on again.
                    DriveUntil(() => events.Seen.OfType<CRCrashReset>().Count() == crash);
                    Assert.Equal(3 - crash, store.CurrentLives);
                    DriveUntil(() => car.IsRacing);
                    // Once racing again, the car stands at the z of the node named in the latest
                    // reset event, to one decimal place.
                    Assert.Equal(events.Seen.OfType<CRCrashReset>().Last().ResetNode.transform.position.z, car.transform.position.z, 1);
                }
                DriveUntil(() => store.State == GameState.Result);
                Assert.Equal(0, store.CurrentLives);
                // The loss saves an ease of 1 for level 1 and pays nothing, so the stars stay at
                // 500.
                Assert.Equal(1, config.PersistentData.GetCampaignLevelData(1).CurrentEase);
                Assert.Equal(500, MKExternalInterface.Instance.GetStars());
            });
        }
    }
}
