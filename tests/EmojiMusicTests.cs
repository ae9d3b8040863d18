using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using EmojiMusic;
using EmojiMusic.UI;
using EmojiMusicServer;
using FluxUnity;
using MKExternal;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.ScrollSnaps;
using Xunit;

namespace Tests
{
    public class EmojiMusicTests
    {
        const int Parent = 42;

        /// <summary>The EmojiMusic scene as its objects and fields would load, plus the host's delegates.</summary>
        class Scene : IFluxStoreObserver
        {
            public MusicServer server;
            public int stars = 500;
            public bool closed;
            public readonly List<IFluxEvent> seen = new List<IFluxEvent>();
            public GameObject root, menu, player;
            public EmojiMusic_MainRenderer main;
            public EmojiMusic_PlayerRenderer playerRenderer;
            public EmojiMusic_MessageBox box;
            public UnlockScreenController unlock;
            public GameObject unlockSuccess;
            public TimerElem menuTimer;
            public void Refresh(IFluxEvent e) { if (e != null) seen.Add(e); }

            public EmojiMusic_DataManager Data { get { return EmojiMusic_DataManager.instance; } }
            public EmojiMusic_Store Store { get { return EmojiMusic_Store.Instance; } }
            public EmojiMusic_Playlist Playlist(string id) { return Data.data.GetPlaylistTracklistId(id); }
            public string SavePath { get { return Path.Combine(Application.persistentDataPath, "EmojiMusic") + Path.DirectorySeparatorChar; } }
        }

        static T Add<T>(string name, Transform parent) where T : Component { return Node(name, parent).AddComponent<T>(); }

        static GameObject Node(string name, Transform parent)
        {
            var go = new GameObject(name, typeof(RectTransform));
            if (parent != null) go.transform.SetParent(parent, false);
            return go;
        }

        static TimerElem Timer(Transform parent)
        {
            var t = Add<TimerElem>("Timer", parent);
            t.gameObject.AddComponent<Animator>();
            t.fillTimer = Add<Image>("Fill", t.transform);
            t.text_days = Add<TextMeshProUGUI>("D", t.transform); t.text_hours = Add<TextMeshProUGUI>("H", t.transform);
            t.text_minutes = Add<TextMeshProUGUI>("M", t.transform); t.text_seconds = Add<TextMeshProUGUI>("S", t.transform);
            return t;
        }

        static DirectionalScrollSnap Scroller(Transform parent, Type layout)
        {
            var holder = Node("ScrollerHolder", parent);
            holder.AddComponent<Animator>();
            var s = Add<DirectionalScrollSnap>("Scroller", holder.transform);
            Node("Content", s.transform).AddComponent(layout);
            return s;
        }

        static void ClearStaticEvents(Type type)
        {
            foreach (var f in type.GetFields(BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public))
                if (typeof(Delegate).IsAssignableFrom(f.FieldType)) f.SetValue(null, null);
        }

