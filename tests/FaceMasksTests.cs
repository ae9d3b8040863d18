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
            public int Stars = 25, Pings, ChildID = 1;
            public string Language = "en", Country = "UK", ScannedQRCode;
            public bool AvatarShowing;
            public MK_EI_OnQRScanSuccess Scanned;
            public readonly List<IFluxEvent> Seen = new List<IFluxEvent>();
            public void Refresh(IFluxEvent e) { if (e != null) Seen.Add(e); }

            public Host()
            {
                PeldaNor.MKInterfaceTester.Instance.Initialize();
                var i = MKExternalInterface.Instance;
                i.GetStars = () => Stars;
                i.UseStarsAvatar = (amount, pos, reason, caller, done) => { Stars -= amount; done(); };
                i.PingAvatarStars = () => Pings++;
                i.IsAvatarShowing = () => AvatarShowing;
                i.OpenAvatar = (onShow, caller, layer, orientation) => AvatarShowing = true;
                i.CloseAvatar = () => AvatarShowing = false;
                i.CloseAndUnloadAvatar = () => AvatarShowing = false;
                i.OpenQRService = (onExit, onCode, orientation) => Scanned = onCode;
                i.GetAppContext = () => new MKAppContextData
                {
                    ChildID = ChildID, LanguageCode = Language, CountryCode = Country, ScannedQRCode = ScannedQRCode,
                    ContentSavePath = Application.persistentDataPath + "/ContentManager/Ralvovik/"
                };
                i.OpenScene = (name, onFinish, hide) =>
                {
                    Action<UScene, LoadSceneMode> loaded = null;
                    loaded = (s, m) => { SceneManager.sceneLoaded -= loaded; if (onFinish != null) onFinish(); };
                    SceneManager.sceneLoaded += loaded;
                    SceneManager.LoadScene(name);
                };
                Directory.CreateDirectory(Application.persistentDataPath + "/ContentManager/Ralvovik/");
            }
        }

        static void Set(object target, string field, object value)
        {
            for (var t = target.GetType(); t != null; t = t.BaseType)
            {
                var f = t.GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly);
                if (f != null) { f.SetValue(target, value); return; }
            }
            throw new MissingFieldException(target.GetType().Name, field);
        }

        static GameObject Node(string name, Transform parent = null, bool active = true)
        {
            var go = new GameObject(name, typeof(RectTransform));
            go.SetActive(active);
            if (parent != null) go.transform.SetParent(parent, false);
            return go;
        }

        /// <summary>Adds a component to an inactive object, sets its fields as the scene holds them, then activates it.</summary>
        static T Load<T>(string name, params object[] fields) where T : Component
        {
            var go = Node(name, null, false);
            var c = go.AddComponent<T>();
            for (int i = 0; i < fields.Length; i += 2) Set(c, (string)fields[i], fields[i + 1]);
            go.SetActive(true);
            return c;
        }

        static void Seconds(float s) { for (float t = 0; t < s; t += 0.1f) EngineHost.Step(0.1f); }

        /// <summary>The face tracker the mask scenes hold: the initializer with the Android tracker on the device stand-in.</summary>
        static VisageTrackerInitializer Tracker()
        {
            Node("Main Camera").AddComponent<Camera>().gameObject.tag = "MainCamera";
            var go = new GameObject("Visage Tracker");
            go.SetActive(false);
            go.AddComponent<MeshFilter>();
            var manager = go.AddComponent<ActionUnitBindingManager>();
            var trackers = new VisageTracker[] { go.AddComponent<FaceTrackerDevice>(), go.AddComponent<VisageTrackerEditor>() };
            foreach (var t in trackers)
            {
                t.enabled = false;
                t.ConfigFile = "Head Tracker.cfg"; t.LicenseFileName = "license.vlc";
                t.TexCoordinatesFile = new TextAsset("");
                t.CameraViewMaterial = new Material(Shader.Find("Unlit/Texture"));
                t.ControllableObject = new GameObject("Face").transform;
                t.BindingManager = manager;
                t.ActionUnits = new ActionUnitData[0]; t.Vertices = new Vector3[0]; t.Triangles = new int[0]; t.TexCoords = new Vector2[0];
            }
            var init = Load<VisageTrackerInitializer>("Tracker Initializer", "TrackerAndroid", trackers[0], "TrackeriOS", go.AddComponent<VisageTrackeriOS>(), "TrackerEditor", trackers[1]);
            go.SetActive(true);
            return init;
        }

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

        // ---------------- Emoji ----------------

        class EmojiScene
        {
            public EmojiStore Store;
            public VisageTrackerInitializer Tracker;
            public Transform Spawn;
            public CelebrationRenderer Celebration;
            public PhotoRenderer Photo;
            public UnlockRenderer Unlock;
            public MainRenderer Main;
            public EnhancedScroller Scroller;
            public EmojiScriptable Happy, Robot, Alien;
            public EmojiCard Card(EmojiScriptable e) { var cells = Scroller.GetActiveCells(); return cells.data.Take(cells.Count).Cast<EmojiCard>().First(c => c.EData == e); }
            public EmojiScriptable Get(string name) { return Store.EmojiDatabase.database.First(e => e.name == name); }
        }

        /// <summary>The store (kept across scene loads) with its database: Happy (free), Robot (10 stars or a code), Alien (50 stars).</summary>
        static EmojiScene OpenEmoji(Host host)
        {
            var s = new EmojiScene();
            s.Store = EmojiScenes.EmojiStore();
            s.Store.RegisterObserver(host);
            s.Happy = s.Get("Happy"); s.Robot = s.Get("Robot"); s.Alien = s.Get("Alien");
            EngineHost.RegisterScene(EmojiScenes.EmojiScene, () => EmojiRenderers(s));
            EmojiRenderers(s);
            EngineHost.Step();
            return s;
        }

        /// <summary>The scene's own objects: the tracker and the mask renderer, then the player's views.</summary>
        static void EmojiRenderers(EmojiScene s)
        {
            s.Tracker = Tracker();
            s.Spawn = Node("Spawn").transform;
            Load<EmojiMaskRenderer>("Masks", "_TrackerInitializer", s.Tracker, "_SpawnPoint", s.Spawn);
            var v = EmojiScenes.EmojiViews();
            s.Unlock = v.Unlock; s.Celebration = v.Celebration; s.Photo = v.Photo; s.Main = v.Main; s.Scroller = v.Scroller;
        }

        static EmojiBaseMask WornMask(EmojiScene s) { return s.Spawn.GetComponentInChildren<EmojiBaseMask>(); }

        [Fact]
        public void EmojiACardSelectsItsMaskAndTheTrackerDrivesItsPrefab()
        {
            UnityMain.Run(() =>
            {
                var host = new Host();
                EmojiPersistentData.Create("1").UnlockEmoji("Robot");
                var s = OpenEmoji(host);
                Assert.Equal(EmojiMenuState.MainView, s.Store.State);
                Assert.IsType<SelfieEffectHappy>(WornMask(s));
                Assert.Equal(3, s.Scroller.GetActiveCells().Count);
                Assert.Equal(300f, s.Card(s.Happy).GetComponent<LayoutElement>().minWidth);

                s.Card(s.Robot).GetComponentInChildren<Button>().onClick.Invoke();
                EngineHost.Step();
                Assert.Equal(300f, s.Card(s.Robot).GetComponent<LayoutElement>().minWidth);

                Assert.Same(s.Robot, s.Store.SelectedEmoji);
                var mask = WornMask(s);
                Assert.IsType<SelfieEffectRobot>(mask);
                Assert.Single(s.Spawn.GetComponentsInChildren<EmojiBaseMask>());
                var binding = GameObject.Find("Bindings Container").GetComponents<ActionUnitBinding>().Last();
                Assert.Equal("au_lower_lip_drop", binding.ActionUnitName);
                Assert.Same(mask.GetComponentInChildren<SkinnedMeshRenderer>(), binding.Targets[0].Renderer);
                Assert.True(s.Tracker.CurrentTracker.IsTracking);

                s.Card(s.Alien).GetComponentInChildren<Button>().onClick.Invoke();
                Assert.Equal(EmojiMenuState.UnlockView, s.Store.State);
                Assert.Same(s.Alien, s.Store.ToUnlock);
                Assert.False(s.Main.Root.activeSelf);
                Assert.False(s.Tracker.CurrentTracker.IsTracking);
            });
        }

        [Fact]
        public void EmojiALockedMaskUnlocksWithStarsAndIsRefusedWithTooFew()
        {
            UnityMain.Run(() =>
            {
                var host = new Host { Stars = 25 };
                var s = OpenEmoji(host);
                Assert.True(s.Robot.Locked);

                EMDispatcher.Instance.Dispatch(new ShowUnlockView { Emoji = s.Robot });
                Assert.Equal(EmojiMenuState.UnlockView, s.Store.State);
                Assert.True(host.AvatarShowing);
                s.Unlock.UnlockWithStars();
                Assert.Equal(15, host.Stars);
                Assert.False(s.Robot.Locked);
                Assert.Equal(EmojiMenuState.CelebrationView, s.Store.State);
                Assert.True(s.Store.PersistentData.IsUnlocked("Robot"));

                EMDispatcher.Instance.Dispatch(new ShowUnlockView { Emoji = s.Alien });
                s.Unlock.UnlockWithStars();
                Assert.Equal(15, host.Stars);
                Assert.Equal(1, host.Pings);
                Assert.True(s.Alien.Locked);
                Assert.Equal(EmojiMenuState.UnlockView, s.Store.State);
                Assert.IsType<UnlockFailedEvent>(host.Seen.Last());
            });
        }

        [Fact]
        public void EmojiAScannedCodeFromTheDatabaseUnlocksItsMask()
        {
            UnityMain.Run(() =>
            {
                var host = new Host();
                var s = OpenEmoji(host);
                s.Unlock.OpenQR();
                Assert.False(s.Tracker.CurrentTracker.IsTracking);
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
                var host = new Host { ScannedQRCode = "EMOJI-ROBOT" };
                var s = OpenEmoji(host);
                Assert.Equal(EmojiMenuState.CelebrationView, s.Store.State);
                Assert.True(s.Celebration.Root.activeSelf);
                Seconds(10.5f);

                Assert.False(s.Celebration.Root.activeSelf);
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
                s.Main.TakePhoto();
                EngineHost.Step();
                Assert.Equal(EmojiMenuState.PhotoView, s.Store.State);
                Assert.True(s.Photo.Root.activeSelf);
                Seconds(0.3f);
                var photo = (Image)typeof(PhotoRenderer).GetField("_PhotoImage", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(s.Photo);
                Assert.Equal(Screen.width, photo.sprite.texture.width);

                s.Photo.SavePhoto();
                Seconds(0.3f);
                Assert.Single(Directory.GetFiles(Path.Combine(Application.persistentDataPath, "Screenshots"), "*.png"));
                Assert.Contains(host.Seen, e => e is OpeningPhotoEvent);

                s.Photo.ProcessBackButton();
                Assert.Equal(EmojiMenuState.MainView, s.Store.State);
                Assert.False(s.Photo.Root.activeSelf);
            });
        }

        [Fact]
        public void EmojiTheUnlockedSetIsSavedPerChild()
        {
            UnityMain.Run(() =>
            {
                var host = new Host { ChildID = 1, ScannedQRCode = "EMOJI-ROBOT" };
                var s = OpenEmoji(host);
                Assert.True(File.Exists(Application.persistentDataPath + "/Emoji/PersistentData1.json"));
                s.Store.Dispose();

                host.ChildID = 2; host.ScannedQRCode = null;
                var second = OpenEmoji(host);
                Assert.True(second.Robot.Locked);
                Assert.False(second.Happy.Locked);
                second.Store.Dispose();

                host.ChildID = 0;
                Assert.True(OpenEmoji(host).Robot.Locked);
                Assert.True(File.Exists(Application.persistentDataPath + "/Emoji/PersistentDataGuest.json"));
                Assert.True(EmojiPersistentData.Create("1").IsUnlocked("Robot"));
            });
        }

        [Fact]
        public void EmojiUnknownOrSpentCodesAndEmptyRequestsChangeNothing()
        {
            UnityMain.Run(() =>
            {
                var host = new Host();
                var s = OpenEmoji(host);
                s.Unlock.OpenQR();
                host.Scanned("EMOJI-NONE");
                EngineHost.Step();
                Assert.Equal(EmojiMenuState.MainView, s.Store.State);
                Assert.Null(s.Store.EmojiDatabase.GetEmoji("emoji-robot"));

                EMDispatcher.Instance.Dispatch(new ShowUnlockView { Emoji = null });
                EMDispatcher.Instance.Dispatch(new global::Emoji.UnlockWithStars());
                Assert.Equal(EmojiMenuState.MainView, s.Store.State);
                Assert.Equal(25, host.Stars);

                s.Store.PersistentData.UnlockEmoji("Robot");
                host.Seen.Clear();
                s.Unlock.OpenQR();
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
            public VisageTrackerInitializer Tracker;
            public Transform Spawn;
            public RalvovikMainViewRenderer Main;
            public RalvovikUnlockRenderer Unlock;
            public RalvovikCelebrationRenderer Celebration;
            public RalvovikPhotoRenderer Photo;
            public GameObject Selection;
            public readonly Dictionary<RalvovikProfession, Button> Buttons = new Dictionary<RalvovikProfession, Button>();
            public RalvovikScriptable this[RalvovikProfession p] { get { return Store.RalvovikDatabase.Database[p]; } }
            public void Click(RalvovikProfession p) { Buttons[p].onClick.Invoke(); Seconds(0.3f); }
        }

        /// <summary>The store with its database (Veterinary free, Baker 10 stars or a code, Director 50), localisation and fonts.</summary>
        static RalvovikScene OpenRalvovik(Host host)
        {
            var s = new RalvovikScene();
            s.Store = EmojiScenes.RalvovikStore();
            s.Store.RegisterObserver(host);
            EngineHost.RegisterScene(EmojiScenes.RalvovikScene, () => RalvovikRenderers(s));
            RalvovikRenderers(s);
            EngineHost.Step();
            return s;
        }

        static void RalvovikRenderers(RalvovikScene s)
        {
            s.Tracker = Tracker();
            s.Spawn = Node("Spawn").transform;
            Load<RalvovikMaskRenderer>("Masks", "_TrackerInitializer", s.Tracker, "m_SpawnPoint", s.Spawn, "_UiTransform", Node("MaskUI").transform);
            var v = EmojiScenes.RalvovikViews();
            s.Selection = v.Selection; s.Main = v.Main; s.Unlock = v.Unlock; s.Celebration = v.Celebration; s.Photo = v.Photo;
            s.Buttons.Clear();
            foreach (var b in v.Buttons) s.Buttons[b.Key] = b.Value;
        }

        static RalvovikBaseMask WornCareer(RalvovikScene s) { return s.Spawn.GetComponentInChildren<RalvovikBaseMask>(); }

        [Fact]
        public void RalvovikPickingAProfessionPutsOnItsMask()
        {
            UnityMain.Run(() =>
            {
                var host = new Host();
                var s = OpenRalvovik(host);
                Assert.Equal(RalvovikMenuState.SelectionView, s.Store.ScreenState);
                Assert.True(s.Selection.activeSelf);

                s.Click(RalvovikProfession.Veterinary);
                Assert.Equal(RalvovikMenuState.MainView, s.Store.ScreenState);
                Assert.Same(s[RalvovikProfession.Veterinary], s.Store.SelectedMask);
                Assert.False(s.Selection.activeSelf);
                Assert.True(s.Main.Root.activeSelf);
                Assert.False(s.Main.TimerGameObject.activeSelf);
                Assert.NotNull(WornCareer(s));
                Assert.True(s.Tracker.CurrentTracker.IsTracking);
            });
        }

        [Fact]
        public void RalvovikALockedMaskRunsItsTrialAndThenOnlyTheUnlockViewIsOffered()
        {
            UnityMain.Run(() =>
            {
                var host = new Host();
                var s = OpenRalvovik(host);
                s.Click(RalvovikProfession.Baker);
                Assert.Equal(RalvovikMenuState.MainView, s.Store.ScreenState);
                Assert.True(s.Main.TimerGameObject.activeSelf);
                Assert.Equal(60f, s.Store.TrialTime);

                Seconds(59f);
                Assert.Equal(RalvovikMenuState.MainView, s.Store.ScreenState);
                Assert.NotNull(WornCareer(s));
                Seconds(1.5f);

                Assert.Equal(RalvovikMenuState.UnlockView, s.Store.ScreenState);
                Assert.True(s[RalvovikProfession.Baker].TrialOver);
                Assert.Same(s[RalvovikProfession.Baker], s.Store.ToUnlock);
                Assert.Null(WornCareer(s));
                Assert.True(s.Unlock.Root.activeSelf);
                Assert.False(s.Main.Root.activeSelf);

                s.Click(RalvovikProfession.Baker);
                Assert.Equal(RalvovikMenuState.UnlockView, s.Store.ScreenState);
                Assert.Null(WornCareer(s));
            });
        }

        [Fact]
        public void RalvovikAfterTheTrialStarsUnlockTheMaskAndTooFewAreRefused()
        {
            UnityMain.Run(() =>
            {
                var host = new Host { Stars = 25 };
                var s = OpenRalvovik(host);
                s.Click(RalvovikProfession.Director);
                s.Main.EndTrial();
                s.Unlock.UnlockWithStars();
                Assert.Equal(1, host.Pings);
                Assert.Equal(25, host.Stars);
                Assert.IsType<RalvovikUnlockFailedEvent>(host.Seen.Last());
                Assert.True(s[RalvovikProfession.Director].IsLocked);

                s.Unlock.ProcessBackButton();
                s.Click(RalvovikProfession.Baker);
                Seconds(60.5f);
                s.Unlock.UnlockWithStars();
                Assert.Equal(15, host.Stars);
                Assert.Equal(RalvovikMenuState.CelebrationView, s.Store.ScreenState);
                Assert.True(s.Celebration.Root.activeSelf);
                Assert.True(s.Store.PersistentData.IsUnlocked(RalvovikProfession.Baker));

                Seconds(7f);
                Assert.Equal(RalvovikMenuState.SelectionView, s.Store.ScreenState);
                Assert.False(s[RalvovikProfession.Baker].IsLocked);
                s.Click(RalvovikProfession.Baker);
                Assert.Equal(RalvovikMenuState.MainView, s.Store.ScreenState);
                Assert.False(s.Main.TimerGameObject.activeSelf);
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
                s.Main.OpenQR();
                Assert.Equal(RalvovikMenuState.SelectionView, s.Store.ScreenState);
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
                var host = new Host { Language = "he", Country = "IL" };
                var s = OpenRalvovik(host);
                s.Click(RalvovikProfession.Veterinary);
                s.Main.ShowFunfact();
                Assert.True(s.Main.FactRoot.activeSelf);
                Assert.Equal("VetFact(Clone)", s.Main.FactRoot.transform.GetChild(0).name);
                s.Main.HideFunfact();
                Assert.False(s.Main.FactRoot.activeSelf);

                var title = Node("Title").AddComponent<TextMeshProUGUI>();
                Load<RalvovikLocalizedText>("Texts", "_MainTitleText", title);
                EngineHost.Step();
                Assert.Equal("אתה יכול להיות", title.text);
                Assert.True(title.isRightToLeftText);
                Assert.NotNull(s.Store.GetFontByCode());

                host.Language = "fr";
                s.Store.Dispose();
                var other = OpenRalvovik(host);
                var english = Node("Title").AddComponent<TextMeshProUGUI>();
                Load<RalvovikLocalizedText>("Texts", "_MainTitleText", english);
                EngineHost.Step();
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
                s.Click(RalvovikProfession.Veterinary);
                s.Main.TakePhoto();
                EngineHost.Step();
                Assert.Equal(RalvovikMenuState.PhotoView, s.Store.ScreenState);
                Assert.NotNull(WornCareer(s));
                Seconds(0.3f);
                var photo = (Image)typeof(RalvovikPhotoRenderer).GetField("_PhotoImage", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(s.Photo);
                Assert.NotNull(photo.sprite);

                s.Photo.SavePhoto();
                Seconds(0.3f);
                Assert.Single(Directory.GetFiles(Path.Combine(Application.persistentDataPath, "Screenshots"), "*.png"));

                s.Photo.ProcessBackButton();
                Assert.Equal(RalvovikMenuState.MainView, s.Store.ScreenState);
                Assert.Same(s[RalvovikProfession.Veterinary], s.Store.SelectedMask);
            });
        }

        [Fact]
        public void RalvovikUnlocksAreSavedPerChild()
        {
            UnityMain.Run(() =>
            {
                var host = new Host { ChildID = 1, ScannedQRCode = null };
                var s = OpenRalvovik(host);
                s.Main.OpenQR();
                host.Scanned("LANRIRIX-BAKER");
                EngineHost.Step();
                s.Store.Dispose();

                host.ChildID = 2;
                var second = OpenRalvovik(host);
                Assert.True(second[RalvovikProfession.Baker].IsLocked);
                Assert.False(second[RalvovikProfession.Veterinary].IsLocked);
                second.Store.Dispose();

                host.ChildID = 1;
                Assert.False(OpenRalvovik(host)[RalvovikProfession.Baker].IsLocked);
                Assert.True(File.Exists(Application.persistentDataPath + "/ContentManager/Ralvovik/PersistentData2.json"));
            });
        }

        [Fact]
        public void RalvovikOnlyTheSelectedMasksTrialEndsItAndTheTrackerWithoutALicenceFindsNoFace()
        {
            UnityMain.Run(() =>
            {
                var host = new Host();
                var s = OpenRalvovik(host);
                s.Click(RalvovikProfession.Baker);
                RalvovikStore.Instance.OnDispatch(new RalvovikTrialChanged { Finished = true, Profession = RalvovikProfession.Director });
                Assert.Equal(RalvovikMenuState.MainView, s.Store.ScreenState);

                Seconds(3f);
                var tracker = s.Tracker.CurrentTracker;
                Assert.IsType<FaceTrackerDevice>(tracker);
                Assert.Equal(0, tracker.TrackerStatus);
                Assert.Equal(0f, tracker.GetActionUnit("au_lower_lip_drop").Value);
                Assert.False(s[RalvovikProfession.Baker].MouthIsOpen);
                Assert.True(s.Main.OpenMouthTitle.activeSelf);

                s.Main.BackToMenuSelection();
                EngineHost.Step();
                Assert.Equal(RalvovikMenuState.SelectionView, s.Store.ScreenState);
                Assert.Null(WornCareer(s));
                Assert.False(tracker.IsTracking);
                Assert.False(s[RalvovikProfession.Baker].TrialOver);
            });
        }
    }
}
