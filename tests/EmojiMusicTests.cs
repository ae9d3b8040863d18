/*
 * Tests that drive the EmojiMusic scene inside a Unity runner against a local music server. They
 * cover login and playlist sync, star and code unlocks, unlock expiry, streamed and cached
 * playback, and QR code unlocks. Load starts the server, optionally writes saved data where the
 * scene reads it, binds the host interface's delegates to fields of a Scene record and loads the
 * entry scene. Until advances the engine one step at a time until a condition holds or the test
 * fails on a timeout. The UI helpers MenuReady, ShowsMessage and OpenUnlockPanel are built on
 * Until.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using EmojiMusic;
using EmojiMusic.UI;
using EmojiMusicServer;
using FluxUnity;
using MKExternal;
using PeldaNorPlayer;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Tests
{
    public class EmojiMusicTests
    {
        /// <summary>
        /// Parent ID given to the host context; it ends up in the saved-data file name
        /// "data_42_GB_en" and in the playlist request path "/internal/users/42/playlists" that the
        /// tests check.
        /// </summary>
        const int Parent = 42;

        /// <summary>The player's EmojiMusic scene with the host's answers and the music server stand-in.</summary>
        class Scene : IFluxStoreObserver
        {
            /// <summary>
            /// Each Scene-based test disposes this with a using block; Received and Logs on it
            /// record what the scene sent.
            /// </summary>
            public MusicServer server;
            /// <summary>
            /// Star balance the host reports through GetStars; UseStars subtracts from it, so tests
            /// set it and then read the remainder.
            /// </summary>
            public int stars = 500;
            /// <summary>
            /// Set only by the CloseExternalApp delegate, so it shows whether the scene asked the
            /// host to close it.
            /// </summary>
            public bool closed;
            /// <summary>
            /// Store events passed to Refresh; a null event is skipped rather than stored.
            /// </summary>
            public readonly List<IFluxEvent> seen = new List<IFluxEvent>();
            public EmojiMusicScene view;
            public void Refresh(IFluxEvent e) { if (e != null) seen.Add(e); }

            /// <summary>
            /// Data and Store read the singletons each time, so a reloaded scene's instances are
            /// seen without updating the record.
            /// </summary>
            public EmojiMusic_DataManager Data { get { return EmojiMusic_DataManager.instance; } }
            public EmojiMusic_Store Store { get { return EmojiMusic_Store.Instance; } }
            /// <summary>
            /// Looks a playlist up by its tracklist id string among the data manager's current
            /// playlists.
            /// </summary>
            public EmojiMusic_Playlist Playlist(string id) { return Data.data.GetPlaylistTracklistId(id); }
            /// <summary>
            /// Ends with a separator so file names can be appended directly, as Load does for the
            /// saved-data file.
            /// </summary>
            public string SavePath { get { return Path.Combine(Application.persistentDataPath, "EmojiMusic") + Path.DirectorySeparatorChar; } }
        }

        /// <summary>Starts the music server stand-in (or a stopped one) and loads the player's scene with the host's delegates set.</summary>
        static Scene Load(bool serverRunning = true, EmojiMusic_PersistentData saved = null, string qr = null)
        {
            // The scene is started as reachable; tests switch to NotReachable later to take the
            // offline paths.
            Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
            // Streaming assets are redirected under the persistent data path, and the same folder
            // is given to the server.
            Application.streamingAssetsPath = Path.Combine(Application.persistentDataPath, "StreamingAssets");
            var s = new Scene { server = MusicServer.StartForApp(EngineHost.ProjectRoot, Application.streamingAssetsPath) };
            // A stopped server still records requests and can be disposed, but it answers nothing,
            // which makes the scene's first login fail.
            if (!serverRunning) s.server.Stop();
            // The file name joins Parent, "GB" and "en", the same values as the context below, so
            // the scene finds this file as its saved data.
            if (saved != null) TaltaZo.MyJSON.SaveInfoBytes(saved, s.SavePath + "data_" + Parent + "_GB_en");

            // ScannedQRCode stays null unless a test passes a code, so only the QR tests start the
            // scene with one.
            var context = new MKAppContextData { ParentID = Parent, ChildID = 1, CountryCode = "GB", LanguageCode = "en", DeviceUDID = "device-1", ContentSavePath = s.SavePath, ScannedQRCode = qr };
            var host = MKExternalInterface.Instance;
            host.GetAppContext = () => context;
            host.GetStars = () => s.stars;
            // The reason argument is ignored; only the amount lowers the balance.
            host.UseStars = (n, reason) => s.stars -= n;
            host.TrackAnalyticsEvent = (c, a, l, v) => { };
            host.CloseExternalApp = () => s.closed = true;
            // The spinner delegate just echoes its argument back.
            host.ToggleLoadingSpinner = on => on;

            // Scenes must be registered before LoadScene, and one engine step is needed for the
            // load to take effect and set Last.
            EmojiMusicScenes.Register();
            SceneManager.LoadScene(EmojiMusicScenes.EntryScene);
            EngineHost.Step();
            s.view = EmojiMusicScenes.Last;
            // The record observes the store only after the first step, so events raised during
            // that step are not collected in seen.
            s.Store.RegisterObserver(s);
            return s;
        }

        /// <summary>
        /// The condition is checked before each step, so a condition that already holds returns at
        /// once. With the default of 20 seconds, the Assert fails with "timed out" on the first
        /// check after 20 seconds have passed.
        /// </summary>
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

        /// <summary>
        /// Ids are parsed with int.Parse, so they must be numeric. A null unlock time skips SetTime
        /// and leaves that playlist with no unlock time.
        /// </summary>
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

        /// <summary>
        /// Waits for the message box, checks its title and taps OK, so the next step starts with
        /// the box closed.
        /// </summary>
        static void ShowsMessage(Scene s, string title)
        {
            Until(() => s.view.Box.Active);
            Assert.Equal(title, s.view.Box.TextTitle.text);
            UserInput.Tap("Box/OK");
        }

        /// <summary>
        /// The menu counts as ready once it is active and the scroller's first child holds at least
        /// ten children.
        /// </summary>
        static void MenuReady(Scene s)
        {
            Until(() => s.view.Menu.activeSelf && s.view.Main.scroller.transform.GetChild(0).childCount >= 10);
        }

        /// <summary>A tap through the pointer, two frames: the one-second tracks leave no time for the player's idle wait.</summary>
        static void Press(string path) { UnityEngine.EventSystems.PointerInput.Tap(UserInput.Find(path), () => EngineHost.Step()); }

        /// <summary>A tap on the first playlist's card scrolls it to the centre; a second tap opens it.</summary>
        static void OpenFirstAlbum()
        {
            Press(FirstCard);
            // The 40 frames between the taps give the scroll time to bring the card to the centre
            // before the second tap.
            EngineHost.Run(40);
            Press(FirstCard);
        }

        const string FirstCard = "Content/Card(Clone)";

        static void OpenUnlockPanel(Scene s)
        {
            OpenFirstAlbum();
            // The first card here is playlist 5001's, which is locked in these tests, so the
            // second tap opens the unlock panel instead of the player.
            Until(() => s.view.Unlock.gameObject.activeSelf);
        }

        [Fact]
        public void EmojiMusicTheHubOpensItsSceneOnTheMusicServerOfTheSettingFile()
        {
            // This test skips Load: the content is opened through ContentFromHub with its own id,
            // name and registration callback.
            UnityMain.Run(() =>
            {
                using (var server = MusicServer.StartForApp(EngineHost.ProjectRoot, Path.Combine(Application.persistentDataPath, "StreamingAssets")))
                {
                    Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
                    ContentFromHub.Open(PeldaNor.ContentType.EmojiMusic, 201, "emojimusic", EmojiMusicScenes.EntryScene, EmojiMusicScenes.Register);
                    // The record is built by hand only so MenuReady can be reused.
                    var s = new Scene { server = server, view = EmojiMusicScenes.Last };
                    MenuReady(s);
                    Assert.Contains("POST /auth/login", server.Received);
                }
            });
        }

        [Fact]
        public void StartLogsInFetchesPlaylistsMergesThemIntoSavedDataAndOpensTheMenu()
        {
            UnityMain.Run(() =>
            {
                // 4999 is missing from the server's answer and 5002 was unlocked an hour ago,
                // which lets the test check both pruning and a kept unlock.
                var s = Load(saved: Saved(("4999", "Gone #09", null), ("5002", "Dance Party #02", DateTime.UtcNow.AddHours(-1))));
                using (s.server)
                {
                    Until(() => s.view.Menu.activeSelf && s.Playlist("5002").tracks.Count == 3);
                    // After the merge, only the server's three playlists remain, in order 5001,
                    // 5002, 5003, with 4999 dropped and symerexIndex numbered 1 to 3.
                    Assert.Equal(new[] { "5001", "5002", "5003" }, s.Data.data.playlists.Select(p => p.tracklistID));
                    Assert.Equal(new[] { 1, 2, 3 }, s.Data.data.playlists.Select(p => p.symerexIndex));
                    Assert.True(s.Playlist("5002").IsUnlocked());
                    Assert.False(s.Playlist("5001").IsUnlocked());
                    Assert.Contains("POST /auth/login", s.server.Received);
                    // The playlist request may arrive after the menu opens, so the test waits for
                    // it before reading the file back.
                    Until(() => s.server.Received.Contains("GET /internal/users/42/playlists"));
                    // Reads the file the scene wrote under the same name Load uses, proving that
                    // the merged list was saved.
                    var file = TaltaZo.MyJSON.LoadInfoBytes<EmojiMusic_PersistentData>(s.SavePath + "data_42_GB_en");
                    Assert.Equal(3, file.playlists.Count);
                    Until(() => s.view.Main.scroller.transform.GetChild(0).childCount >= 10);
                }
            });
        }

        [Fact]
        public void StartWithTheServerStoppedShowsAnErrorAndClosesTheContentAndTheNextOpenShowsTheMenu()
        {
            UnityMain.Run(() =>
            {
                var s = Load(serverRunning: false);
                // With no server answers, the first-time error box appears and the menu never
                // opens.
                Until(() => s.view.Box.Active);
                Assert.Equal(ErrorMessages.TITLE_FIRST_TIME, s.view.Box.TextTitle.text);
                Assert.False(s.view.Menu.activeSelf);
                Assert.False(s.closed);
                UserInput.Tap("Box/OK");
                // The close request comes only from the OK tap, not from the error itself.
                Assert.True(s.closed);

                // The failed start's login retry belongs to the closed scene's copy: the next open logs in for itself.
                var again = Load();
                using (again.server) MenuReady(again);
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
                    OpenUnlockPanel(s);
                    // With the network off, a star unlock is answered with the connection message,
                    // and the balance and lock state are left for the checks below.
                    Application.internetReachability = NetworkReachability.NotReachable;
                    UserInput.Tap("Unlock/Stars");
                    ShowsMessage(s, ErrorMessages.TITLE_UNLOCK_CONNECTION);
                    Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;

                    s.stars = 19;
                    UserInput.Tap("Unlock/Stars");
                    // With 19 stars, one short of the cost of 20, only the panel's error text
                    // changes: no stars are taken and the playlist stays locked.
                    Assert.Equal(UnlockScreenController.ERROR_STARS, s.view.Unlock.text_Error.text);
                    Assert.Equal(19, s.stars);
                    Assert.False(s.Playlist("5001").IsUnlocked());

                    s.stars = 25;
                    UserInput.Tap("Unlock/Stars");
                    // 25 minus the cost of 20 leaves 5, and the success panel replaces the unlock
                    // panel.
                    Assert.Equal(5, s.stars);
                    Assert.True(s.Playlist("5001").IsUnlocked());
                    Assert.True(s.view.UnlockSuccess.activeSelf);
                    Assert.False(s.view.Unlock.gameObject.activeSelf);
                    // The unlock is also posted to the server, and the playlist's three tracks
                    // then load.
                    Until(() => s.server.Received.Contains("POST /internal/users/playlists") && s.Playlist("5001").tracks.Count == 3);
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
                    OpenUnlockPanel(s);
                    // Each attempt types the code into the panel's field and taps Enter.
                    Action<string> enter = code => { UserInput.Type("Unlock/Code", code); UserInput.Tap("Unlock/Enter"); };

                    enter("wrong-1");
                    ShowsMessage(s, ErrorMessages.TITLE_UNLOCK_INVALID);
                    Assert.Equal(UnlockScreenController.ERROR_CODE, s.view.Unlock.text_Error.text);

                    // This code is expected to unlock 5003, not 5001, even though 5001's panel is
                    // the one open.
                    enter("emcode-5003");
                    Until(() => s.Playlist("5003").IsUnlocked());
                    Assert.False(s.Playlist("5001").IsUnlocked());
                    UserInput.Tap("UnlockSuccess/Close");
                    OpenUnlockPanel(s);

                    // The same code in upper case is expected to be reported as used.
                    enter("EMCODE-5003");
                    ShowsMessage(s, ErrorMessages.TITLE_UNLOCK_USED);
                    enter("wrong-2");
                    ShowsMessage(s, ErrorMessages.TITLE_UNLOCK_INVALID);
                    enter("wrong-3");
                    ShowsMessage(s, ErrorMessages.TITLE_UNLOCK_INVALID);
                    // After the run of failed attempts, even a different code gets the
                    // too-many-attempts answer and 5002 stays locked.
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
                // The unlock time is set so that only three seconds of MAX_TIME remain.
                var s = Load(saved: Saved(("5001", "Happy Days #01", DateTime.UtcNow - Macros.MAX_TIME + TimeSpan.FromSeconds(3))));
                using (s.server)
                {
                    MenuReady(s);
                    var playlist = s.Playlist("5001");
                    Assert.True(playlist.IsUnlocked());
                    Press(FirstCard);
                    // The empty check guards int.Parse until the timer shows its first value.
                    Until(() => s.view.MenuTimer.text_seconds.text != "" && int.Parse(s.view.MenuTimer.text_seconds.text) <= 2);
                    Assert.Equal("00", s.view.MenuTimer.text_days.text);

                    // Both the data and the card must lock: the card at index 0 has its Animator
                    // "Unlocked" flag cleared, within a 10-second limit.
                    Until(() => !playlist.IsUnlocked() && !s.view.Main.GetComponentsInChildren<PlaylistCardElem>().Any(c => c.index == 0 && c.GetComponent<Animator>().GetBool("Unlocked")), 10);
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
                    OpenFirstAlbum();
                    var player = EmojiMusic_Player.instance;
                    // Opening an unlocked playlist's card starts playback and hides the menu.
                    Until(() => s.view.Player.activeSelf && player.IsPlaying());
                    Assert.False(s.view.Menu.activeSelf);
                    var first = s.Playlist("5001").tracks[0];
                    Until(() => first.IsAvailableOffline());
                    byte[] wav = File.ReadAllBytes(Path.Combine(MusicServer.DefaultDataFolder(EngineHost.ProjectRoot), "silence.wav"));
                    // Any read or decrypt exception counts as not ready yet. The cached file must
                    // decrypt to exactly the server's silence.wav, while its raw bytes must differ
                    // from it.
                    Until(() => { try { return EmojiMusic.AvoEx.AesEncryptor.Decrypt(File.ReadAllBytes(first.GetTrackLocalPath())).SequenceEqual(wav); } catch (Exception) { return false; } });
                    Assert.NotEqual(wav, File.ReadAllBytes(first.GetTrackLocalPath()));

                    EngineHost.Run(3);
                    Press("Player/Next");
                    // Next moves the store's index at once, before the new track plays.
                    Assert.Equal(1, s.Store.currentMusicIndex);
                    Until(() => player.IsPlaying() && s.Playlist("5001").tracks[1].IsAvailableOffline());

                    Application.internetReachability = NetworkReachability.NotReachable;
                    // Offline, Previous has to play track 0 from the encrypted cache.
                    Press("Player/Previous");
                    Assert.Equal(0, s.Store.currentMusicIndex);
                    Until(() => player.IsPlaying());
                    // No "temp" file is left in the music folder after playing from the cache.
                    Assert.False(File.Exists(Path.Combine(EmojiMusic_DataManager.musicFolder, "temp")));

                    Press("Player/Repeat");
                    Assert.True(player.IsRepeating());
                    Press("Player/PlayPause");
                    Assert.False(player.IsPlaying());
                    Press("Player/PlayPause");
                    Assert.True(player.IsPlaying());
                    // Repeating, the one-second track plays on past its end: the player stays on it.
                    EngineHost.Run(150);
                    Assert.Equal(0, s.Store.currentMusicIndex);

                    Press("Player/Previous");
                    // Previous from index 0 wraps to the last of the three tracks, 2, which was
                    // never cached, so offline it shows the offline message.
                    Assert.Equal(2, s.Store.currentMusicIndex);
                    ShowsMessage(s, ErrorMessages.TITLE_SONG_OFFLINE);

                    Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
                    // Back online, the test waits for the server logs to contain "userSkipped" and
                    // an "end_reason" field.
                    Until(() => s.server.Logs.Any(l => l.Contains("userSkipped")) && s.server.Logs.Any(l => l.Contains("\"end_reason\"")));
                }
            });
        }

        [Fact]
        public void APlayedPlaylistDownloadsAndPlaysOffline()
        {
            UnityMain.Run(() =>
            {
                var s = Load(saved: Saved(("5001", "Happy Days #01", DateTime.UtcNow)));
                using (s.server)
                {
                    MenuReady(s);
                    Until(() => s.Playlist("5001").tracks.Count == 3);
                    OpenFirstAlbum();
                    var player = EmojiMusic_Player.instance;
                    Until(() => s.view.Player.activeSelf && player.IsPlaying());
                    Press("Player/Download");
                    // The test waits until the playlist at index 0 reports offline and the server
                    // has seen at least four audio requests.
                    Until(() => s.Data.IsPlaylistOffline(0) && s.server.Received.Count(r => r.StartsWith("GET /audio/")) >= 4);
                    EngineHost.Run(10);

                    var errors = new List<string>();
                    // Any exception or "not an encrypted track" message logged during the offline
                    // part fails the test.
                    Application.LogCallback log = (text, stack, type) => { if (type == LogType.Exception || text.Contains("not an encrypted track")) errors.Add(text); };
                    Application.logMessageReceived += log;
                    Application.internetReachability = NetworkReachability.NotReachable;
                    Press("Player/Next");
                    Until(() => player.IsPlaying());
                    // Every one of the playlist's tracks must be cached once the download has
                    // finished.
                    Assert.True(s.Playlist("5001").tracks.All(t => t.IsAvailableOffline()));

                    // Back while the next cached track loads: its decrypted copy is gone, the load fails and the
                    // player drops the cached file (offline: an error message).
                    Press("Player/Next");
                    Press("Player/Back");
                    // Once the load fails, the current track no longer counts as available
                    // offline.
                    Until(() => !s.Playlist("5001").tracks[s.Store.currentMusicIndex].IsAvailableOffline());
                    Application.logMessageReceived -= log;
                    Assert.Empty(errors);
                }
            });
        }

        [Fact]
        public void SyncMergesUpdatesPrunesAndOrdersByCollectionNumber()
        {
            UnityMain.Run(() =>
            {
                // The saved 5003 is unlocked under an old name, and 4999 is absent from the answer
                // below.
                var data = Saved(("5003", "Old name #03", DateTime.UtcNow), ("4999", "Gone #09", null));
                var root = new EmojiMusic.COM.Playlists.RootObject { result = new EmojiMusic.COM.Playlists.Result { list = new EmojiMusic.COM.Playlists.PlaylistList() } };
                // The server lists 5003 before 5002, yet the result is ordered 5002, 5003 by the
                // number after "#" in the titles.
                foreach (var (id, title) in new[] { ("5003", "Sleepy Time #03"), ("5002", "Dance Party #02") })
                    root.result.list.hits.Add(new EmojiMusic.COM.Playlists.Hit { _id = id, playlist = new EmojiMusic.COM.Playlists.Playlist { id = int.Parse(id), title = title } });
                root.result.list.count = 2;
                data.AddPlaylists(root);
                Assert.Equal(new[] { "5002", "5003" }, data.playlists.Select(p => p.tracklistID));
                // The merge takes the server's new title for 5003 and keeps its unlock; 5002
                // arrives locked and 4999 is pruned.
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
                // Playlist "1" still has one minute of MAX_TIME left; playlist "2" ran out one
                // minute ago.
                var data = Saved(("1", "A #01", DateTime.UtcNow - Macros.MAX_TIME + TimeSpan.FromMinutes(1)), ("2", "B #02", DateTime.UtcNow - Macros.MAX_TIME - TimeSpan.FromMinutes(1)));
                string path = Path.Combine(Application.persistentDataPath, "data");
                TaltaZo.MyJSON.SaveInfoBytes(data, path);
                var back = TaltaZo.MyJSON.LoadInfoBytes<EmojiMusic_PersistentData>(path);
                Assert.True(back.playlists[0].IsUnlocked());
                Assert.False(back.playlists[1].IsUnlocked());
                // A playlist that was never given an unlock time counts as locked.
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
                    // Without any unlock or qrcode request, the code unlocks exactly one playlist
                    // and is recorded as used.
                    Until(() => s.Data.HasData() && s.Data.GetUnLockedPlaylists().Count == 1);
                    Assert.True(s.Data.IsQRCodeUsed("EMQR1001"));
                    Assert.DoesNotContain(s.server.Received, r => r.Contains("/internal/unlock") || r.Contains("/internal/qrcode"));
                }
                EngineHost.Reset();
                // This Load passes no saved data, yet the used code and the single unlock are
                // still expected after the reset.
                s = Load(qr: "EMQR1001");
                using (s.server)
                {
                    Until(() => s.view.Menu.activeSelf);
                    ShowsMessage(s, ErrorMessages.TITLE_UNLOCK_USED);
                    Assert.Single(s.Data.GetUnLockedPlaylists());
                }
            });
        }

        [Fact]
        public void AQrCodeTheServerKnowsOpensTheUnlockPanelOfItsPlaylistOnEachOpen()
        {
            UnityMain.Run(() =>
            {
                var errors = new List<string>();
                Application.LogCallback log = (text, stack, type) => { if (type == LogType.Exception) errors.Add(text); };
                Application.logMessageReceived += log;
                for (int open = 0; open < 3; open++)
                {
                    var s = Load(qr: "EMQR2003");
                    using (s.server)
                    {
                        // The test also waits for the name text, because the panel can be active
                        // before its name is filled in.
                        Until(() => s.view.Menu.activeSelf && s.view.Unlock.gameObject.activeSelf && s.view.Unlock.text_Name.text != "");
                        // The code is looked up with the context's country and language, "GB_en".
                        Assert.Contains("GET /internal/qrcode/EMQR2003/GB_en", s.server.Received);
                        Assert.Equal("Happy Days #01", s.view.Unlock.text_Name.text);
                        Assert.Equal(s.Playlist("5001"), s.Store.currentPlaylist);
                        // Closing the menu ends each open, so the next iteration's Load starts a
                        // new scene.
                        UserInput.Tap("Menu/Close");
                    }
                }
                Application.logMessageReceived -= log;
                // None of the three opens may log an exception.
                Assert.Empty(errors);
            });
        }
    }
}