        /// <summary>Starts the music server stand-in (or a stopped one) and loads the scene with the host's delegates set.</summary>
        static Scene Load(bool serverRunning = true, EmojiMusic_PersistentData saved = null, string qr = null)
        {
            ClearStaticEvents(typeof(RequestManager)); ClearStaticEvents(typeof(EmojiMusic_Player)); ClearStaticEvents(typeof(EmojiMusic_ContentManager));
            Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
            var s = new Scene { server = new MusicServer(MusicServer.DefaultDataFolder(EngineHost.ProjectRoot)) };
            s.server.Start();
            if (!serverRunning) s.server.Stop();
            Application.streamingAssetsPath = Path.Combine(Application.persistentDataPath, "StreamingAssets");
            Directory.CreateDirectory(Application.streamingAssetsPath);
            File.WriteAllLines(Path.Combine(Application.streamingAssetsPath, Macros.SETTINGS_FILE), MusicServer.SettingLines(s.server.BaseUrl));
            if (saved != null) TaltaZo.MyJSON.SaveInfoBytes(saved, s.SavePath + "data_" + Parent + "_GB_en");

            var context = new MKAppContextData { ParentID = Parent, ChildID = 1, CountryCode = "GB", LanguageCode = "en", DeviceUDID = "device-1", ContentSavePath = s.SavePath, ScannedQRCode = qr };
            var host = MKExternalInterface.Instance;
            host.GetAppContext = () => context;
            host.GetStars = () => s.stars;
            host.UseStars = (n, reason) => s.stars -= n;
            host.TrackAnalyticsEvent = (c, a, l, v) => { };
            host.CloseExternalApp = () => s.closed = true;
            host.ToggleLoadingSpinner = on => on;

            s.root = new GameObject("EmojiMusicScene");
            s.root.SetActive(false);
            var r = s.root.transform;
            var assets = Node("Prefabs", r); assets.SetActive(false);
            Add<EmojiMusic_DataManager>("DataManager", r).defaultPlaylistArtwork = new List<Sprite>();

            s.box = Add<EmojiMusic_MessageBox>("MessageBox", r);
            Node("Box", s.box.transform);
            s.box.TextTitle = Add<Text>("Title", s.box.transform); s.box.TextMessage = Add<Text>("Message", s.box.transform);
            s.box.ConfirmationErrorText = Add<Text>("Error", s.box.transform); s.box.ConfirmationBox = Node("Confirm", s.box.transform);
            s.box.BlockPanel = Add<Image>("Block", s.box.transform); s.box.Canvas = Add<Canvas>("Canvas", s.box.transform);
            s.box.CancelButton = Node("Cancel", s.box.transform);
            s.box.BoxAnimator = s.box.gameObject.AddComponent<Animator>(); s.box.ContentAnimator = Add<Animator>("Content", s.box.transform);

            var scenes = Add<EmojiMusic_SceneManagmentRenderer>("SceneManagement", r);
            scenes.main_introLoading = Node("Intro", r); scenes.main_loading = Node("Loading", r);
            s.menu = scenes.main_menu = Node("Menu", r);
            s.main = s.menu.AddComponent<EmojiMusic_MainRenderer>();
            var m = s.main.transform;
            s.main.scroller = Scroller(m, typeof(HorizontalLayoutGroup));
            s.main.main_cameraContainer = Node("Camera", m); s.main.main_bottomLabels = Node("Labels", m);
            s.main.main_playlistList = Node("List", m); s.main.main_background = Node("Background", m);
            s.main.main_playButton = Node("Play", m); s.main.main_playButton.AddComponent<CanvasGroup>(); Add<Animator>("Anim", s.main.main_playButton.transform);
            s.main.main_timer = Node("TimerHolder", m); s.menuTimer = Timer(s.main.main_timer.transform);
            s.unlock = Add<UnlockScreenController>("Unlock", m); s.main.panel_unlock = s.unlock.gameObject;
            s.unlock.text_Name = Add<TextMeshProUGUI>("Name", s.unlock.transform); s.unlock.text_Error = Add<TextMeshProUGUI>("Error", s.unlock.transform);
            s.unlock.input_Code = Add<InputField>("Code", s.unlock.transform);
            var success = Add<UnlockScreenSuccessController>("UnlockSuccess", m); s.main.panel_unlockSuccess = s.unlockSuccess = success.gameObject;
            success.text_Name = Add<TextMeshProUGUI>("Name", success.transform);
            var card = Add<PlaylistCardElem>("Card", assets.transform);
            card.gameObject.AddComponent<Animator>(); card.gameObject.AddComponent<Button>();
            card.thumbnail = Add<Image>("Thumb", card.transform); card.textSymerexIndex = Add<TextMeshProUGUI>("Index", card.transform);
            Add<Canvas>("Canvas", card.transform);
            typeof(EmojiMusic_MainRenderer).GetField("prefab_album", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(s.main, card.gameObject);

            s.player = scenes.main_player = Node("Player", r);
            var p = s.playerRenderer = s.player.AddComponent<EmojiMusic_PlayerRenderer>();
            var music = Add<MusicCardElem>("Track", assets.transform);
            var element = Node("Element", music.transform); element.AddComponent<Button>(); element.AddComponent<Animator>();
            music.text_Track = Add<TextMeshProUGUI>("Title", music.transform); music.text_Artist = Add<TextMeshProUGUI>("Artist", music.transform);
            typeof(EmojiMusic_PlayerRenderer).GetField("musicPrefab", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(p, music.gameObject);
            p.scroller = Scroller(p.transform, typeof(VerticalLayoutGroup));
            p.player = EmojiMusic_Player.instance;
            p.text_AlbumName = Add<TextMeshProUGUI>("Album", p.transform); p.image_AlbumCover = Add<Image>("Cover", p.transform);
            p.button_Back = Add<Button>("Back", p.transform); p.button_PlayPause = Add<Button>("PlayPause", p.transform);
            p.button_PlayPause.gameObject.AddComponent<Animator>();
            p.button_Next = Add<Button>("Next", p.transform); p.button_Previous = Add<Button>("Previous", p.transform);
            p.button_Repeat = Add<Button>("Repeat", p.transform); p.button_Repeat.gameObject.AddComponent<Animator>();
            p.slider_Progress = Add<Slider>("Progress", p.transform); p.timerElem = Timer(p.transform);
            var bars = Add<PlayerBackgroundController>("Bars", p.transform); p.backgroundBars = bars.gameObject;
            bars.barContainer = Node("BarContainer", bars.transform); bars.ballsContainer = Node("Balls", bars.transform);
            bars.prefab_yellow = bars.prefab_White = Add<TestBackgroundBar>("Bar", assets.transform).gameObject;
            bars.prefab_Ball = Add<Rigidbody>("Ball", assets.transform).gameObject; bars.prefab_Ball.AddComponent<MeshRenderer>();
            bars.ballTextures = new[] { new Texture2D(2, 2) };

            s.root.SetActive(true);
            s.Store.RegisterObserver(s);
            return s;
        }

        static void Until(Func<bool> condition, double seconds = 20)
        {
            var clock = Stopwatch.StartNew();
            while (!condition())
            {
                Assert.True(clock.Elapsed.TotalSeconds < seconds, "timed out");
                EngineHost.Step();
                System.Threading.Thread.Sleep(1);
            }
        }

        static EmojiMusic_PersistentData Saved(params (string id, string title, DateTime? unlocked)[] lists)
        {
            var data = new EmojiMusic_PersistentData();
            foreach (var l in lists)
            {
                var pl = new EmojiMusic_Playlist();
                pl.UpdatePlaylist(l.id, new EmojiMusic.COM.Playlists.Playlist { id = int.Parse(l.id), title = l.title, territory = "GB" });
                if (l.unlocked.HasValue) pl.SetTime(l.unlocked.Value);
                data.playlists.Add(pl);
            }
            return data;
        }

        static void ShowsMessage(Scene s, string title)
        {
            Until(() => s.box.Active);
            Assert.Equal(title, s.box.TextTitle.text);
            s.box.Apply();
        }

        static void MenuReady(Scene s)
        {
            Until(() => s.menu.activeSelf && s.main.scroller.transform.GetChild(0).childCount >= 10);
        }

        static void OpenUnlockPanel(Scene s, string id)
        {
            EmojiMusic_Dispatcher.Instance.Dispatch(new EmojiMusic_AlbumPressed { playlistIndex = s.Data.GetPlaylistIndex(id) });
            Until(() => s.unlock.gameObject.activeSelf);
        }

        [Fact]
        public void StartLogsInFetchesPlaylistsMergesThemIntoSavedDataAndOpensTheMenu()
        {
            UnityMain.Run(() =>
            {
                var s = Load(saved: Saved(("4999", "Gone #09", null), ("5002", "Dance Party #02", DateTime.UtcNow.AddHours(-1))));
                using (s.server)
                {
                    Until(() => s.menu.activeSelf && s.Playlist("5002").tracks.Count == 3);
                    Assert.Equal(new[] { "5001", "5002", "5003" }, s.Data.data.playlists.Select(p => p.tracklistID));
                    Assert.Equal(new[] { 1, 2, 3 }, s.Data.data.playlists.Select(p => p.symerexIndex));
                    Assert.True(s.Playlist("5002").IsUnlocked());
                    Assert.False(s.Playlist("5001").IsUnlocked());
                    Assert.Contains("POST /auth/login", s.server.Received);
                    Until(() => s.server.Received.Contains("GET /internal/users/42/playlists"));
                    var file = TaltaZo.MyJSON.LoadInfoBytes<EmojiMusic_PersistentData>(s.SavePath + "data_42_GB_en");
                    Assert.Equal(3, file.playlists.Count);
                    Until(() => s.main.scroller.transform.GetChild(0).childCount >= 10);
                }
            });
        }

        [Fact]
        public void StartWithTheServerStoppedShowsAnErrorAndClosesTheContent()
        {
            UnityMain.Run(() =>
            {
                var s = Load(serverRunning: false);
                Until(() => s.box.Active);
                Assert.Equal(ErrorMessages.TITLE_FIRST_TIME, s.box.TextTitle.text);
                Assert.False(s.menu.activeSelf);
                Assert.False(s.closed);
                s.box.Apply();
                Assert.True(s.closed);
            });
        }

        [Fact]
        public void UnlockWithStarsTakesTwentyAndIsRefusedWithFewer()
        {
            UnityMain.Run(() =>
            {
                var s = Load();
                using (s.server)
                {
                    MenuReady(s);
                    OpenUnlockPanel(s, "5001");
                    s.stars = 19;
                    s.unlock.OnStarsButtonPressed();
                    Assert.Equal(UnlockScreenController.ERROR_STARS, s.unlock.text_Error.text);
                    Assert.Equal(19, s.stars);
                    Assert.False(s.Playlist("5001").IsUnlocked());

                    s.stars = 25;
                    s.unlock.OnStarsButtonPressed();
                    Assert.Equal(5, s.stars);
                    Assert.True(s.Playlist("5001").IsUnlocked());
                    Assert.True(s.unlockSuccess.activeSelf);
                    Assert.False(s.unlock.gameObject.activeSelf);
                    Until(() => s.server.Received.Contains("POST /internal/users/playlists") && s.Playlist("5001").tracks.Count == 3);

                    Application.internetReachability = NetworkReachability.NotReachable;
                    OpenUnlockPanel(s, "5002");
                    s.unlock.OnStarsButtonPressed();
                    ShowsMessage(s, ErrorMessages.TITLE_UNLOCK_CONNECTION);
                    Assert.Equal(5, s.stars);
                }
            });
        }

        [Fact]
        public void UnlockWithACodeShowsTheInvalidUsedAndTooManyAttemptsAnswers()
        {
            UnityMain.Run(() =>
            {
                var s = Load();
                using (s.server)
                {
                    MenuReady(s);
                    OpenUnlockPanel(s, "5001");
                    Action<string> enter = code => { s.unlock.input_Code.text = code; s.unlock.OnCodeButtonPressed(); };

                    enter("wrong-1");
                    ShowsMessage(s, ErrorMessages.TITLE_UNLOCK_INVALID);
                    Assert.Equal(UnlockScreenController.ERROR_CODE, s.unlock.text_Error.text);

                    enter("emcode-5003");
                    Until(() => s.Playlist("5003").IsUnlocked());
                    Assert.False(s.Playlist("5001").IsUnlocked());

                    enter("EMCODE-5003");
                    ShowsMessage(s, ErrorMessages.TITLE_UNLOCK_USED);
                    enter("wrong-2");
                    ShowsMessage(s, ErrorMessages.TITLE_UNLOCK_INVALID);
                    enter("wrong-3");
                    ShowsMessage(s, ErrorMessages.TITLE_UNLOCK_INVALID);
                    enter("EMCODE-5002");
                    ShowsMessage(s, ErrorMessages.TITLE_UNLOCK_TOOMANYATTEMPTS);
                    Assert.False(s.Playlist("5002").IsUnlocked());
                }
            });
        }

        [Fact]
        public void AnUnlockedPlaylistCountsDownAndLocksAgainWhenItsTimeIsUp()
        {
            UnityMain.Run(() =>
            {
                var s = Load(saved: Saved(("5001", "Happy Days #01", DateTime.UtcNow - Macros.MAX_TIME + TimeSpan.FromSeconds(3))));
                using (s.server)
                {
                    MenuReady(s);
                    var playlist = s.Playlist("5001");
                    Assert.True(playlist.IsUnlocked());
                    s.Store.currentPlaylist = playlist;
                    Until(() => s.menuTimer.text_seconds.text != "" && int.Parse(s.menuTimer.text_seconds.text) <= 2);
                    Assert.Equal("00", s.menuTimer.text_days.text);

                    Until(() => s.seen.OfType<EmojiMusic_TimesUp>().Any(), 10);
                    Assert.False(playlist.IsUnlocked());
                    Assert.DoesNotContain(s.main.scroller.transform.GetChild(0).GetComponentsInChildren<PlaylistCardElem>(),
                        c => c.index == 0 && c.GetComponent<Animator>().GetBool("Unlocked"));
                }
            });
        }

        [Fact]
        public void ATrackStreamsThenPlaysFromTheEncryptedCacheOfflineWithNextPreviousRepeatAndPause()
        {
            UnityMain.Run(() =>
            {
                var s = Load(saved: Saved(("5001", "Happy Days #01", DateTime.UtcNow)));
                using (s.server)
                {
                    MenuReady(s);
                    Until(() => s.Playlist("5001").tracks.Count == 3);
                    EmojiMusic_Dispatcher.Instance.Dispatch(new EmojiMusic_AlbumPressed { playlistIndex = 0 });
                    var player = EmojiMusic_Player.instance;
                    Until(() => s.player.activeSelf && player.IsPlaying());
                    Assert.False(s.menu.activeSelf);
                    var first = s.Playlist("5001").tracks[0];
                    Until(() => first.IsAvailableOffline());
                    byte[] wav = File.ReadAllBytes(Path.Combine(MusicServer.DefaultDataFolder(EngineHost.ProjectRoot), "silence.wav"));
                    Until(() => { try { return EmojiMusic.AvoEx.AesEncryptor.Decrypt(File.ReadAllBytes(first.GetTrackLocalPath())).SequenceEqual(wav); } catch (Exception) { return false; } });
                    Assert.NotEqual(wav, File.ReadAllBytes(first.GetTrackLocalPath()));

                    EngineHost.Run(3);
                    s.playerRenderer.NextButtonPressed();
                    Assert.Equal(1, s.Store.currentMusicIndex);
                    Until(() => player.IsPlaying() && s.Playlist("5001").tracks[1].IsAvailableOffline());

                    Application.internetReachability = NetworkReachability.NotReachable;
                    s.playerRenderer.PreviousButtonPressed();
                    Assert.Equal(0, s.Store.currentMusicIndex);
                    Until(() => player.IsPlaying());
                    Assert.False(File.Exists(Path.Combine(EmojiMusic_DataManager.musicFolder, "temp")));

                    s.playerRenderer.RepeatButtonPressed();
                    Assert.True(player.IsRepeating());
                    s.playerRenderer.PlayPauseButtonPressed();
                    Assert.False(player.IsPlaying());
                    s.playerRenderer.PlayPauseButtonPressed();
                    Assert.True(player.IsPlaying());

                    s.playerRenderer.PreviousButtonPressed();
                    Assert.Equal(2, s.Store.currentMusicIndex);
                    ShowsMessage(s, ErrorMessages.TITLE_SONG_OFFLINE);

                    Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
                    Until(() => s.server.Logs.Any(l => l.Contains("userSkipped")) && s.server.Logs.Any(l => l.Contains("\"end_reason\"")));
                }
            });
        }

        [Fact]
        public void APlaylistDownloadsForOfflineUse()
        {
            UnityMain.Run(() =>
            {
                var s = Load(saved: Saved(("5003", "Sleepy Time #03", DateTime.UtcNow)));
                using (s.server)
                {
                    Until(() => s.menu.activeSelf && s.Playlist("5003").tracks.Count == 3);
                    s.Store.currentPlaylist = s.Playlist("5003");
                    Assert.False(s.Playlist("5003").IsAvalilableOffline());
                    s.playerRenderer.OnDownloadButton();
                    Until(() => s.Playlist("5003").tracks.All(t => t.IsAvailableOffline()));
                    Assert.True(s.Data.IsPlaylistOffline(s.Data.GetPlaylistIndex("5003")));
                }
            });
        }

        [Fact]
        public void SyncMergesUpdatesPrunesAndOrdersByCollectionNumber()
        {
            UnityMain.Run(() =>
            {
                var data = Saved(("5003", "Old name #03", DateTime.UtcNow), ("4999", "Gone #09", null));
                var root = new EmojiMusic.COM.Playlists.RootObject { result = new EmojiMusic.COM.Playlists.Result { list = new EmojiMusic.COM.Playlists.PlaylistList() } };
                foreach (var (id, title) in new[] { ("5003", "Sleepy Time #03"), ("5002", "Dance Party #02") })
                    root.result.list.hits.Add(new EmojiMusic.COM.Playlists.Hit { _id = id, playlist = new EmojiMusic.COM.Playlists.Playlist { id = int.Parse(id), title = title } });
                root.result.list.count = 2;
                data.AddPlaylists(root);
                Assert.Equal(new[] { "5002", "5003" }, data.playlists.Select(p => p.tracklistID));
                Assert.Equal("Sleepy Time #03", data.GetPlaylist(5003).GetName());
                Assert.True(data.GetPlaylistTracklistId(5003).IsUnlocked());
                Assert.False(data.GetPlaylistTracklistId("5002").IsUnlocked());
            });
        }

        [Fact]
        public void AnUnlockLastsMaxTimeAndSurvivesSaving()
        {
            UnityMain.Run(() =>
            {
                var data = Saved(("1", "A #01", DateTime.UtcNow - Macros.MAX_TIME + TimeSpan.FromMinutes(1)), ("2", "B #02", DateTime.UtcNow - Macros.MAX_TIME - TimeSpan.FromMinutes(1)));
                string path = Path.Combine(Application.persistentDataPath, "data");
                TaltaZo.MyJSON.SaveInfoBytes(data, path);
                var back = TaltaZo.MyJSON.LoadInfoBytes<EmojiMusic_PersistentData>(path);
                Assert.True(back.playlists[0].IsUnlocked());
                Assert.False(back.playlists[1].IsUnlocked());
                Assert.False(new EmojiMusic_Playlist().IsUnlocked());
            });
        }

        [Fact]
        public void AnOldQrCodeUnlocksOneLockedPlaylistOnceWithoutTheServer()
        {
            UnityMain.Run(() =>
            {
                var s = Load(qr: "EMQR1001");
                using (s.server)
                {
                    Until(() => s.Data.HasData() && s.Data.GetUnLockedPlaylists().Count == 1);
                    Assert.True(s.Data.IsQRCodeUsed("EMQR1001"));
                    Assert.DoesNotContain(s.server.Received, r => r.Contains("/internal/unlock") || r.Contains("/internal/qrcode"));
                }
                EngineHost.Reset();
                s = Load(qr: "EMQR1001");
                using (s.server)
                {
                    Until(() => s.menu.activeSelf);
                    ShowsMessage(s, ErrorMessages.TITLE_UNLOCK_USED);
                    Assert.Single(s.Data.GetUnLockedPlaylists());
                }
            });
        }

        [Fact]
        public void AQrCodeTheServerKnowsOpensTheUnlockPanelOfItsPlaylist()
        {
            UnityMain.Run(() =>
            {
                var s = Load(qr: "EMQR2002");
                using (s.server)
                {
                    Until(() => s.menu.activeSelf && s.unlock.gameObject.activeSelf && s.unlock.text_Name.text != "");
                    Assert.Contains("GET /internal/qrcode/EMQR2002/GB_en", s.server.Received);
                    Assert.Equal("Sleepy Time #03", s.unlock.text_Name.text);
                    Assert.Equal(s.Playlist("5003"), s.Store.currentPlaylist);
                }
            });
        }
    }
}
