/*
 * Runs the Emoji and Ralvovik face-mask scenes end to end inside UnityMain.Run, with Host
 * answering every app-side call by setting delegates on the MKExternalInterface singleton. Most
 * tests build a Host and then open a scene with OpenEmoji or OpenRalvovik, which registers Host as
 * an observer of the scene's store so that Host.Seen records the events the store emits. Taps go
 * through UserInput on object paths, and time passes through EngineHost steps. Assertions read
 * store state, view roots, saved files and Host's counters. Host's fields are read each time a
 * delegate is invoked, so a test can change the child, language or scanned code between scene
 * opens.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Cynero.MK.Ralvovik;
using Emoji;
using StoryPlayer.EnhancedUI.EnhancedScroller;
using FluxUnity;
using MKExternal;
using PeldaNor;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using PeldaNorPlayer;
using Xunit;
using UScene = UnityEngine.SceneManagement.Scene;

namespace Tests
{
    public class FaceMasksTests
    {
        /// <summary>What the host app answers to a mask content: the child, stars, avatar, QR scanner and scenes.</summary>
        class Host : IFluxStoreObserver
        {
            /// <summary>
            /// Stars is the balance that GetStars reports and UseStarsAvatar lowers. Pings counts
            /// PingAvatarStars calls, and the refusal tests expect exactly one. ChildID is read on
            /// every GetAppContext call, so setting it between opens switches which child's save
            /// the next scene loads.
            /// </summary>
            public int Stars = 25, Pings, ChildID = 1;
            /// <summary>
            /// ScannedQRCode goes into the app context, so a non-null value makes the scene open as
            /// if that code had just been scanned, landing straight in the celebration view.
            /// </summary>
            public string Language = "en", Country = "UK", ScannedQRCode;
            public bool AvatarShowing, Closed;
            /// <summary>
            /// Holds the code callback handed over by OpenQRService. It stays null until a QR
            /// button has been tapped, so tests tap first and then call it with a code to act as
            /// the scan.
            /// </summary>
            public MK_EI_OnQRScanSuccess Scanned;
            public readonly List<IFluxEvent> Seen = new List<IFluxEvent>();
            /// <summary>
            /// Registering an observer refreshes it once with a null event, as FluxTests asserts.
            /// Nulls are skipped so that Seen keeps only events a store emitted, and tests read
            /// Seen.Last() for the newest one.
            /// </summary>
            public void Refresh(IFluxEvent e) { if (e != null) Seen.Add(e); }

            public Host()
            {
                // The bridge delegates are assigned after this call, so whatever Initialize put on
                // them is replaced by the answers below.
                PeldaNor.MKInterfaceTester.Instance.Initialize();
                var bridge = MKExternalInterface.Instance;
                bridge.GetStars = () => Stars;
                // Subtracts without checking the balance and calls done at once. An unchanged
                // Stars after a tap therefore means the store never asked to spend; a spend of 10
                // from 25 leaves 15.
                bridge.UseStarsAvatar = (amount, pos, reason, caller, done) => { Stars -= amount; done(); };
                bridge.PingAvatarStars = () => Pings++;
                bridge.IsAvatarShowing = () => AvatarShowing;
                // Only the showing flag is tracked: the callback, caller, layer and orientation
                // are ignored, and both close calls just clear the flag.
                bridge.OpenAvatar = (onShow, caller, layer, orientation) => AvatarShowing = true;
                bridge.CloseAvatar = () => AvatarShowing = false;
                bridge.CloseAndUnloadAvatar = () => AvatarShowing = false;
                // Only the code callback is kept; the exit callback is dropped, so nothing in
                // these tests leaves the QR service through it.
                bridge.OpenQRService = (onExit, onCode, orientation) => Scanned = onCode;
                bridge.CloseExternalApp = () => Closed = true;
                // Built anew on each call from the current fields, so changes made to Host after a
                // scene opened reach the next GetAppContext.
                bridge.GetAppContext = () => new MKAppContextData
                {
                    ChildID = ChildID, LanguageCode = Language, CountryCode = Country, ScannedQRCode = ScannedQRCode,
                    ContentSavePath = Application.persistentDataPath + "/ContentManager/Ralvovik/"
                };
                // Loads the named scene and calls onFinish once it has loaded; the hide argument
                // is ignored.
                bridge.OpenScene = (name, onFinish, hide) =>
                {
                    // Declared as null first so the lambda can refer to itself and unsubscribe,
                    // which keeps a later, unrelated scene load from calling onFinish again.
                    Action<UScene, LoadSceneMode> loaded = null;
                    loaded = (s, m) => { SceneManager.sceneLoaded -= loaded; if (onFinish != null) onFinish(); };
                    SceneManager.sceneLoaded += loaded;
                    SceneManager.LoadScene(name);
                };
                // The folder handed out as ContentSavePath is created up front, so Ralvovik can
                // write its per-child file there.
                Directory.CreateDirectory(Application.persistentDataPath + "/ContentManager/Ralvovik/");
            }
        }

        /// <summary>
        /// Advances the engine in 0.1 s steps while the counted time is under s, so it covers at
        /// least s. Because 0.1f does not add up exactly it may take one extra step; Seconds(10.5f)
        /// runs about 105 steps.
        /// </summary>
        static void Seconds(float s) { for (float t = 0; t < s; t += 0.1f) EngineHost.Step(0.1f); }

        /// <summary>
        /// Opening Emoji through the hub path must create the store in its main view with three
        /// entries in the emoji database.
        /// </summary>
        [Fact]
        public void EmojiTheHubOpensTheMainSceneWithItsStore()
        {
            UnityMain.Run(() =>
            {
                ContentFromHub.Open(ContentType.Emoji, 200, "emoji", EmojiScenes.EmojiScene, PeldaNorPlayer.EmojiScenes.Register);
                Assert.True(EmojiStore.InstanceExists);
                Assert.Equal(EmojiMenuState.MainView, EmojiStore.Instance.State);
                Assert.Equal(3, EmojiStore.Instance.EmojiDatabase.database.Count);
            });
        }

        /// <summary>
        /// Through the hub, Ralvovik starts in its selection view, and its store's save path equals
        /// the directory of the content that the navigation store marks as active.
        /// </summary>
        [Fact]
        public void RalvovikTheHubOpensTheMainSceneWithItsStore()
        {
            UnityMain.Run(() =>
            {
                ContentFromHub.Open(ContentType.Ralvovik, 16, "ralvovik", EmojiScenes.RalvovikScene, PeldaNorPlayer.EmojiScenes.Register);
                Assert.True(RalvovikStore.InstanceExists);
                Assert.Equal(RalvovikMenuState.SelectionView, RalvovikStore.Instance.ScreenState);
                Assert.Equal(AppNavigationStore.Instance.ActiveContent.DirPath, RalvovikStore.Instance.AppContextData.ContentSavePath);
            });
        }

        /// <summary>
        /// Tapping cell 1 leads to the unlock view. The QR button switches to the QRService scene,
        /// and feeding the camera an image file is expected to unlock Robot and reach the
        /// celebration view.
        /// </summary>
        [Fact]
        public void EmojiFromTheHubALockedMaskShowsTheAvatarAndItsCardCodeUnlocksItThroughTheQRService()
        {
            UnityMain.Run(() =>
            {
                ContentFromHub.Open(ContentType.Emoji, 200, "emoji", EmojiScenes.EmojiScene, PeldaNorPlayer.EmojiScenes.Register);
                // The app turns its log off at the start; a developer's console turns it on to hear exceptions.
                Debug.unityLogger.logEnabled = true;
                // The errors collected while the tap runs must be empty; logging is switched off
                // again right after.
                var errors = UnityMain.Exceptions(() => UserInput.Tap("Cell 1/Button"));
                Debug.unityLogger.logEnabled = false;
                Assert.Empty(errors);
                Assert.Equal(EmojiMenuState.UnlockView, EmojiStore.Instance.State);

                UserInput.Tap("UnlockRoot/QR");
                Assert.Equal("QRService", SceneManager.GetActiveScene().name);
                UserInput.Camera(Path.Combine(EngineHost.ProjectRoot, "player", "camera", "EMOJI-ROBOT.png"));
                // Asserting on RunUntil's result fails the test if the celebration view is not
                // reached within the 600 limit.
                Assert.True(EngineHost.RunUntil(() => EmojiStore.Instance.State == EmojiMenuState.CelebrationView, 600));
                Assert.True(EmojiStore.Instance.PersistentData.IsUnlocked("Robot"));
            });
        }

        // ---------------- Emoji ----------------

        class EmojiScene
        {
            /// <summary>
            /// Handles gathered once the scene has loaded; View is whatever EmojiScenes.LastEmoji
            /// held at that point.
            /// </summary>
            public EmojiStore Store;
            public EmojiScenes.EmojiView View;
            public EmojiScriptable Happy, Robot, Alien;
            /// <summary>
            /// Builds the tap path from the emoji's position in the database list, so the entry at
            /// index 2 gives "Cell 2/Button". IndexOf returns -1 for an emoji not in the list,
            /// giving "Cell -1/Button".
            /// </summary>
            public string Card(EmojiScriptable e) { return "Cell " + Store.EmojiDatabase.database.IndexOf(e) + "/Button"; }
            /// <summary>
            /// First throws InvalidOperationException when no entry has the name, so a renamed
            /// asset makes OpenEmoji itself fail.
            /// </summary>
            public EmojiScriptable Get(string name) { return Store.EmojiDatabase.database.First(e => e.name == name); }
        }

        /// <summary>The player's Emoji scene, loaded with the host's answers.</summary>
        static EmojiScene OpenEmoji(Host host)
        {
            // Register comes before LoadScene, and one Step follows it, so the scene has loaded
            // and its store and view exist before Instance and LastEmoji are read.
            EmojiScenes.Register();
            SceneManager.LoadScene(EmojiScenes.EmojiScene);
            EngineHost.Step();
            var s = new EmojiScene { Store = EmojiStore.Instance, View = EmojiScenes.LastEmoji };
            // The observer is registered only after loading, so events emitted while the scene
            // started up are not in host.Seen.
            s.Store.RegisterObserver(host);
            s.Happy = s.Get("Happy"); s.Robot = s.Get("Robot"); s.Alien = s.Get("Alien");
            return s;
        }

        /// <summary>
        /// Returns the first EmojiBaseMask under the spawn point, or null when none is worn.
        /// </summary>
        static EmojiBaseMask WornMask(EmojiScene s) { return s.View.Spawn.GetComponentInChildren<EmojiBaseMask>(); }

        /// <summary>
        /// Robot is unlocked for child "1", the Host's default ChildID, before the scene opens.
        /// Tapping it therefore selects it, while Alien, still locked, leads to the unlock view.
        /// </summary>
        [Fact]
        public void EmojiACardSelectsItsMaskAndTheTrackerDrivesItsPrefab()
        {
            UnityMain.Run(() =>
            {
                var host = new Host();
                EmojiPersistentData.Create("1").UnlockEmoji("Robot");
                var s = OpenEmoji(host);
                Assert.Equal(EmojiMenuState.MainView, s.Store.State);
                // Happy is worn on opening without any tap.
                Assert.IsType<SelfieEffectHappy>(WornMask(s));
                Assert.Equal(3, s.View.Scroller.GetActiveCells().Count);

                UserInput.Tap(s.Card(s.Robot));
                Assert.Same(s.Robot, s.Store.SelectedEmoji);
                var mask = WornMask(s);
                Assert.IsType<SelfieEffectRobot>(mask);
                // Exactly one mask sits under the spawn point, so the Robot prefab replaces Happy
                // rather than being added beside it.
                Assert.Single(s.View.Spawn.GetComponentsInChildren<EmojiBaseMask>());
                // The last binding on the container is expected to be the newly worn mask's
                // lip-drop binding, aimed at that mask's skinned mesh renderer.
                var binding = GameObject.Find("Bindings Container").GetComponents<ActionUnitBinding>().Last();
                Assert.Equal("au_lower_lip_drop", binding.ActionUnitName);
                Assert.Same(mask.GetComponentInChildren<SkinnedMeshRenderer>(), binding.Targets[0].Renderer);
                Assert.True(s.View.Tracker.CurrentTracker.IsTracking);

                UserInput.Tap(s.Card(s.Alien));
                Assert.Equal(EmojiMenuState.UnlockView, s.Store.State);
                Assert.Same(s.Alien, s.Store.ToUnlock);
                // Leaving for the unlock view hides the main root and stops face tracking.
                Assert.False(s.View.Main.Root.activeSelf);
                Assert.False(s.View.Tracker.CurrentTracker.IsTracking);
            });
        }

        /// <summary>
        /// With 25 stars the Robot unlock spends 10, leaving 15. With 15 left the Alien unlock is
        /// refused: the balance stays at 15, the avatar stars are pinged once and the last event is
        /// UnlockFailedEvent.
        /// </summary>
        [Fact]
        public void EmojiALockedMaskUnlocksWithStarsAndIsRefusedWithTooFew()
        {
            UnityMain.Run(() =>
            {
                var host = new Host { Stars = 25 };
                var s = OpenEmoji(host);
                Assert.True(s.Robot.Locked);

                UserInput.Tap(s.Card(s.Robot));
                Assert.Equal(EmojiMenuState.UnlockView, s.Store.State);
                // Entering the unlock view opens the avatar through the bridge.
                Assert.True(host.AvatarShowing);
                UserInput.Tap("UnlockRoot/Stars");
                Assert.Equal(15, host.Stars);
                Assert.False(s.Robot.Locked);
                Assert.Equal(EmojiMenuState.CelebrationView, s.Store.State);
                Assert.True(s.Store.PersistentData.IsUnlocked("Robot"));

                // Waits out the celebration before the next card tap;
                // EmojiTheCelebrationEndsOnTheUnlockedMask shows that 10.5 s brings the main view
                // back.
                Seconds(10.5f);
                UserInput.Tap(s.Card(s.Alien));
                UserInput.Tap("UnlockRoot/Stars");
                Assert.Equal(15, host.Stars);
                Assert.Equal(1, host.Pings);
                Assert.True(s.Alien.Locked);
                Assert.Equal(EmojiMenuState.UnlockView, s.Store.State);
                Assert.IsType<UnlockFailedEvent>(host.Seen.Last());
            });
        }

        /// <summary>
        /// The QR button stops tracking and opens the QR service. Feeding its callback a database
        /// code and stepping once returns to scn_emoji_main in the celebration view, with Robot
        /// recorded as unlocked.
        /// </summary>
        [Fact]
        public void EmojiAScannedCodeFromTheDatabaseUnlocksItsMask()
        {
            UnityMain.Run(() =>
            {
                var host = new Host();
                var s = OpenEmoji(host);
                UserInput.Tap("MainRoot/QR");
                Assert.False(s.View.Tracker.CurrentTracker.IsTracking);
                host.Scanned("EMOJI-ROBOT");
                EngineHost.Step();

                Assert.Equal("scn_emoji_main", SceneManager.GetActiveScene().name);
                Assert.Equal(EmojiMenuState.CelebrationView, s.Store.State);
                Assert.Same(s.Robot, s.Store.UnlockedEmoji);
                Assert.True(s.Store.PersistentData.IsUnlocked("Robot"));
            });
        }

        [Fact]
        public void EmojiTheCelebrationEndsOnTheUnlockedMask()
        {
            UnityMain.Run(() =>
            {
                // A code already in the app context at startup opens the scene in the celebration
                // view. After 10.5 s the celebration closes, Robot is selected and worn, and the
                // last event is NavigateToEmoji.
                var host = new Host { ScannedQRCode = "EMOJI-ROBOT" };
                var s = OpenEmoji(host);
                Assert.Equal(EmojiMenuState.CelebrationView, s.Store.State);
                Assert.True(s.View.Celebration.Root.activeSelf);
                Seconds(10.5f);

                Assert.False(s.View.Celebration.Root.activeSelf);
                Assert.Equal(EmojiMenuState.MainView, s.Store.State);
                Assert.Same(s.Robot, s.Store.SelectedEmoji);
                Assert.IsType<SelfieEffectRobot>(WornMask(s));
                Assert.IsType<NavigateToEmoji>(host.Seen.Last());
            });
        }

        [Fact]
        public void EmojiAPhotoIsTakenSavedAndLeftWithBack()
        {
            UnityMain.Run(() =>
            {
                var host = new Host();
                var s = OpenEmoji(host);
                UserInput.Tap("MainRoot/Photo");
                Assert.Equal(EmojiMenuState.PhotoView, s.Store.State);
                Assert.True(s.View.Photo.Root.activeSelf);
                // Reads the private _PhotoImage field by reflection. If that field is renamed,
                // GetField returns null and the test throws at GetValue.
                var photo = (Image)typeof(PhotoRenderer).GetField("_PhotoImage", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(s.View.Photo);
                // The captured photo's texture is as wide as the screen.
                Assert.Equal(Screen.width, photo.sprite.texture.width);

                UserInput.Tap("Photo/Save");
                // Assert.Single needs exactly one png in Screenshots after one save, so any png
                // already in that folder would fail it.
                Assert.Single(Directory.GetFiles(Path.Combine(Application.persistentDataPath, "Screenshots"), "*.png"));
                // An OpeningPhotoEvent is expected somewhere in Seen, not necessarily last.
                Assert.Contains(host.Seen, e => e is OpeningPhotoEvent);

                UserInput.Tap("Photo/Back");
                Assert.Equal(EmojiMenuState.MainView, s.Store.State);
                Assert.False(s.View.Photo.Root.activeSelf);
            });
        }

        [Fact]
        public void EmojiTheUnlockedSetIsSavedPerChild()
        {
            UnityMain.Run(() =>
            {
                // Child 1 opens with Robot's code in the context, which unlocks Robot and saves
                // it. The unlock must not carry over to child 2, who has only the default Happy,
                // and child 1's save still lists Robot at the end.
                var host = new Host { ChildID = 1, ScannedQRCode = "EMOJI-ROBOT" };
                var s = OpenEmoji(host);
                // Emoji saves under persistentDataPath/Emoji with the child id in the file name,
                // not under the app context's ContentSavePath.
                Assert.True(File.Exists(Application.persistentDataPath + "/Emoji/PersistentData1.json"));
                Seconds(10.5f);
                // Close on the main view calls the bridge's CloseExternalApp.
                UserInput.Tap("MainRoot/Close");
                Assert.True(host.Closed);

                host.ChildID = 2; host.ScannedQRCode = null;
                var second = OpenEmoji(host);
                Assert.True(second.Robot.Locked);
                Assert.False(second.Happy.Locked);
                second.Store.Dispose();

                // ChildID 0 is saved under the Guest file name rather than a number.
                host.ChildID = 0;
                Assert.True(OpenEmoji(host).Robot.Locked);
                Assert.True(File.Exists(Application.persistentDataPath + "/Emoji/PersistentDataGuest.json"));
                Assert.True(EmojiPersistentData.Create("1").IsUnlocked("Robot"));
            });
        }

        /// <summary>
        /// An unknown code leaves the main view unchanged. GetEmoji with the lower-case code is
        /// expected to return null, so lookups do not match case-insensitively.
        /// </summary>
        [Fact]
        public void EmojiUnknownOrSpentCodesAndEmptyRequestsChangeNothing()
        {
            UnityMain.Run(() =>
            {
                var host = new Host();
                var s = OpenEmoji(host);
                UserInput.Tap("MainRoot/QR");
                host.Scanned("EMOJI-NONE");
                EngineHost.Step();
                Assert.Equal(EmojiMenuState.MainView, s.Store.State);
                Assert.Null(s.Store.EmojiDatabase.GetEmoji("emoji-robot"));

                s.Store.PersistentData.UnlockEmoji("Robot");
                // Seen is cleared so that only events from the repeated scan are checked. Scanning
                // an already unlocked mask's code must stay in the main view with no
                // UnlockSuccessEvent.
                host.Seen.Clear();
                UserInput.Tap("MainRoot/QR");
                host.Scanned("EMOJI-ROBOT");
                EngineHost.Step();
                Assert.Equal(EmojiMenuState.MainView, s.Store.State);
                Assert.DoesNotContain(host.Seen, e => e is UnlockSuccessEvent);
            });
        }

        // ---------------- Ralvovik ----------------

        class RalvovikScene
        {
            public RalvovikStore Store;
            public EmojiScenes.RalvovikView View;
            /// <summary>
            /// Each profession maps to its mask asset in the store's database.
            /// </summary>
            public RalvovikScriptable this[RalvovikProfession p] { get { return Store.RalvovikDatabase.Database[p]; } }
            /// <summary>
            /// The button path uses the enum member's name, so Baker gives "SelectionRoot/Baker
            /// Button" and renaming a member changes the path tapped.
            /// </summary>
            public void Click(RalvovikProfession p) { UserInput.Tap("SelectionRoot/" + p + " Button"); }
        }

        /// <summary>The player's Ralvovik scene, loaded with the host's answers.</summary>
        static RalvovikScene OpenRalvovik(Host host)
        {
            // Same load order as OpenEmoji: register, load, one Step, then read the store and the
            // last Ralvovik view.
            EmojiScenes.Register();
            SceneManager.LoadScene(EmojiScenes.RalvovikScene);
            EngineHost.Step();
            var s = new RalvovikScene { Store = RalvovikStore.Instance, View = EmojiScenes.LastRalvovik };
            s.Store.RegisterObserver(host);
            return s;
        }

        /// <summary>
        /// Returns the first RalvovikBaseMask under the spawn point, or null when no career mask is
        /// worn.
        /// </summary>
        static RalvovikBaseMask WornCareer(RalvovikScene s) { return s.View.Spawn.GetComponentInChildren<RalvovikBaseMask>(); }

        /// <summary>
        /// Veterinary opens without a trial. The selection view gives way to the main view with no
        /// timer, its mask worn and tracking on.
        /// </summary>
        [Fact]
        public void RalvovikPickingAProfessionPutsOnItsMask()
        {
            UnityMain.Run(() =>
            {
                var host = new Host();
                var s = OpenRalvovik(host);
                Assert.Equal(RalvovikMenuState.SelectionView, s.Store.ScreenState);
                Assert.True(s.View.Selection.activeSelf);

                s.Click(RalvovikProfession.Veterinary);
                Assert.Equal(RalvovikMenuState.MainView, s.Store.ScreenState);
                Assert.Same(s[RalvovikProfession.Veterinary], s.Store.SelectedMask);
                Assert.False(s.View.Selection.activeSelf);
                Assert.True(s.View.Main.Root.activeSelf);
                Assert.False(s.View.Main.TimerGameObject.activeSelf);
                Assert.NotNull(WornCareer(s));
                Assert.True(s.View.Tracker.CurrentTracker.IsTracking);
            });
        }

        [Fact]
        public void RalvovikALockedMaskRunsItsTrialAndThenOnlyTheUnlockViewIsOffered()
        {
            UnityMain.Run(() =>
            {
                var host = new Host();
                var s = OpenRalvovik(host);
                // Baker is locked, so picking it starts a trial with a visible timer and a
                // TrialTime of 60.
                s.Click(RalvovikProfession.Baker);
                Assert.Equal(RalvovikMenuState.MainView, s.Store.ScreenState);
                Assert.True(s.View.Main.TimerGameObject.activeSelf);
                Assert.Equal(60f, s.Store.TrialTime);

                // At 57 stepped seconds the trial is still running and the mask is worn.
                Seconds(57f);
                Assert.Equal(RalvovikMenuState.MainView, s.Store.ScreenState);
                Assert.NotNull(WornCareer(s));
                // After 2.5 s more the trial is expected to have ended: the unlock view shows,
                // Baker is TrialOver and queued as ToUnlock, the mask is removed and the main root
                // is hidden.
                Seconds(2.5f);

                Assert.Equal(RalvovikMenuState.UnlockView, s.Store.ScreenState);
                Assert.True(s[RalvovikProfession.Baker].TrialOver);
                Assert.Same(s[RalvovikProfession.Baker], s.Store.ToUnlock);
                Assert.Null(WornCareer(s));
                Assert.True(s.View.Unlock.Root.activeSelf);
                Assert.False(s.View.Main.Root.activeSelf);
            });
        }

        [Fact]
        public void RalvovikAfterTheTrialStarsUnlockTheMaskAndTooFewAreRefused()
        {
            UnityMain.Run(() =>
            {
                // Director's unlock is refused with 25 stars: one ping, no spend, a
                // RalvovikUnlockFailedEvent last, and the mask still locked.
                var host = new Host { Stars = 25 };
                var s = OpenRalvovik(host);
                s.Click(RalvovikProfession.Director);
                Seconds(60f);
                UserInput.Tap("UnlockRoot/Stars");
                Assert.Equal(1, host.Pings);
                Assert.Equal(25, host.Stars);
                Assert.IsType<RalvovikUnlockFailedEvent>(host.Seen.Last());
                Assert.True(s[RalvovikProfession.Director].IsLocked);

                // Back leaves the unlock view so another profession can be picked. Baker's unlock
                // then spends 10 (25 to 15) and enters the celebration.
                UserInput.Tap("UnlockRoot/Back");
                s.Click(RalvovikProfession.Baker);
                Seconds(60f);
                UserInput.Tap("UnlockRoot/Stars");
                Assert.Equal(15, host.Stars);
                Assert.Equal(RalvovikMenuState.CelebrationView, s.Store.ScreenState);
                Assert.True(s.Store.PersistentData.IsUnlocked(RalvovikProfession.Baker));

                // 7 s ends the Ralvovik celebration in the selection view. Re-picking Baker then
                // shows no trial timer, because it is unlocked.
                Seconds(7f);
                Assert.Equal(RalvovikMenuState.SelectionView, s.Store.ScreenState);
                s.Click(RalvovikProfession.Baker);
                Assert.Equal(RalvovikMenuState.MainView, s.Store.ScreenState);
                Assert.False(s.View.Main.TimerGameObject.activeSelf);
            });
        }

        [Fact]
        public void RalvovikAScannedCodeUnlocksItsMask()
        {
            UnityMain.Run(() =>
            {
                var host = new Host();
                var s = OpenRalvovik(host);
                s.Click(RalvovikProfession.Baker);
                // The QR button is expected to put the store back in the selection view while the
                // QR service is open.
                UserInput.Tap("MainRoot/QR");
                Assert.Equal(RalvovikMenuState.SelectionView, s.Store.ScreenState);
                // One Step after the scan is enough to return to scn_ralvovik_main in the
                // celebration, with Baker recorded as unlocked. An unknown code finds no mask.
                host.Scanned("LANRIRIX-BAKER");
                EngineHost.Step();

                Assert.Equal("scn_ralvovik_main", SceneManager.GetActiveScene().name);
                Assert.Equal(RalvovikMenuState.CelebrationView, s.Store.ScreenState);
                Assert.Same(s[RalvovikProfession.Baker], s.Store.UnlockedRalvovikMask);
                Assert.True(s.Store.PersistentData.IsUnlocked(RalvovikProfession.Baker));
                Assert.Null(s.Store.RalvovikDatabase.GetRalvovikMask("LANRIRIX-NONE"));
            });
        }

        [Fact]
        public void RalvovikFunFactsAndTextsInTheChildsLanguageRightToLeftForHebrew()
        {
            UnityMain.Run(() =>
            {
                // Language and country are read from the app context when the scene opens. "he"
                // gives a right-to-left title and a non-null font from GetFontByCode.
                var host = new Host { Language = "he", Country = "IL" };
                var s = OpenRalvovik(host);
                var title = UserInput.Find("SelectionRoot/Title").GetComponent<TextMeshProUGUI>();
                Assert.Equal("אתה יכול להיות", title.text);
                Assert.True(title.isRightToLeftText);
                Assert.NotNull(s.Store.GetFontByCode());
                s.Click(RalvovikProfession.Veterinary);
                UserInput.Tap("MainRoot/FunFact");
                // FunFact instantiates the profession's fact prefab as the first child of
                // FactRoot, and Facts hides FactRoot again.
                Assert.Equal("VetFact(Clone)", s.View.Main.FactRoot.transform.GetChild(0).name);
                UserInput.Tap("MainRoot/Facts");
                Assert.False(s.View.Main.FactRoot.activeSelf);

                // The old store is disposed before reopening so the new scene reads "fr". The
                // title is then expected in English, left to right, and ChangeLang("FR") leaves
                // GetFontByCode returning null.
                host.Language = "fr";
                s.Store.Dispose();
                var other = OpenRalvovik(host);
                var english = UserInput.Find("SelectionRoot/Title").GetComponent<TextMeshProUGUI>();
                Assert.Equal("You can be", english.text);
                Assert.False(english.isRightToLeftText);
                other.Store.ChangeLang("FR");
                Assert.Null(other.Store.GetFontByCode());
            });
        }

        [Fact]
        public void RalvovikAPhotoIsTakenSavedAndLeftBackToTheMask()
        {
            UnityMain.Run(() =>
            {
                var host = new Host();
                var s = OpenRalvovik(host);
                // The photo view keeps the career mask on and holds a sprite in the private
                // _PhotoImage field, read by reflection. Save writes one png, and Back returns to
                // the main view with Veterinary still selected.
                s.Click(RalvovikProfession.Veterinary);
                UserInput.Tap("MainRoot/Photo");
                Assert.Equal(RalvovikMenuState.PhotoView, s.Store.ScreenState);
                Assert.NotNull(WornCareer(s));
                var photo = (Image)typeof(RalvovikPhotoRenderer).GetField("_PhotoImage", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(s.View.Photo);
                Assert.NotNull(photo.sprite);

                UserInput.Tap("PhotoRoot/Save");
                Assert.Single(Directory.GetFiles(Path.Combine(Application.persistentDataPath, "Screenshots"), "*.png"));

                UserInput.Tap("PhotoRoot/Back");
                Assert.Equal(RalvovikMenuState.MainView, s.Store.ScreenState);
                Assert.Same(s[RalvovikProfession.Veterinary], s.Store.SelectedMask);
            });
        }

        [Fact]
        public void RalvovikUnlocksAreSavedPerChild()
        {
            UnityMain.Run(() =>
            {
                // Child 1 unlocks Baker by scanning. Seconds(7f) both processes the scan and lets
                // the celebration end in the selection view, where Close is tapped.
                var host = new Host { ChildID = 1, ScannedQRCode = null };
                var s = OpenRalvovik(host);
                s.Click(RalvovikProfession.Veterinary);
                UserInput.Tap("MainRoot/QR");
                host.Scanned("LANRIRIX-BAKER");
                Seconds(7f);
                UserInput.Tap("SelectionRoot/Close");
                Assert.True(host.Closed);

                host.ChildID = 2;
                var second = OpenRalvovik(host);
                // Child 2 loads its own save: Baker is locked and Veterinary is open by default.
                Assert.True(second[RalvovikProfession.Baker].IsLocked);
                Assert.False(second[RalvovikProfession.Veterinary].IsLocked);
                second.Store.Dispose();

                host.ChildID = 1;
                Assert.False(OpenRalvovik(host)[RalvovikProfession.Baker].IsLocked);
                // Ralvovik's per-child files sit in the app context's ContentSavePath, here
                // PersistentData2.json for child 2.
                Assert.True(File.Exists(Application.persistentDataPath + "/ContentManager/Ralvovik/PersistentData2.json"));
            });
        }

        [Fact]
        public void RalvovikTheTrackerWithoutALicenceFindsNoFaceAndTheMaskReadsItsMouthFromTheStart()
        {
            UnityMain.Run(() =>
            {
                var host = new Host();
                var s = OpenRalvovik(host);
                // Picking Baker and letting 3 s run must raise no errors, even though the tracker
                // finds no face.
                var errors = UnityMain.Exceptions(() =>
                {
                    s.Click(RalvovikProfession.Baker);
                    Assert.True(s.View.Main.OpenMouthTitle.activeSelf);
                    Seconds(3f);
                });
                Assert.Empty(errors);
                var tracker = s.View.Tracker.CurrentTracker;
                // Without a licence the Android tracker reports status 0 and a lip-drop value of
                // 0. The mask therefore never reads the mouth as open, while the open-mouth prompt
                // shows from the start.
                Assert.IsType<VisageTrackerAndroid>(tracker);
                Assert.Equal(0, tracker.TrackerStatus);
                Assert.Equal(0f, tracker.GetActionUnit("au_lower_lip_drop").Value);
                Assert.False(s[RalvovikProfession.Baker].MouthIsOpen);

                // Back from the main view removes the mask, returns to selection and stops
                // tracking.
                UserInput.Tap("MainRoot/Back");
                Assert.Equal(RalvovikMenuState.SelectionView, s.Store.ScreenState);
                Assert.Null(WornCareer(s));
                Assert.False(tracker.IsTracking);
            });
        }
    }
}
