/*
 * Runs the whole app end to end around the video service: StartApp boots through the bootstrap
 * scene to the hub, starts a loopback server on a free port written into a copied links file, and
 * waits until the app reports internet. Each fact then opens the service either from a playlist
 * through AppServiceManager or from the hub's video island, drives the player in real time with
 * PlayUntil, and checks the store's events, the saved progress on disk and the return to the hub.
 * The server is disposed at the end of each fact, which also resets the streaming assets path.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using FluxUnity;
using MKExternal;
using PeldaNor;
using PeldaNor.Services.Video;
using PeldaNorPlayer;
using PeldaNorServer;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
    public class VideoTests
    {
        /// <summary>The app's server stand-in for one test; disposing it stops it.</summary>
        class TestServer : LoopbackServer, IDisposable
        {
            public TestServer(string links, string data) : base(links, data) { }
            /// <summary>
            /// Undoes StartApp's redirection of the streaming assets path as well as stopping the
            /// server, so the next fact starts from the default path.
            /// </summary>
            void IDisposable.Dispose() { Stop(); Application.streamingAssetsPath = null; }
        }

        /// <summary>
        /// Starts the app through Bootstrap to the hub with the video scene registered, then the
        /// app's server (on the port of the app's links file, a copy), so that the app goes online.
        /// </summary>
        static IDisposable StartApp()
        {
            // Binding to port 0 lets the system pick a free port; the listener is stopped at once
            // and only the number is kept for the server started later.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            string links = Path.Combine(EngineHost.ProjectRoot, "001_PeldaNor", "StreamingAssets", "ServerLinks.txt");
            string folder = Path.Combine(Application.persistentDataPath, "StreamingAssets");
            // Gives the copied streaming assets folder an asset bundle folder for the current
            // platform.
            Directory.CreateDirectory(Path.Combine(folder, MKConstants.AssetBundlesFolder, AssetBundles.Utility.GetPlatformName()));
            File.WriteAllLines(Path.Combine(folder, "ServerLinks.txt"), File.ReadAllLines(links).Select(l => l.StartsWith("BASE_URL ") ? "BASE_URL http://127.0.0.1:" + port : l));
            Application.streamingAssetsPath = folder;

            StartScenes.Register();
            VideoScenes.Register();
            // Stores the AR warning as already accepted before the bootstrap scene loads.
            DBManager.Instance.AddSetting("AcceptedARWarning", true);
            SceneManager.LoadScene(MKConstants.BootstrapSceneName);
            // Boots up to 3000 frames until the hub is active and no navigation is in progress.
            Assert.True(EngineHost.RunUntil(InHub, 3000));

            // The server reads the project's unmodified links file and the default data folder
            // under the project root.
            var server = new TestServer(links, LoopbackServer.DefaultDataFolder(EngineHost.ProjectRoot));
            server.Start(port);
            // The server starts only after the hub is reached, and the app then needs real time to
            // find it online.
            Assert.True(PlayUntil(() => InternetChecker.Instance.HasInternet, 10000));
            return server;
        }

        static bool InHub()
        {
            return SceneManager.GetActiveScene().name == StartScenes.HubScene && !AppNavigationStore.Instance.IsTransitioning;
        }

        /// <summary>The hub's video island (the sixth), tapped once the hub has the server's catalog.</summary>
        static VideoStore OpenVideoIsland()
        {
            TapIsland(6);
            return WaitForService();
        }

        /// <summary>The hub's island at that place, tapped once the hub has the server's catalog.</summary>
        static void TapIsland(int place)
        {
            // The hub must have its islands from the server's catalog before it can be navigated.
            Assert.True(PlayUntil(() => HubNavigatorStore.Instance.Islands != null));
            StartScenes.FinishCameraIntro();
            // After the camera intro is finished, frames run until the hub records the intro as
            // seen, so the taps below are not swallowed by it.
            Assert.True(EngineHost.RunUntil(() => HubNavigatorStore.IntroAlreadySeen, 600));
            UserInput.Idle();
            // Taps "Next" once per place before tapping that place's island; place 6 means six
            // taps.
            for (int i = 0; i < place; i++) UserInput.Tap("Next");
            UserInput.Tap("Island Place " + place + "/Placeholder/Island(Clone)");
        }

        /// <summary>The onExit the hub gives a playlist it opens (a video item's, HubNavigatorStore); the content's Close, Exit or end calls it.</summary>
        static void BackToHub()
        {
            MKDispatcher.Instance.Dispatch(new MKOpenHub());
        }

        /// <summary>Runs frames until the service scene's store has read its context.</summary>
        static VideoStore WaitForService()
        {
            // The scene alone is not enough: the store must exist and the transition must be over,
            // then three more frames let the store read its context.
            Assert.True(EngineHost.RunUntil(() => SceneManager.GetActiveScene().name == VideoScenes.SceneName && VideoStore.InstanceExists
                && !AppNavigationStore.Instance.IsTransitioning, 600));
            EngineHost.Run(3);
            return VideoStore.Instance;
        }

        /// <summary>Steps frames while real time passes (the player plays in real time) until the condition holds.</summary>
        static bool PlayUntil(Func<bool> condition, int maxMs = 15000)
        {
            // Uses wall-clock time rather than frame counts, sleeping 2 ms between frames, and
            // checks the condition once more after the time runs out.
            var start = DateTime.Now;
            while ((DateTime.Now - start).TotalMilliseconds < maxMs)
            {
                if (condition()) return true;
                EngineHost.Step();
                Thread.Sleep(2);
            }
            return condition();
        }

        /// <summary>
        /// Records every event the store passes to it, in order.
        /// </summary>
        class Observer : IFluxStoreObserver
        {
            public readonly List<IFluxEvent> Events = new List<IFluxEvent>();
            public void Refresh(IFluxEvent e) { Events.Add(e); }
        }

        /// <summary>The events the store emits from now on.</summary>
        static List<IFluxEvent> Observe(VideoStore store)
        {
            var observer = new Observer();
            store.RegisterObserver(observer);
            return observer.Events;
        }

        static void Tap(Button button)
        {
            PointerInput.Tap(button.gameObject, UserInput.Frame);
        }

        static T Find<T>(string path) where T : Component
        {
            // Paths are looked up under the VideoStore's object; a wrong path makes transform.Find
            // return null and GetComponent then throws.
            return UnityEngine.Object.FindObjectOfType<VideoStore>().transform.Find(path).GetComponent<T>();
        }

        static MediaPlayerCtrl Player { get { return UnityEngine.Object.FindObjectOfType<MediaPlayerCtrl>(); } }

        static int Stars { get { return UserManagerStore.Instance.CurrentChild.CurrentProgress.CurrentStarCount; } }

        static string Link(string id, int lengthMs)
        {
            string link = "videos/" + id + ".m3u8";
            // Registers the video's length in milliseconds under its link for the player;
            // Link("s1", 300) gives "videos/s1.m3u8" lasting 300 ms.
            MediaPlayerCtrl.Media[link] = lengthMs;
            return link;
        }

        static List<ExternalVideoItem> Playlist(int lengthMs, params string[] ids)
        {
            // Each id becomes an item titled "Video " plus the id, with a link from Link, all of
            // the same length.
            return ids.Select(id => new ExternalVideoItem(id, "Video " + id, Link(id, lengthMs), false, true, false)).ToList();
        }

        /// <summary>A video island whose categories are empty.</summary>
        static VideoCatalog Catalog(int categories, out CatalogContainer island)
        {
            // Item 1 is the island container; each category c gets id c * 1000 and the name
            // VideoScenes.Categories[c - 1], so categories may not exceed that list's length.
            var items = new StringBuilder("{\"id\":1,\"itemType\":200,\"containerType\":10,\"englishTitle\":\"Videos\",\"title\":\"Videos\"}");
            var structure = new StringBuilder("{\"id\":1,\"referenceList\":[");
            for (int c = 1; c <= categories; c++)
            {
                items.Append(",{\"id\":" + c * 1000 + ",\"itemType\":200,\"containerType\":30,\"englishTitle\":\"" + VideoScenes.Categories[c - 1] + "\",\"title\":\"\"}");
                // With two categories the structure reads
                // {"id":1,"referenceList":[{"id":1000,"referenceList":[]},{"id":2000,"referenceList":[]}]}.
                structure.Append((c > 1 ? "," : "") + "{\"id\":" + c * 1000 + ",\"referenceList\":[]}");
            }
            structure.Append("]}");
            var catalog = new Catalog("{\"result\":{\"timestamp\":1,\"catalogitems\":[" + items + "],\"catalogstructure\":[" + structure + "]}}", null);
            // The island handed back is the catalog's first item, the container with id 1.
            island = (CatalogContainer)catalog.CatalogItems[0];
            return new VideoCatalog(catalog);
        }

        [Fact]
        public void FinishingAVideoGrantsTheStarAndTheLastOneClosesToTheHub()
        {
            UnityMain.Run(() =>
            {
                using var app = StartApp();
                int stars = Stars;
                // A single 300 ms video plays to its end almost at once.
                AppServiceManager.OpenVideoServiceWithName(Playlist(300, "s1"), "Cartoons", false, BackToHub);
                var store = WaitForService();
                Assert.Equal(VideoOpeningContext.SERVICE, store.CurrentContext);

                // Observing starts only after the store has read its context, so only later events
                // are collected.
                var events = Observe(store);

                Assert.True(PlayUntil(() => Stars == stars + 1));
                var finished = events.OfType<VideoFinishedEvent>().Single();
                Assert.Equal("s1", finished.VideoId);
                // The star follows a video watched to at least 80 percent; finishing the only
                // video of the playlist then returns to the hub.
                Assert.True(finished.TotalWatched >= 0.8f);
                Assert.True(PlayUntil(InHub));
                Assert.Equal("s1", events.OfType<VideoPlayerClosedEvent>().Single().VideoId);
            });
        }

        [Fact]
        public void TheCatalogListsItsCategoriesAndChannelsAndAVideoPlaysFromItsSavedPosition()
        {
            UnityMain.Run(() =>
            {
                using var app = StartApp();
                // Video 1002 was watched to about half as a playlist and closed there.
                float saved = WatchAndClose("1002", 0.5f);
                var store = OpenVideoIsland();
                Assert.Equal(VideoOpeningContext.CATALOG, store.CurrentContext);

                // One cell per category, named as the catalog names them; a tap lists its channels
                // with their videos.
                var categories = Find<Transform>("Canvas/Main Menu/Categories");
                // The category cells appear within 100 frames, six of them, in the catalog's
                // order.
                Assert.True(EngineHost.RunUntil(() => categories.childCount == 6, 100));
                Assert.Equal(VideoScenes.Categories, categories.Cast<Transform>().Select(c => c.name));
                Tap(categories.GetChild(0).GetComponent<Button>());
                var rows = Find<Transform>("Canvas/Main Menu/Channels").GetComponentsInChildren<NewVideoChannelCellRenderer>();
                // The first category has one channel, and its row holds the videos 1001 and 1002.
                Assert.Equal(new[] { "Cartoons Channel" }, rows.Select(r => r.Item.EnglishTitle));
                var tiles = rows[0].Content.GetComponentsInChildren<NewVideoItemCellRenderer>();
                Assert.Equal(new[] { 1001, 1002 }, tiles.Select(t => t.Item.ID));

                // Selecting the channel lists its videos in the video carousel (nothing in the code selects a channel row; its tap is empty).
                rows[0].SetSelected(true);
                Assert.Same(rows[0].Item, store.SelectedChannel);
                Assert.Equal(2, Find<VideoItemsRenderer>("Canvas/Video Carousel").GetNumberOfCells(null));

                // The second video plays from the position saved for it.
                Tap(tiles[1].GetComponentInParent<Button>());
                Assert.True(PlayUntil(() => Find<VideoSeekBarRenderer>("Canvas/Player UI/Timeline/Seek Bar").GetVideoIsReady()));
                // Unlike playlist links, catalog videos are played from the server's files path.
                Assert.EndsWith("/files/videos/1002.m3u8", Player.m_strFileName);
                // The start must be at the saved position or at most 0.1 past it, since real time
                // passes while the player gets ready.
                Assert.InRange(Player.GetSeekBarValue(), saved, saved + 0.1f);
                Assert.True(Find<VideoRenderer>("Player").IsPlaying);

                // The player's stop button brings the catalog back; its exit button leaves to the hub.
                PointerInput.Tap(Find<Transform>("Canvas/Player UI/Controls/Stop").gameObject, EngineHost.Step);
                Assert.True(PlayUntil(() => Find<Transform>("Canvas/Main Menu").gameObject.activeInHierarchy, 5000));
                PointerInput.Tap(Find<Transform>("Canvas/Exit").gameObject, EngineHost.Step);
                Assert.True(PlayUntil(InHub));
            });
        }

        [Fact]
        public void BackFromACategoryClearsItsChannelsSoASecondCategoryListsAndPlaysItsOwn()
        {
            UnityMain.Run(() =>
            {
                using var app = StartApp();
                OpenVideoIsland();
                var categories = Find<Transform>("Canvas/Main Menu/Categories");
                Assert.True(EngineHost.RunUntil(() => categories.childCount == 6, 100));
                // Cartoons is opened, closed with Back, then Music is opened; only Music's channel
                // must be listed.
                UserInput.Tap("Categories/Cartoons");
                UserInput.Tap("Main Menu/Back");
                UserInput.Tap("Categories/Music");
                var rows = Find<Transform>("Canvas/Main Menu/Channels").GetComponentsInChildren<NewVideoChannelCellRenderer>();
                Assert.Equal(new[] { "Music Channel" }, rows.Select(r => r.Item.EnglishTitle));
                UserInput.Tap("Content/Video Tile(Clone)");
                // The tile belongs to Music's channel, so video 1011 plays.
                Assert.True(PlayUntil(() => Player.m_strFileName.EndsWith("/files/videos/1011.m3u8")));
            });
        }

        /// <summary>Plays the video alone as a playlist (4 s long) to the given position, closes it and returns the position saved.</summary>
        static float WatchAndClose(string id, float position)
        {
            // Four seconds is long enough for the position to be reached before the video ends by
            // itself.
            AppServiceManager.OpenVideoServiceWithName(Playlist(4000, id), "Cartoons", false, BackToHub);
            WaitForService();
            Assert.True(PlayUntil(() => Player.GetSeekBarValue() >= position));
            Tap(Find<Button>("Canvas/Close"));
            Assert.True(PlayUntil(InHub));
            // The saved position is read from disk, as written when closing to the hub.
            return SavedProgress().GetProgress(id).SeekTime;
        }

        static VideoContentDatabase SavedProgress()
        {
            // A fresh database on the user manager's storage folder reads what the app wrote, not
            // the app's own copy in memory.
            var database = new VideoContentDatabase(StoragePathProvider.GetStorageDirectoryPath(ContentType.UserManager));
            database.LoadOrCreateDatabase();
            return database;
        }

        [Fact]
        public void APlaylistStartsAtItsFirstVideoAndClosingKeepsTheProgressAndReturnsToTheHub()
        {
            UnityMain.Run(() =>
            {
                using var app = StartApp();
                AppServiceManager.OpenVideoServiceWithName(Playlist(5000, "p1", "p2", "p3"), "Cartoons", false, BackToHub);
                WaitForService();
                var seekBar = Find<VideoSeekBarRenderer>("Canvas/Player UI/Timeline/Seek Bar");
                Assert.True(PlayUntil(() => seekBar.GetVideoIsReady()));
                Assert.Equal("videos/p1.m3u8", Player.m_strFileName);
                // At the first video of three there is no previous one, but there is a next one.
                Assert.False(Find<Transform>("Canvas/Player UI/Controls/Previous").gameObject.activeSelf);
                Assert.True(Find<Transform>("Canvas/Player UI/Controls/Next").gameObject.activeSelf);

                Assert.True(PlayUntil(() => Player.GetSeekBarValue() > 0.1f));
                Tap(Find<Button>("Canvas/Close"));
                Assert.True(PlayUntil(InHub));
                var progress = SavedProgress().GetProgress("p1");
                // SeekTime is compared with seek bar fractions, while WatchedTime is bounded by
                // 400 and 4500, below the video's length of 5000.
                Assert.InRange(progress.SeekTime, 0.05f, 0.9f);
                Assert.InRange(progress.WatchedTime, 400, 4500);

                // Watching it again adds the watched time and keeps the last position.
                float seek = progress.SeekTime, watched = progress.WatchedTime;
                AppServiceManager.OpenVideoServiceWithName(Playlist(5000, "p1"), "Cartoons", false, BackToHub);
                WaitForService();
                // Playing again goes beyond the saved position, so the new save must be later and
                // the watched time must grow by the new watching only.
                Assert.True(PlayUntil(() => Player.GetSeekBarValue() > seek + 0.1f));
                Tap(Find<Button>("Canvas/Close"));
                Assert.True(PlayUntil(InHub));
                progress = SavedProgress().GetProgress("p1");
                Assert.True(progress.SeekTime > seek + 0.1f);
                Assert.InRange(progress.WatchedTime - watched, 400, 4500);
            });
        }

        [Fact]
        public void TheHubsThematicChannelOpensItsVideosAsAPlaylistWhoseProgressIsSaved()
        {
            UnityMain.Run(() =>
            {
                using var app = StartApp();
                // The channel's island opens the hub's second level; a tap on its first video plays the channel from it.
                TapIsland(19);
                Assert.Equal(HubNavigationLevel.Second, HubNavigatorStore.Instance.CurrentNavLevel);
                UserInput.Tap("Items/Container/Item 0");
                var store = WaitForService();
                Assert.Equal(VideoOpeningContext.SERVICE, store.CurrentContext);
                Assert.True(PlayUntil(() => Player.GetSeekBarValue() >= 0.3f));
                Assert.EndsWith("/files/videos/1011.m3u8", Player.m_strFileName);
                UserInput.Tap("Canvas/Close");
                Assert.True(PlayUntil(InHub));
                // The position saved for the channel's video must match the at least 0.3 reached
                // before closing.
                Assert.InRange(SavedProgress().GetProgress("1011").SeekTime, 0.3f, 0.9f);
                // Coming back keeps the hub at the level the channel was opened from.
                Assert.Equal(HubNavigationLevel.Second, HubNavigatorStore.Instance.CurrentNavLevel);
            });
        }

        [Fact]
        public void ACatalogWithoutSixCategoriesOrAnEmptyPlaylistGoesBackToTheHub()
        {
            UnityMain.Run(() =>
            {
                using var app = StartApp();
                CatalogContainer island;
                // A video island with only five categories opens the service scene, which then
                // returns to the hub.
                AppServiceManager.OpenVideoService(Catalog(5, out island), island, BackToHub);
                Assert.True(EngineHost.RunUntil(() => SceneManager.GetActiveScene().name == VideoScenes.SceneName, 600));
                Assert.True(PlayUntil(InHub));

                // An empty playlist does the same.
                AppServiceManager.OpenVideoService(new List<ExternalVideoItem>(), false, BackToHub);
                Assert.True(EngineHost.RunUntil(() => SceneManager.GetActiveScene().name == VideoScenes.SceneName, 600));
                Assert.True(PlayUntil(InHub));
            });
        }

        [Fact]
        public void AVideoThatCannotBeOpenedIsSkippedAndALoneOneClosesTheService()
        {
            UnityMain.Run(() =>
            {
                using var app = StartApp();
                var videos = Playlist(5000, "e2");
                // The first item's link has no length registered, so the player cannot open it.
                videos.Insert(0, new ExternalVideoItem("e1", "Video e1", "videos/missing.m3u8", false, true, false));
                AppServiceManager.OpenVideoServiceWithName(videos, "Cartoons", false, BackToHub);
                WaitForService();
                Assert.True(PlayUntil(() => Find<VideoSeekBarRenderer>("Canvas/Player UI/Timeline/Seek Bar").GetVideoIsReady()));
                // The unopenable first video is skipped and the second one plays.
                Assert.Equal("videos/e2.m3u8", Player.m_strFileName);
                Tap(Find<Button>("Canvas/Close"));
                Assert.True(PlayUntil(InHub));

                // A playlist of only the unopenable video leaves the service and returns to the
                // hub.
                AppServiceManager.OpenVideoService(new List<ExternalVideoItem> { videos[0] }, false, BackToHub);
                WaitForService();
                Assert.True(PlayUntil(InHub));
            });
        }

        [Fact]
        public void AVideoWatchedUnderEightyPercentGivesNoStarAndTheNextOnePlays()
        {
            UnityMain.Run(() =>
            {
                using var app = StartApp();
                int stars = Stars;
                AppServiceManager.OpenVideoServiceWithName(Playlist(3000, "u1", "u2"), "Cartoons", false, BackToHub);
                var events = Observe(WaitForService());
                var seekBar = Find<VideoSeekBarRenderer>("Canvas/Player UI/Timeline/Seek Bar");
                Assert.True(PlayUntil(() => seekBar.GetVideoIsReady()));

                // The child drags the seek bar near the end.
                UserInput.Drag("Timeline/Seek Bar", 960, 540, 1016, 540);
                Assert.True(PlayUntil(() => Player.m_strFileName == "videos/u2.m3u8" && Player.GetDuration() > 0));
                // The finished event reports under 80 percent watched, no reward event follows,
                // and the star count is unchanged.
                Assert.True(events.OfType<VideoFinishedEvent>().Single().TotalWatched < 0.8f);
                Assert.Empty(events.OfType<VideoRewardedEvent>());
                Assert.Equal(stars, Stars);
            });
        }

        [Fact]
        public void AFinishedPositionInTheCatalogStartsTheVideoOver()
        {
            UnityMain.Run(() =>
            {
                using var app = StartApp();
                // Video 1001 was watched to nearly its end as a playlist.
                Assert.True(WatchAndClose("1001", 0.96f) >= 0.95f);
                var store = OpenVideoIsland();
                var events = Observe(store);
                var categories = Find<Transform>("Canvas/Main Menu/Categories");
                Assert.True(EngineHost.RunUntil(() => categories.childCount == 6, 100));
                Tap(categories.GetChild(0).GetComponent<Button>());
                var tiles = Find<Transform>("Canvas/Main Menu/Channels").GetComponentsInChildren<NewVideoItemCellRenderer>();
                Tap(tiles.First(t => t.Item.ID == 1001).GetComponentInParent<Button>());
                Assert.True(PlayUntil(() => events.OfType<VideoPlayerReadyEvent>().Any()));
                // The ready event reports a seek time of 0, so the video starts over rather than
                // resuming near its end.
                Assert.Equal(0f, events.OfType<VideoPlayerReadyEvent>().Single().SeekTime);
                Assert.True(Player.GetSeekBarValue() < 0.5f);
            });
        }
    }
}
