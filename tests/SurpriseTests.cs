using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using FluxUnity;
using PeldaNor;
using PeldaNor.Cache;
using PeldaNorServer;
using StoryPlayer.EnhancedUI.EnhancedScroller;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
    public class SurpriseTests : IDisposable
    {
        /// <summary>The singleton's fields as the tests before these left them, put back after each test.</summary>
        static Dictionary<FieldInfo, object> saved;

        public void Dispose()
        {
            UnityMain.Run(() =>
            {
                // A test's recording store listens no longer than its test.
                var recorder = MKDispatcher.Instance.GetStore(902);
                if (recorder != null) MKDispatcher.Instance.UnregisterStore(recorder);
                if (saved != null) foreach (var f in saved) f.Key.SetValue(SurpriseryStore.Instance, f.Value);
            }, fresh: false);
        }

        class RecordingStore : IFluxStore
        {
            public readonly List<IFluxAction> seen = new List<IFluxAction>();
            public int FluxStoreID { get { return 902; } }
            public IFluxDispatcher Dispatcher { get { return MKDispatcher.Instance; } }
            public void OnDispatch(IFluxAction action) { seen.Add(action); }
            public void RegisterObserver(IFluxStoreObserver o) { }
            public void UnregisterObserver(IFluxStoreObserver o) { }
        }

        static LoopbackServer StartServer()
        {
            string links = Path.Combine(EngineHost.ProjectRoot, "001_PeldaNor", "StreamingAssets", "ServerLinks.txt");
            var server = new LoopbackServer(links, LoopbackServer.DefaultDataFolder(EngineHost.ProjectRoot));
            server.Start();
            string folder = Path.Combine(Application.persistentDataPath, "StreamingAssets");
            Directory.CreateDirectory(folder);
            File.WriteAllLines(Path.Combine(folder, "ServerLinks.txt"), File.ReadAllLines(links).Select(l => l.StartsWith("BASE_URL ") ? "BASE_URL " + server.BaseUrl : l));
            Application.streamingAssetsPath = folder;
            // The prefabs the app's singletons are made from (language manager, message box).
            PeldaNorPlayer.StartScenes.Register();
            return server;
        }

        /// <summary>Steps frames (real HTTP answers take wall-clock time) until done.</summary>
        static void RunUntil(Func<bool> done, int seconds = 15)
        {
            var until = DateTime.Now.AddSeconds(seconds);
            while (!done())
            {
                Assert.True(DateTime.Now < until, "timed out");
                EngineHost.Step();
                Thread.Sleep(1);
            }
        }

        /// <summary>Runs the frames of the given game time.</summary>
        static void RunFor(float seconds)
        {
            float end = Time.time + seconds;
            while (Time.time < end) EngineHost.Step();
        }

        /// <summary>
        /// The surprise pictures the device has seen before, as the resource cache holds them
        /// (the server stand-in serves no pictures).
        /// </summary>
        static void CachePictures()
        {
            var catalog = SimpleJSON.JSON.Parse(File.ReadAllText(Path.Combine(LoopbackServer.DefaultDataFolder(EngineHost.ProjectRoot), "surprises.json")));
            var png = new Texture2D(4, 4).EncodeToPNG();
            foreach (SimpleJSON.JSONNode item in catalog["result"]["surprises_detail"].Children)
            {
                foreach (var url in new[] { item["image"].Value, item["imageDetail"].Value })
                {
                    string file = Path.Combine(Application.persistentDataPath, "picture" + item["id"].AsInt + Path.GetFileName(url));
                    File.WriteAllBytes(file, png);
                    DBManager.Instance.AddCachedFile(new CachedFile { Url = url, Filename = file, ResourceType = (int)MKExternal.ResourceType.TEXTURE, SizeOnDisk = png.Length });
                }
            }
        }

        /// <summary>
        /// The store as a new start of the app has it: the singleton lives for the whole test run, so
        /// its state is cleared, it is registered again and initialised against this test's data.
        /// </summary>
        static SurpriseryStore StartStore()
        {
            var store = SurpriseryStore.Instance;
            // Nothing is in flight at a start: requests an earlier start of the store sent (made
            // just now, it asked for the catalog already) end with the objects that carry them.
            if (CacheManager.HasInstance) UnityEngine.Object.DestroyImmediate(CacheManager.Instance.gameObject);
            if (CoroutineHelper.HasInstance) UnityEngine.Object.DestroyImmediate(CoroutineHelper.Instance.gameObject);
            bool first = saved == null;
            if (first) saved = new Dictionary<FieldInfo, object>();
            for (var t = typeof(SurpriseryStore); t != typeof(object); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.DeclaredOnly))
                    if (f.FieldType != typeof(Thread))
                    {
                        if (first) saved[f] = f.GetValue(store);
                        f.SetValue(store, null);
                    }
            if (MKDispatcher.Instance.GetStore(store.FluxStoreID) != store) MKDispatcher.Instance.RegisterStore(store);
            store.Initialize();
            return store;
        }

        static SurpriseryStore StartStoreWithCatalog()
        {
            var store = StartStore();
            RunUntil(() => store.SIUpToDate && store.SurpriseInfo != null);
            return store;
        }

        /// <summary>A tap on the object, for one whose path is not unique (a tab, a cell).</summary>
        static void Tap(Component c) { UnityEngine.EventSystems.PointerInput.Tap(c.gameObject, PeldaNorPlayer.UserInput.Frame); }

        static MachineRenderer Machine()
        {
            var machine = PeldaNorPlayer.SurpriseryScenes.Machine();
            EngineHost.Step();
            return machine;
        }

        static void Register(LoopbackServer server, string email)
        {
            var body = "{\"pincode\": \"1234\",\"avatar\": {\"name\": \"Ana\" },\"password\": \"" + ServiceManager.ToMD5Hash("pw") +
                "\",\"gender\": \"F\",\"terms_conds\": [],\"email\": \"" + email + "\",\"child_avatars\": [{\"name\": \"Leo\" }],\"country\": \"526151\",\"date_of_birth\": 500000000}";
            var request = new SvRegister("en-US", body);
            bool done = false;
            ServiceManager.Instance.StartCoroutine(Wait(ServiceManager.Instance.GetService(request), () => done = true));
            RunUntil(() => done);
            bool loggedIn = false;
            ServiceManager.Instance.StartCoroutine(Wait(ServiceManager.Instance.Login(email, ServiceManager.ToMD5Hash("pw")), () => loggedIn = true));
            RunUntil(() => loggedIn);
            Assert.False(UserManagerStore.Instance.CurrentUser.IsGuest);
        }

        static System.Collections.IEnumerator Wait(System.Collections.IEnumerator routine, Action end)
        {
            while (routine.MoveNext()) yield return routine.Current;
            end();
        }

        [Fact]
        public void CollectionComesFromServerAndDatabase()
        {
            UnityMain.Run(() =>
            {
                using (var server = StartServer())
                {
                    // A guest (child -1) unlocked the blue moon on this device before.
                    DBManager.Instance.AddSurprise(-1, 2);
                    DBManager.Instance.FlushRequests();
                    var store = StartStoreWithCatalog();

                    Assert.Contains(server.Received, r => r.StartsWith("GET_SURPRISERYCATALOG"));
                    Assert.Equal(new[] { "Sky", "Sea" }, store.SurpriseInfo.families.Select(f => f.title));
                    Assert.True(store.SurpriseInfo.AllItemList[2].unlocked);
                    Assert.False(store.SurpriseInfo.AllItemList[1].unlocked);
                    Assert.Equal("Sky", store.FamilyWithMostUnlockedItems.title);
                    // The catalog is kept for the next start without network.
                    Assert.NotNull(DBManager.Instance.GetSupCatalog(UserManagerStore.Instance.CurrentUser.CountryID));
                }
            });
        }

        [Fact]
        public void GuestGetsOneDailySurpriseADayFromTheMachine()
        {
            UnityMain.Run(() =>
            {
                var recorder = new RecordingStore();
                using (var server = StartServer())
                {
                    CachePictures();
                    var store = StartStoreWithCatalog();
                    MKDispatcher.Instance.RegisterStore(recorder);
                    RunUntil(() => store.DailyInfo != null && store.DailyInfo.texture != null);
                    Assert.True(store.IsDailySurpriseAvailable());
                    int daily = int.Parse(store.DailyInfo.id);

                    var machine = Machine();
                    Assert.True(machine.MachineView.activeSelf);
                    Assert.NotNull(machine.SupSprite.sprite);

                    PeldaNorPlayer.UserInput.Tap("Button");
                    RunFor(5.2f);

                    var item = store.SurpriseInfo.AllItemList[daily];
                    Assert.True(item.unlocked);
                    Assert.Same(item, store.SupItem);
                    Assert.Equal(Flux.SurpriseryColletionState.VIEW_UNLOCKED, store.CollectionState);
                    Assert.Contains(daily, DBManager.Instance.GetSurprises(-1));
                    Assert.Equal(DateTime.Now.DayOfYear.ToString(), DBManager.Instance.GetSetting("last_daily_sup_unlock", ""));
                    Assert.False(store.IsDailySurpriseAvailable());
                    // A guest's surprise is unlocked on the device only; the machine then shows the collection.
                    Assert.DoesNotContain(server.Received, r => r.StartsWith("UNLOCK_SURPRISE"));
                    Assert.Equal(MKConstants.SurpriseryScene, recorder.seen.OfType<MKOpenContentScene>().Single().SceneName);

                    // The next start on the same day offers none.
                    StartStoreWithCatalog();
                    RunUntil(() => store.DailyUnlocked);
                    Assert.Null(store.DailyInfo);
                    Assert.False(store.IsDailySurpriseAvailable());
                }
            });
        }

        [Fact]
        public void MachineUnlocksARegisteredChildsSurpriseThroughTheServer()
        {
            UnityMain.Run(() =>
            {
                using (var server = StartServer())
                {
                    CachePictures();
                    var store = StartStoreWithCatalog();
                    Register(server, "mia@mail.example");
                    RunUntil(() => store.SIUpToDate && store.SurpriseInfo != null && store.DailyInfo != null && store.DailyInfo.texture != null);
                    Assert.Contains(server.Received, r => r.StartsWith("DAILY_SUP user-"));
                    int child = UserManagerStore.Instance.CurrentChild.ChildID;

                    var machine = Machine();
                    PeldaNorPlayer.UserInput.Tap("Button");
                    RunUntil(() => store.SupItem != null);

                    int daily = store.SupItem.id;
                    Assert.Contains(server.Received, r => r.StartsWith("UNLOCK_SURPRISE"));
                    Assert.True(store.SurpriseInfo.AllItemList[daily].unlocked);
                    Assert.Contains(daily, DBManager.Instance.GetSurprises(child));
                    // The family's count (the collection's tab order) holds the unlock.
                    Assert.Equal(1, store.SurpriseInfo.AllItemList[daily].Family.unlockedCount);
                }
            });
        }
    
        /// <summary>A printed QR code, as the picture file the camera is shown.</summary>
        static string QRImage(string text)
        {
            var writer = new ZXing.BarcodeWriterPixelData { Format = ZXing.BarcodeFormat.QR_CODE, Options = new ZXing.Common.EncodingOptions { Width = 160, Height = 160, Margin = 2 } };
            var data = writer.Write("http://qr.example/" + text);
            var pixels = new Color32[data.Width * data.Height];
            for (int i = 0; i < pixels.Length; i++)
                pixels[i] = new Color32(data.Pixels[i * 4 + 2], data.Pixels[i * 4 + 1], data.Pixels[i * 4], data.Pixels[i * 4 + 3]);
            var texture = new Texture2D(data.Width, data.Height);
            texture.SetPixels32(pixels);
            string file = Path.Combine(Application.persistentDataPath, text + ".png");
            File.WriteAllBytes(file, texture.EncodeToPNG());
            return file;
        }

        /// <summary>
        /// The app started to its hub as the player starts it, with the surprise bundles; its server then answers
        /// (on the port of its links file, a copy), as the first session's start runs offline.
        /// </summary>
        static LoopbackServer StartAppThenServer()
        {
            var probe = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
            probe.Start();
            int port = ((System.Net.IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            string links = Path.Combine(EngineHost.ProjectRoot, "001_PeldaNor", "StreamingAssets", "ServerLinks.txt");
            string folder = Path.Combine(Application.persistentDataPath, "StreamingAssets");
            string bundles = Path.Combine(folder, MKConstants.AssetBundlesFolder, AssetBundles.Utility.GetPlatformName());
            Directory.CreateDirectory(bundles);
            foreach (var bundle in new[] { "surprisery", "minigames", "bubblezor" })
                File.Copy(Path.Combine(EngineHost.ProjectRoot, "001_PeldaNor", "StreamingAssets", MKConstants.AssetBundlesFolder, "Android", bundle), Path.Combine(bundles, bundle));
            File.WriteAllLines(Path.Combine(folder, "ServerLinks.txt"), File.ReadAllLines(links).Select(l => l.StartsWith("BASE_URL ") ? "BASE_URL http://127.0.0.1:" + port : l));
            Application.streamingAssetsPath = folder;
            PeldaNorPlayer.StartScenes.Register();
            PeldaNorPlayer.SurpriseryScenes.Register();
            PeldaNorPlayer.MinigamesScenes.Register();
            PeldaNorPlayer.BubblezorScenes.Register();
            DBManager.Instance.AddSetting("AcceptedARWarning", true);
            UnityEngine.SceneManagement.SceneManager.LoadScene(MKConstants.BootstrapSceneName);
            Assert.True(EngineHost.RunUntil(() => UnityEngine.SceneManagement.SceneManager.GetActiveScene().name == PeldaNorPlayer.StartScenes.HubScene && !AppNavigationStore.Instance.IsTransitioning, 3000));
            var server = new LoopbackServer(links, LoopbackServer.DefaultDataFolder(EngineHost.ProjectRoot));
            server.Start(port);
            RunUntil(() => InternetChecker.Instance.HasInternet && HubNavigatorStore.Instance.Islands != null);
            PeldaNorPlayer.StartScenes.FinishCameraIntro();
            Assert.True(EngineHost.RunUntil(() => HubNavigatorStore.IntroAlreadySeen, 600));
            PeldaNorPlayer.UserInput.Idle();
            CachePictures();
            return server;
        }

        /// <summary>Shows the code to the camera until the reader has done with it.</summary>
        static void Show(string code, Func<bool> done)
        {
            PeldaNorPlayer.UserInput.Camera(QRImage(code));
            RunUntil(done);
            PeldaNorPlayer.UserInput.Idle();
        }

        [Fact]
        public void QRCodeUnlocksASurpriseThroughTheMachineItsBubblezorOpensAndAUsedOrUnknownCodeIsRefused()
        {
            UnityMain.Run(() =>
            {
                using (var server = StartAppThenServer())
                {
                    PeldaNorPlayer.UserInput.Tap("Hub Canvas/Level 1/Back Layer/SurpriseryButton");
                    var store = SurpriseryStore.Instance;
                    RunUntil(() => store.SIUpToDate);
                    PeldaNorPlayer.UserInput.Tap("Collection/QRButton");
                    Assert.True(PeldaNorPlayer.UserInput.Find("Collection/QRCode/Reader/Cam").activeInHierarchy);

                    // The guest's known code opens the machine with its surprise; the machine's button unlocks it.
                    Show("SUP3", () => store.RenderState == Flux.SurpriseryRenderState.MACHINE);
                    Assert.Equal(MKConstants.MachineScene, UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
                    Assert.Equal(SurpriseryStore.SurpriseUnlockSource.QRCode, store.CurrentUnlockSource);
                    PeldaNorPlayer.UserInput.Tap("Button");
                    RunUntil(() => UnityEngine.SceneManagement.SceneManager.GetActiveScene().name == MKConstants.SurpriseryScene);
                    Assert.True(store.SurpriseInfo.AllItemList[3].unlocked);
                    Assert.Contains(3, DBManager.Instance.GetSurprises(-1));

                    // The collection shows the new surprise, whose Bubblezor game opens with it (the country's catalog lists
                    // Bubblezor, content 8, as the server's should) and leaves by its back button.
                    RunUntil(() => store.CurrentItem != null && UnityEngine.Object.FindObjectOfType<SurpriseItemView>().Active);
                    var items = CatalogStore.Catalog.CatalogItems;
                    items.Add(new CatalogContent(92, "Bubblezor", "Bubblezor", null, null, null, null, null, 3, 8, null, false));
                    ContentManager.Instance.RefreshContentInfoAvailability(items);
                    PeldaNorPlayer.UserInput.Tap("Collection/ItemView/GameButtons/Play Bubblezor");
                    Assert.Equal(3, UnityEngine.Object.FindObjectOfType<BubblezorStore>().SurpriseItem.id);
                    PeldaNorPlayer.UserInput.Tap("Bubblezor/Canvas/Back Button");
                    Assert.Equal(MKConstants.SurpriseryScene, UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);

                    // A tap beside the surprise closes it. The same code again is used on this device today; an unknown
                    // code is an error.
                    RunUntil(() => store.CurrentItem != null && UnityEngine.Object.FindObjectOfType<SurpriseItemView>().Active);
                    PeldaNorPlayer.UserInput.Tap("Collection/ItemView/Block");
                    Assert.Null(store.CurrentItem);
                    PeldaNorPlayer.UserInput.Tap("Collection/QRButton");
                    Show("SUP3", () => PeldaNorPlayer.StartScenes.ShownMessageBox() != null);
                    Assert.Equal("This code has already been used.", MessageBox.Instance.TextMessage.text);
                    PeldaNorPlayer.UserInput.Tap("MessageBox(Clone)/Box/OK");
                    Show("NOTASURPRISE", () => PeldaNorPlayer.StartScenes.ShownMessageBox() != null);
                    Assert.Equal("Something went wrong. Please try again.", MessageBox.Instance.TextMessage.text);
                    Assert.Equal(2, server.Received.Count(r => r.StartsWith("VALIDATE_QR")));

                    // A content's own code (Bubblezor's) is kept with its time and opens that content.
                    PeldaNorPlayer.UserInput.Tap("MessageBox(Clone)/Box/OK");
                    Show("BUBBLES", () => UnityEngine.Object.FindObjectOfType<BubblezorStore>() != null);
                    Assert.Contains("BUBBLES,", DBManager.Instance.GetSetting("guest_qr_list" + UserManagerStore.Instance.CurrentChild.ChildID, ""));
                }
            });
        }

        /// <summary>Opens the blue moon from the collection and plays memory: 'm' a pair found, 'f' a wrong pair, with the board's cards.</summary>
        static void PlayMemory(string moves)
        {
            var moon = UnityEngine.Object.FindObjectsOfType<SurpriseCellItem>().First(i => i.TestID == 2);
            PeldaNorPlayer.UserInput.Tap(PeldaNorPlayer.UserInput.PathOf(moon.transform));
            PeldaNorPlayer.UserInput.Tap("Collection/ItemView/GameButtons/Play Memory");
            Assert.Equal(PeldaNorPlayer.MinigamesScenes.SceneName, UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
            var board = UnityEngine.Object.FindObjectOfType<StoryPlayer.MemoryGame.MemBoardRenderer>();
            RunUntil(() => board.Ready);
            // The moves given, then every pair left found.
            var cards = UnityEngine.Object.FindObjectsOfType<StoryPlayer.MemoryGame.MemCard>().Where(c => c.gameObject.activeInHierarchy).ToList();
            foreach (char move in moves.PadRight(moves.Length + (cards.Count / 2 - moves.Count(m => m == 'm')), 'm'))
            {
                var down = cards.Where(c => c.IsFaceDown).ToList();
                var pair = new[] { down[0], down.First(c => c != down[0] && (c.ID == down[0].ID) == (move == 'm')) };
                foreach (var card in pair)
                    PeldaNorPlayer.UserInput.Tap(PeldaNorPlayer.UserInput.PathOf(card.transform));
                RunUntil(() => pair.All(c => move == 'm' ? c.IsMatched : c.IsFaceDown));
                PeldaNorPlayer.UserInput.Idle();
            }
            RunUntil(() => UnityEngine.SceneManagement.SceneManager.GetActiveScene().name == MKConstants.SurpriseryScene && SurpriseryStore.Instance.SIUpToDate);
            PeldaNorPlayer.UserInput.Idle();
        }

        [Theory]
        [InlineData("", 3)]
        [InlineData("mmffff", 2)]
        public void MemoryGameOpensFromAnUnlockedSurpriseAndItsMeterGivesStarsOnlyOnce(string moves, int stars)
        {
            UnityMain.Run(() =>
            {
                // A guest of a new install (made once per process, so made again) unlocked the blue moon before.
                typeof(User).GetField("m_Default", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
                typeof(Child).GetField("m_Default", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
                DBManager.Instance.AddSurprise(-1, 2);
                using (StartAppThenServer())
                {
                    // The country's catalog lists the mini-games content (9), as the server's catalog should.
                    var items = CatalogStore.Catalog.CatalogItems;
                    items.Add(new CatalogContent(91, "Minigames", "Minigames", null, null, null, null, null, 3, 9, null, false));
                    ContentManager.Instance.RefreshContentInfoAvailability(items);
                    PeldaNorPlayer.UserInput.Tap("Hub Canvas/Level 1/Back Layer/SurpriseryButton");
                    RunUntil(() => SurpriseryStore.Instance.SIUpToDate);

                    // Level 0: three pairs and the surprise's own. A match is worth 100/3 = 33 points (the meter ends at 66
                    // or more), a miss takes 20 (the meter stays in 0..100): 42 and 71 points give 2 and 3 stars.
                    PlayMemory(moves);
                    var progress = UserManagerStore.Instance.CurrentChild.CurrentProgress;
                    Assert.Equal(stars, progress.GetSurpriseProgress(2).UnlockedStars);
                    Assert.Equal(1, progress.MemoryPlayedGames);

                    // The next round (level 1: five pairs) without a miss: the surprise has three stars, not more.
                    PeldaNorPlayer.UserInput.Tap("Collection/ItemView/Block");
                    PlayMemory("");
                    Assert.Equal(3, progress.GetSurpriseProgress(2).UnlockedStars);
                    Assert.Equal(2, progress.MemoryPlayedGames);
                }
            });
        }

        [Fact]
        public void UsedCodesExpireAfterADayAndBadRepliesParseToNothing()
        {
            UnityMain.Run(() =>
            {
                using (StartServer())
                {
                    string key = "guest_qr_list" + UserManagerStore.Instance.CurrentChild.ChildID;
                    DBManager.Instance.AddSetting(key, "OLD," + DateTime.Now.AddHours(-25).Ticks + ";NEW," + DateTime.Now.AddHours(-23).Ticks + ";");
                    var store = StartStoreWithCatalog();
                    Assert.Equal(new[] { "NEW" }, store.UsedQRCodes.Keys);
                }

                Assert.Equal(new[] { "1", "3" }, new UnlockedSurpriseListParser().Parse("{\"result\":{\"unlockedSurprise\":[\"1\",\"3\"]}}").unlockedSurprise);
                Assert.Null(new UnlockedSurpriseListParser().Parse(""));
                Assert.Null(new SurpriseParser().Parse("{\"result\":{\"timestamp\":1}}"));
                Assert.Equal("7", new DailyInfoParser().Parse("{\"result\":{\"id\":\"7\",\"title\":\"Moon\"}}").id);
            });
        }

        /// <summary>The collection scene as the surprise content loads it.</summary>
        static CollectionRenderer Collection()
        {
            var collection = PeldaNorPlayer.SurpriseryScenes.Collection();
            EngineHost.Step();
            return collection;
        }

        static SurpriseCellItem Shown(CollectionRenderer collection, int id)
        {
            return collection.Scroller.GetComponentsInChildren<SurpriseCellItem>().FirstOrDefault(i => i.TestID == id && i.gameObject.activeInHierarchy);
        }

        [Fact]
        public void CollectionScreenShowsFamiliesPicksOneAndOpensAnUnlockedItem()
        {
            UnityMain.Run(() =>
            {
                using (StartServer())
                {
                    // Online from the start, so the catalog is not asked for again while the screen shows.
                    InternetChecker.Instance.Start();
                    RunUntil(() => InternetChecker.Instance.HasInternet);
                    CachePictures();
                    DBManager.Instance.AddSurprise(-1, 2);
                    DBManager.Instance.FlushRequests();
                    var store = StartStoreWithCatalog();
                    var collection = Collection();

                    // The family with the most unlocked surprises shows first, the unlocked one first.
                    var tabs = collection.TabManager.Container.GetComponentsInChildren<TabButton>();
                    Assert.Equal(2, tabs.Length);
                    Assert.Equal("Sky", collection.TabManager.ActiveButton.Family.title);
                    Assert.Equal(new[] { 2, 3, 1 }, store.SurpriseInfo.families[0].ItemList.Select(i => i.id));
                    Assert.NotNull(Shown(collection, 1));

                    // Picking the sea tab shows its surprise; a locked one does not open.
                    Tap(tabs.First(t => t.Family.title == "Sea"));
                    Assert.Equal("Sea", store.CurrentFamily.title);
                    Assert.Equal("Sea", collection.TabManager.ActiveButton.Family.title);
                    Tap(Shown(collection, 4));
                    Assert.Null(store.CurrentItem);

                    Tap(tabs.First(t => t.Family.title == "Sky"));
                    Tap(Shown(collection, 2));
                    Assert.Equal(2, store.CurrentItem.Item.id);
                    Assert.Equal(Flux.SurpriseryColletionState.VIEW_ITEM, store.CollectionState);
                    RunFor(1.2f);
                    Assert.True(collection.SurpriseItemView.Active);
                    Assert.True(collection.SurpriseItemView.PlayButtons[0].gameObject.activeSelf);

                    // While an item is open, another family cannot be picked.
                    Tap(tabs.First(t => t.Family.title == "Sea"));
                    Assert.Equal("Sky", store.CurrentFamily.title);

                    PeldaNorPlayer.UserInput.Tap("Collection/ItemView/Block");
                    Assert.Null(store.CurrentItem);
                    Assert.Equal(Flux.SurpriseryColletionState.VIEW_COLLECTION, store.CollectionState);
                }
            });
        }
}
}
