/*
 * End-to-end tests for the IxraDor content, each run inside UnityMain.Run. Boot builds the root
 * scene over the tester bridge and a small two-language catalog, Scene loads the game scene over
 * it, and Play sets up the first story level on top of that. Tests then drive the FSM state
 * behaviours by hand, calling OnStateEnter, OnStateUpdate and OnStateExit on the controller's
 * Animator or the target's Animator, and step frames until an expected trigger is set. Persistence
 * is checked by destroying the application object and calling Boot again, which reads the save
 * from persistentDataPath.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Forge.Unity.IxraDor;
using MKExternal;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static PeldaNorPlayer.IxraDorScenes;
using Tester = PeldaNor.MKInterfaceTester;

namespace Tests
{
    /// <summary>
    /// xUnit creates a new instance for each test and calls Dispose after it, so the engine flags
    /// are reset after every test, pass or fail.
    /// </summary>
    public class IxraDorTests : IDisposable
    {
        /// <summary>ApplicationController.Awake switches the engine log off; later tests get it back.</summary>
        public void Dispose()
        {
            Debug.unityLogger.logEnabled = true;
            // UnityEngine assertion exceptions are switched back on together with the log.
            UnityEngine.Assertions.Assert.raiseExceptions = true;
        }

        /// <summary>
        /// The catalog has one entry, CRAB_NAME, with an English and an Italian value, and English
        /// as the default language; the boot test expects GetText to return the English "Crab".
        /// </summary>
        const string CatalogJson = "{\"DefaultLanguage\":\"English\",\"SupportedLanguages\":[\"English\",\"Italian\"],\"Entries\":["
            + "{\"TextKey\":\"CRAB_NAME\",\"Localization\":[{\"Language\":\"English\",\"Value\":\"Crab\"},{\"Language\":\"Italian\",\"Value\":\"Granchio\"}]}]}";

        /// <summary>The root scene as the content opens, with the host bridge (tester, with the Catalog resource).</summary>
        static ApplicationController Boot(ApplicationController.GameVersionType version = ApplicationController.GameVersionType.Normal)
        {
            // Drops any service singleton left by an earlier Boot in the same test, so the second
            // Boot after a save starts with a new service.
            Service.DestroyInstance();
            PeldaNorPlayer.IxraDorScenes.Register();
            Tester.Instance.Initialize();
            // 500 stars is the baseline: a story win must leave it at 500, while an endless win
            // must raise it to 503.
            Tester.Instance.StarCount = 500;
            // Only the name "Catalog" gets a resource; every other name gets null.
            MKExternalInterface.Instance.LoadResource = name => name == "Catalog" ? new TextAsset(CatalogJson) : null;

            var app = PeldaNorPlayer.IxraDorScenes.Entry(version);
            // One frame lets the entry scene's objects run their startup before the caller uses
            // the controller.
            EngineHost.Step();
            return app;
        }

        /// <summary>
        /// Bundles the objects of one loaded game scene. Fsm is the controller's Animator, whose
        /// triggers the tests read. Target is the fish the round is about.
        /// </summary>
        class Round
        {
            public ApplicationController App;
            public GameManager Game;
            public GameUI Ui;
            public Animator Fsm;
            public Fish Target;
            public GameObject FrustumObject;
        }

        /// <summary>The player's game scene, loaded over the entry scene.</summary>
        static Round Scene(ApplicationController app)
        {
            UnityEngine.SceneManagement.SceneManager.LoadScene(GameScene);
            // SceneManager.LoadScene takes effect on the next frame, so the lookups below only
            // find the game scene's objects after this Step.
            EngineHost.Step();
            return new Round
            {
                App = app, Fsm = app.GetComponent<Animator>(), Game = UnityEngine.Object.FindObjectOfType<GameManager>(),
                Ui = UnityEngine.Object.FindObjectOfType<GameUI>(), FrustumObject = UnityEngine.Object.FindObjectOfType<FrustumPyramid>().gameObject
            };
        }

        /// <summary>The game scene with the first story level set up as FSM_GameLoader does.</summary>
        static Round Play(ApplicationController app)
        {
            var r = Scene(app);
            // A second frame before the level is set up lets the newly loaded scene finish
            // starting.
            EngineHost.Step();
            var level = app.GetLevelsTable().levels[0];
            app.SetCurrentStoryLevel(level);
            // The parameters come from the first level's own difficulty and target type, so level
            // 0 decides the fish that Target becomes.
            var parameters = app.GetLevelsTable().CreateLevel(level.difficultyLevel, level.targetType);
            r.Game.SetLevelParameters(parameters);
            r.Game.SetFishesTable(app.GetFishesTable());
            // The order follows the loader: parameters and the fish table reach the manager before
            // InitLevel, and the game mode, the board and the UI target come after it.
            r.Game.InitLevel();
            r.Game.SetGameMode(app.GetGameMode());
            r.Ui.InitBoard(app.GetLevelsTable(), app.GetFishesTable());
            r.Ui.SetCurrentTarget(parameters.targetType);
            EngineHost.Step();
            // The first fish in the list is the round's target; the loader test shows that a round
            // holds exactly one fish.
            r.Target = r.Game.GetFishesList()[0];
            return r;
        }

        static bool Fired(Animator animator, string trigger)
        {
            // Reading a trigger also clears it, so each check sees only triggers set after the
            // previous check. For example, the "Proceed" set during Engage is consumed there, and
            // the later wait for "Proceed" in a win needs a new one.
            bool set = animator.IsTriggerSet(trigger);
            animator.ResetTrigger(trigger);
            return set;
        }

        /// <summary>Search: the floating target enters the view frustum and stays until it is engaged.</summary>
        static void Engage(Round r)
        {
            var search = ScriptableObject.CreateInstance<FSM_SearchPhase>();
            search.OnStateEnter(r.Fsm, default(AnimatorStateInfo), 0);
            // The target's float state runs on the target's own Animator, not on the controller's.
            ScriptableObject.CreateInstance<FSM_TargetFloat>().OnStateEnter(r.Target.GetComponent<Animator>(), default(AnimatorStateInfo), 0);
            // Stands in for the physics callback: the frustum is told that the target view's
            // collider entered its trigger.
            r.FrustumObject.SendMessage("OnTriggerEnter", r.Target.GetView().GetComponent<Collider>());
            // Updates the search state once per frame, for at most 200 frames, until it fires
            // "Proceed". Seeing the target once is not enough: it has to stay in view until it is
            // engaged.
            Assert.True(EngineHost.RunUntil(() =>
            {
                search.OnStateUpdate(r.Fsm, default(AnimatorStateInfo), 0);
                return Fired(r.Fsm, "Proceed");
            }, 200));
            // Leaves the search state before checking the engagement, as the animator would on its
            // transition.
            search.OnStateExit(r.Fsm, default(AnimatorStateInfo), 0);
            Assert.True(r.Game.IsFishEngaged(r.Target));
        }

        /// <summary>Follow: the follow phase starts and the engaged target enters its pose state.</summary>
        static FSM_FollowPhase Follow(Round r)
        {
            var follow = ScriptableObject.CreateInstance<FSM_FollowPhase>();
            follow.OnStateEnter(r.Fsm, default(AnimatorStateInfo), 0);
            ScriptableObject.CreateInstance<FSM_TargetPose>().OnStateEnter(r.Target.GetComponent<Animator>(), default(AnimatorStateInfo), 0);
            // Returned so the caller can exit the follow phase once the round is decided.
            return follow;
        }

        [Fact]
        public void The_hub_opens_the_entry_scene_with_its_application_controller()
        {
            UnityMain.Run(() =>
            {
                Service.DestroyInstance();
                // Opens the content as the hub does, with id 14 and the "ixrador" directory. With
                // no save yet, IsFirstTime must be true.
                ContentFromHub.Open(PeldaNor.ContentType.IxraDor, 14, "ixrador", PeldaNorPlayer.IxraDorScenes.EntryScene, PeldaNorPlayer.IxraDorScenes.Register);
                Assert.NotNull(ApplicationController.GetInstance());
                Assert.True(Service.IsInstantiated());
                Assert.True(ApplicationController.GetInstance().IsFirstTime());
            });
        }

        [Fact]
        public void Boot_reads_the_catalog_and_the_child_save_and_a_story_level_gets_its_parameters()
        {
            UnityMain.Run(() =>
            {
                var app = Boot();
                Assert.Equal("Crab", Service.Instance.GetText("CRAB_NAME"));
                Assert.True(app.IsFirstTime());

                // Difficulty 5 with a Turtle target must give a 2-second engagement, compared to 3
                // decimals, one target fish and the compass radar.
                var parameters = app.GetLevelsTable().CreateLevel(5, FishesTable.FishType.Turtle);
                Assert.Equal(2f, parameters.engagementTime, 3);
                Assert.Equal(1, parameters.fishTargetNumber);
                Assert.Equal(GameUI.RadarType.Compass, parameters.radarType);
                Assert.Equal(FishesTable.FishType.Turtle, parameters.targetType);

                app.SetFirstIntroSeen(true);
                app.Save();
                // The save file goes to IxraDor/1/SaveGame.Sav under persistentDataPath.
                Assert.True(System.IO.File.Exists(System.IO.Path.Combine(Application.persistentDataPath, "IxraDor/1/SaveGame.Sav")));
                // The controller is destroyed at once so that the next Boot creates a new one,
                // which has to read the intro flag back from the file.
                UnityEngine.Object.DestroyImmediate(app.gameObject);
                Assert.False(Boot().IsFirstTime());
            });
        }

        [Fact]
        public void A_photo_of_the_engaged_fish_in_the_right_pose_wins_the_story_level_and_unlocks_it_in_the_save()
        {
            UnityMain.Run(() =>
            {
                var r = Play(Boot());
                Engage(r);

                var follow = Follow(r);
                // The target's pose state starts neutral; a photo is only taken once the target
                // reports its right pose, which must happen within 100 frames.
                Assert.True(EngineHost.RunUntil(() => r.Target.IsInRightPose(), 100));
                r.Ui.SendMessage("OnCameraPressed");
                // The status changes as soon as the camera is pressed, before the follow phase
                // fires "Proceed".
                Assert.Equal(GameManager.GameStatus.Won, r.Game.GetStatus());
                Assert.True(EngineHost.RunUntil(() => Fired(r.Fsm, "Proceed"), 300));
                follow.OnStateExit(r.Fsm, default(AnimatorStateInfo), 0);

                ScriptableObject.CreateInstance<FSM_EndFollowPhase>().OnStateEnter(r.Fsm, default(AnimatorStateInfo), 0);
                // The target's Animator is put in Idle by hand, and the end phase must then fire
                // "Win" within 10 frames.
                r.Target.GetComponent<Animator>().Play("Idle");
                Assert.True(EngineHost.RunUntil(() => Fired(r.Fsm, "Win"), 10));

                ScriptableObject.CreateInstance<FSM_CommitResult>().OnStateEnter(r.Fsm, default(AnimatorStateInfo), 0);
                // Committing a story result fires "Proceed" at once, and the star count stays at
                // the baseline of 500.
                Assert.True(Fired(r.Fsm, "Proceed"));
                Assert.Equal(500, Tester.Instance.StarCount);

                UnityEngine.Object.DestroyImmediate(r.App.gameObject);
                var again = Boot();
                // After the reboot only the won level is unlocked; the next level stays locked.
                Assert.True(again.GetLevelsTable().levels[0].lockableObject.unlocked);
                Assert.False(again.GetLevelsTable().levels[1].lockableObject.unlocked);
                // Winning the first level unlocks exactly one fish type, Crab, and marks a new
                // unlocked entry.
                Assert.Equal(new[] { FishesTable.FishType.Crab }, again.GetFishesTable().GetUnlockedFishTypes());
                Assert.True(again.IsAnyNewUnlockedEntry());
            });
        }

        [Fact]
        public void A_photo_in_the_wrong_pose_does_not_win_and_the_target_escaping_loses()
        {
            UnityMain.Run(() =>
            {
                var r = Play(Boot());
                Engage(r);

                var follow = Follow(r);
                // The camera is pressed right after the follow phase starts, while the target is
                // still in its neutral pose.
                r.Ui.SendMessage("OnCameraPressed");
                Assert.NotEqual(GameManager.GameStatus.Won, r.Game.GetStatus());

                // The target swims through its last waypoints; when its pose ends it escapes.
                for (int i = 0; i < 3; i++) r.Target.OnWayPointReached();
                Assert.True(EngineHost.RunUntil(() => Fired(r.Fsm, "Proceed"), 300));
                // The escape ends the round as Lost, not merely as not Won.
                Assert.Equal(GameManager.GameStatus.Lost, r.Game.GetStatus());
                follow.OnStateExit(r.Fsm, default(AnimatorStateInfo), 0);

                ScriptableObject.CreateInstance<FSM_EndFollowPhase>().OnStateEnter(r.Fsm, default(AnimatorStateInfo), 0);
                r.Target.GetComponent<Animator>().Play("Idle");
                // The same end-of-follow steps as in a win fire "Lose" instead of "Win".
                Assert.True(EngineHost.RunUntil(() => Fired(r.Fsm, "Lose"), 10));
            });
        }

        [Fact]
        public void The_target_waits_its_neutral_pose_with_the_default_collider_and_takes_the_pose_one_in_its_right_pose()
        {
            UnityMain.Run(() =>
            {
                var r = Play(Boot());
                Engage(r);
                // colliderType is not public, so it is read through reflection on the target's
                // view.
                var colliderType = typeof(FishView).GetField("colliderType", BindingFlags.NonPublic | BindingFlags.Instance);

                Follow(r);
                Assert.False(r.Target.IsInRightPose());
                // In the neutral pose the view uses the default collider; it switches to the pose
                // collider only once the right pose is reached.
                Assert.Equal(FishView.ColliderType.Default, colliderType.GetValue(r.Target.GetView()));
                Assert.True(EngineHost.RunUntil(() => r.Target.IsInRightPose(), 100));
                Assert.Equal(FishView.ColliderType.Pose, colliderType.GetValue(r.Target.GetView()));
            });
        }

        [Fact]
        public void An_endless_win_pays_stars_through_the_host_while_the_panel_counts_them_up()
        {
            UnityMain.Run(() =>
            {
                var r = Play(Boot());
                // With no current story level, the game mode taken again from the app makes the
                // commit below an endless round.
                r.App.SetCurrentStoryLevel(null);
                r.Game.SetGameMode(r.App.GetGameMode());

                ScriptableObject.CreateInstance<FSM_CommitResult>().OnStateEnter(r.Fsm, default(AnimatorStateInfo), 0);
                // An endless win adds 3 stars through the host: 500 + 3 = 503. No story level is
                // unlocked by it.
                Assert.Equal(503, Tester.Instance.StarCount);
                Assert.False(r.App.GetLevelsTable().levels[0].lockableObject.unlocked);

                // The panel's animation events, as its animator would send them.
                var panel = r.Ui.StarPointsPanel;
                panel.SendMessage("OnPanelVisible");
                Assert.True(EngineHost.RunUntil(() =>
                {
                    // Whenever the panel's animator asks for a count-up step, the test plays the
                    // two animation events in order. The loop ends when the controller fires
                    // "Proceed", within 100 frames.
                    if (Fired(panel.Animator, "TriggerIncrease"))
                    {
                        panel.SendMessage("IncreaseDisplayedSPs");
                        panel.SendMessage("OnIncreaseAnimationCompleted");
                    }
                    return Fired(r.Fsm, "Proceed");
                }, 100));
                // The panel's text ends at the host's new total.
                Assert.Equal("503", panel.GetComponentInChildren<Text>().text);
            });
        }

        [Fact]
        public void The_final_video_opens_through_the_host_video_service_and_is_saved_as_seen()
        {
            UnityMain.Run(() =>
            {
                var app = Boot();
                var fsm = app.GetComponent<Animator>();
                ScriptableObject.CreateInstance<FSM_VideoSelector>().OnStateEnter(fsm, default(AnimatorStateInfo), 0);
                // On a fresh save the selector fires "MKAVideo".
                Assert.True(Fired(fsm, "MKAVideo"));

                List<ExternalVideoItem> opened = null;
                UnityEngine.Events.UnityAction onExit = null;
                // The host's video service is replaced by a recorder that keeps the list it is
                // given and the exit callback.
                MKExternalInterface.Instance.OpenVideoService = (videos, loop, exit) => { opened = videos; onExit = exit; };
                var video = ScriptableObject.CreateInstance<FSM_MKAVideo>();
                video.OnStateEnter(fsm, default(AnimatorStateInfo), 0);
                Assert.True(EngineHost.RunUntil(() => opened != null, 100));
                // The video state opens exactly one item, with id "mka_ixrador".
                Assert.Equal("mka_ixrador", Assert.Single(opened).Id);

                // Calls the exit callback as the host would when the video closes; the state must
                // then fire "Proceed".
                onExit();
                Assert.True(EngineHost.RunUntil(() => Fired(fsm, "Proceed"), 100));
                video.OnStateExit(fsm, default(AnimatorStateInfo), 0);
                UnityEngine.Object.DestroyImmediate(app.gameObject);
                // A new boot must read the seen flag from the save.
                Assert.True(Boot().GetFinalVideoSeen());
            });
        }

        [Fact]
        public void The_game_loader_plays_the_first_locked_level_then_endless_rounds_change_the_unlocked_fish()
        {
            UnityMain.Run(() =>
            {
                var app = Boot();
                var fsm = app.GetComponent<Animator>();
                var scene = new SceneField();
                // The loader is pointed at the game scene by writing the scene field and its
                // sceneToLoad field by name.
                Set(scene, "m_SceneName", GameScene);
                var loader = ScriptableObject.CreateInstance<FSM_GameLoader>();
                Set(loader, "sceneToLoad", scene);
                // Runs one loader pass: it waits up to 300 frames for "Proceed", checks that
                // exactly one fish was spawned, and returns the round's target type.
                Func<FishesTable.FishType> load = () =>
                {
                    loader.OnStateEnter(fsm, default(AnimatorStateInfo), 0);
                    Assert.True(EngineHost.RunUntil(() => Fired(fsm, "Proceed"), 300));
                    loader.OnStateExit(fsm, default(AnimatorStateInfo), 0);
                    Assert.Single(GameManager.GetInstance().GetFishesList());
                    return GameManager.GetInstance().GetLevelParameters().targetType;
                };

                // With a fresh save, the loader plays the first locked story level, a Crab round
                // in Story mode.
                Assert.Equal(FishesTable.FishType.Crab, load());
                Assert.Equal(GameManager.GameMode.Story, app.GetGameMode());

                foreach (var level in app.GetLevelsTable().levels) level.lockableObject.unlocked = true;
                foreach (var fish in app.GetFishesTable().fishesList) fish.lockableObject.unlocked = true;
                // With every level and fish unlocked, the loader switches to Endless mode, and
                // consecutive endless rounds change the fish: Turtle, then Crab.
                Assert.Equal(FishesTable.FishType.Turtle, load());
                Assert.Equal(GameManager.GameMode.Endless, app.GetGameMode());
                float engagement = GameManager.GetInstance().GetLevelParameters().engagementTime;
                Assert.Equal(FishesTable.FishType.Crab, load());
                // No round was won in between, so the endless difficulty stays.
                Assert.Equal(engagement, GameManager.GetInstance().GetLevelParameters().engagementTime);
            });
        }

        [Fact]
        public void The_menu_loader_shows_only_the_unlocked_creatures_and_announces_the_new_one()
        {
            UnityMain.Run(() =>
            {
                var app = Boot();
                var fsm = app.GetComponent<Animator>();
                // Only Turtle is unlocked by hand, so after loading it is the newest unlocked
                // type. The Crab, still locked on a fresh save, stays hidden in the diorama.
                app.GetFishesTable().GetFishData(FishesTable.FishType.Turtle).lockableObject.unlocked = true;
                var scene = new SceneField();
                Set(scene, "m_SceneName", MenuScene);
                var loader = ScriptableObject.CreateInstance<FSM_MenuLoader>();
                Set(loader, "sceneToLoad", scene);

                loader.OnStateEnter(fsm, default(AnimatorStateInfo), 0);
                // Loading the menu with a newly unlocked creature fires "UnlockedCreature" within
                // 300 frames.
                Assert.True(EngineHost.RunUntil(() => Fired(fsm, "UnlockedCreature"), 300));
                Assert.True(DioramaManager.IsReady);
                Assert.Equal(FishesTable.FishType.Turtle, app.GetFishesTable().GetLatestUnlockedType());
                Assert.False(DioramaManager.Instance.GetFishViewByType(FishesTable.FishType.Crab).gameObject.activeSelf);
                Assert.True(DioramaManager.Instance.GetFishViewByType(FishesTable.FishType.Turtle).gameObject.activeSelf);
            });
        }

        [Fact]
        public void AR_mode_shows_the_tutorial_once_then_the_package_marker_starts_the_game_in_AR()
        {
            UnityMain.Run(() =>
            {
                var app = Boot();
                var fsm = app.GetComponent<Animator>();
                UnityEngine.SceneManagement.SceneManager.LoadScene(ARScene);
                // Two frames let the AR scene load and its manager start.
                EngineHost.Run(2);
                var ar = ARManager.Instance;
                Assert.True(ARManager.IsReady);

                var start = ScriptableObject.CreateInstance<FSM_StartTracking>();
                start.OnStateEnter(fsm, default(AnimatorStateInfo), 0);
                // On the first run, entering start tracking shows the tutorial and holds back
                // "Proceed" until the popup is closed; closing it also stores the seen flag.
                Assert.False(Fired(fsm, "Proceed"));
                ar.uiManager.tutorialPopup.OnCloseButtonPressed();
                Assert.True(Fired(fsm, "Proceed"));
                Assert.True(app.GetARTutorialSeen());
                start.OnStateExit(fsm, default(AnimatorStateInfo), 0);

                var tracking = ScriptableObject.CreateInstance<FSM_TrackingPhase>();
                tracking.OnStateEnter(fsm, default(AnimatorStateInfo), 0);
                // Finding the marker ends tracking at once and switches the rendering mode to AR.
                ar.OnMarkerFound();
                Assert.True(Fired(fsm, "Proceed"));
                Assert.Equal(GameManager.GameRenderingMode.AR, app.GetGameRenderingMode());
                tracking.OnStateExit(fsm, default(AnimatorStateInfo), 0);
            });
        }
    }
}
