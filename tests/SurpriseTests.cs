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
                // The scene or service a test opened has come up, as the navigator reports it.
                MKDispatcher.Instance.Dispatch(new MKFinishedOpeningScene());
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

        static void Dispatch(IFluxAction action) { MKDispatcher.Instance.Dispatch(action); }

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
        public void CollectionComesFromServerAndDatabaseAndShowsAFamilyAndAnItem()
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

                    var sea = store.SurpriseInfo.families[1];
                    Dispatch(new MK_SUP_SELECT_FAMILY { SurpriseFamily = sea });
                    Assert.Same(sea, store.CurrentFamily);

                    var fish = store.SurpriseInfo.AllItemList[4];
                    Dispatch(new MK_SUP_VIEW_ITEM { SupSelectedItem = new SupSelectedItem { Item = fish } });
                    Assert.Equal(Flux.SurpriseryColletionState.VIEW_ITEM, store.CollectionState);
                    Assert.Same(fish, store.CurrentItem.Item);

                    // While an item is open, another family cannot be picked.
                    Dispatch(new MK_SUP_SELECT_FAMILY { SurpriseFamily = store.SurpriseInfo.families[0] });
                    Assert.Same(sea, store.CurrentFamily);

                    Dispatch(new MK_SUP_CLOSE_ITEM());
                    Assert.Null(store.CurrentItem);
                    Assert.Equal(Flux.SurpriseryColletionState.VIEW_COLLECTION, store.CollectionState);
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

                    machine.ButtonClick();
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
                    machine.ButtonClick();
                    RunUntil(() => store.SupItem != null);

                    int daily = store.SupItem.id;
                    Assert.Contains(server.Received, r => r.StartsWith("UNLOCK_SURPRISE"));
                    Assert.True(store.SurpriseInfo.AllItemList[daily].unlocked);
                    Assert.Contains(daily, DBManager.Instance.GetSurprises(child));
                }
            });
        }
    
        /// <summary>A printed QR code as a camera sees it: the code's picture in Color32 pixels.</summary>
        static Color32[] QRImage(string text, out int width, out int height)
        {
            var writer = new ZXing.BarcodeWriterPixelData { Format = ZXing.BarcodeFormat.QR_CODE, Options = new ZXing.Common.EncodingOptions { Width = 160, Height = 160, Margin = 2 } };
            var data = writer.Write(text);
            width = data.Width;
            height = data.Height;
            var pixels = new Color32[width * height];
            for (int i = 0; i < pixels.Length; i++)
                pixels[i] = new Color32(data.Pixels[i * 4 + 2], data.Pixels[i * 4 + 1], data.Pixels[i * 4], data.Pixels[i * 4 + 3]);
            return pixels;
        }

        /// <summary>The QR service's scene: the scanner with its camera image, the interface over it.</summary>
        static QRServiceInterface QRService(List<string> scanned)
        {
            new GameObject("Main Camera", typeof(Camera)) { tag = "MainCamera" };
            var holder = new GameObject("Screenlock");
            holder.SetActive(false);
            holder.AddComponent<ScreenlockHelper>();
            AssetSingleton<ScreenlockHelper>.Prefab = holder;

            var info = ScriptableObject.CreateInstance<AppServiceInfo>();
            info.ServiceContext = new QRServiceContext(() => { }, code => scanned.Add(code), ScreenOrientation.Portrait);
            var navigation = AppNavigationStore.Instance;
            if (MKDispatcher.Instance.GetStore(navigation.FluxStoreID) != navigation) MKDispatcher.Instance.RegisterStore(navigation);
            Dispatch(new MK_OPEN_APP_SERVICE { Service = info });

            var root = new GameObject("QRService");
            root.SetActive(false);
            var image = new GameObject("Cam", typeof(RectTransform)).AddComponent<UnityEngine.UI.RawImage>();
            image.gameObject.AddComponent<UnityEngine.UI.AspectRatioFitter>();
            image.transform.SetParent(root.transform, false);
            var scanner = root.AddComponent<PeldaNor.QRScanner>();
            scanner.CamImage = image;
            var service = root.AddComponent<QRServiceInterface>();
            PeldaNorPlayer.StartScenes.Set(service, "_Scanner", scanner);
            service.CrossairAnimator = root.AddComponent<Animator>();
            service.ErrorBox = new GameObject("ErrorBox");
            service.ErrorBoxText = service.ErrorBox.AddComponent<UnityEngine.UI.Text>();
            service.BlockPanel = new GameObject("Block");
            root.SetActive(true);
            EngineHost.Step();
            return service;
        }

        /// <summary>Holds the code up to the camera: the scanner's reader decodes the frame and the scanner reports the text.</summary>
        static void Scan(QRServiceInterface service, string code)
        {
            int width, height;
            var frame = QRImage(code, out width, out height);
            var reader = new ZXing.BarcodeReader { AutoRotate = true };
            reader.Options.TryHarder = true;
            var result = reader.Decode(frame, width, height);
            Assert.NotNull(result);
            service.GetComponent<PeldaNor.QRScanner>().OnCodeScanned(result.Text);
        }

        [Fact]
        public void ValidQRCodeUnlocksItsSurpriseThroughTheMachineAndAUsedOneIsRefused()
        {
            UnityMain.Run(() =>
            {
                var recorder = new RecordingStore();
                using (var server = StartServer())
                {
                    CachePictures();
                    var store = StartStoreWithCatalog();
                    Register(server, "qr@mail.example");
                    // Every catalog reply asks for the daily surprise again; the child scans once they and the
                    // daily (reply and picture) are in and nothing more is asked for a second, as on a device.
                    int asked = -1;
                    var quiet = DateTime.Now;
                    RunUntil(() =>
                    {
                        int n = server.Received.Count(r => r.StartsWith("GET_SURPRISERYCATALOG") || r.StartsWith("DAILY_SUP"));
                        if (n != asked) { asked = n; quiet = DateTime.Now; }
                        return store.SIUpToDate && store.SurpriseInfo != null && store.DailyInfo != null && DateTime.Now - quiet > TimeSpan.FromSeconds(1);
                    });
                    MKDispatcher.Instance.RegisterStore(recorder);
                    var service = QRService(new List<string>());

                    Scan(service, "SUP3");
                    RunUntil(() => recorder.seen.OfType<MkOpenSupMachine>().Any());
                    Assert.Equal(3, store.ItemToUnlock);
                    Assert.Equal(Flux.SurpriseryRenderState.COLLECTION, store.RenderState);
                    Assert.Equal(SurpriseryStore.SurpriseUnlockSource.QRCode, store.CurrentUnlockSource);
                    string dayCode = "SUP3" + DateTime.Now.Year + DateTime.Now.Month + DateTime.Now.Day;
                    Assert.Equal(dayCode, store.CodeToUnlock);

                    // The same code again: the server has it as used (480) and the scanner says so.
                    Scan(service, "SUP3");
                    RunUntil(() => PeldaNorPlayer.StartScenes.ShownMessageBox() != null);
                    Assert.Equal("This code has already been used.", MessageBox.Instance.TextMessage.text);
                    Assert.Equal(2, server.Received.Count(r => r.StartsWith("VALIDATE_QR")));
                    PeldaNorPlayer.StartScenes.PressOk(MessageBox.Instance);

                    var machine = Machine();
                    machine.ButtonClick();
                    RunUntil(() => store.SupItem != null);
                    Assert.True(store.SurpriseInfo.AllItemList[3].unlocked);
                    Assert.Contains(server.Received, r => r.StartsWith("UNLOCK_SURPRISE"));
                    Assert.True(store.UsedQRCodes.ContainsKey(dayCode));

                    // Once unlocked, the code is refused on the device without asking the server.
                    EngineHost.RunUntil(() => PeldaNorPlayer.StartScenes.ShownMessageBox() == null, 200);
                    Scan(service, "SUP3");
                    RunUntil(() => PeldaNorPlayer.StartScenes.ShownMessageBox() != null);
                    Assert.Equal("This code has already been used.", MessageBox.Instance.TextMessage.text);
                    Assert.Equal(2, server.Received.Count(r => r.StartsWith("VALIDATE_QR")));
                    PeldaNorPlayer.StartScenes.PressOk(MessageBox.Instance);

                    // A code the server does not know is an error, not an unlock.
                    InternetChecker.Instance.Start();
                    RunUntil(() => InternetChecker.Instance.HasInternet);
                    EngineHost.RunUntil(() => PeldaNorPlayer.StartScenes.ShownMessageBox() == null, 200);
                    Scan(service, "NOT-A-SURPRISE");
                    RunUntil(() => PeldaNorPlayer.StartScenes.ShownMessageBox() != null);
                    Assert.Equal("Something went wrong. Please try again.", MessageBox.Instance.TextMessage.text);
                    Assert.Equal(1, recorder.seen.OfType<MkOpenSupMachine>().Count());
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

                    // A code registered by external content is kept with its time.
                    Dispatch(new RegisterExternalQR { UnlockCode = "EXT1" });
                    Assert.Contains("EXT1,", DBManager.Instance.GetSetting(key, ""));
                }

                Assert.Equal(new[] { "1", "3" }, new UnlockedSurpriseListParser().Parse("{\"result\":{\"unlockedSurprise\":[\"1\",\"3\"]}}").unlockedSurprise);
                Assert.Null(new UnlockedSurpriseListParser().Parse(""));
                Assert.Null(new SurpriseParser().Parse("{\"result\":{\"timestamp\":1}}"));
                Assert.Equal("7", new DailyInfoParser().Parse("{\"result\":{\"id\":\"7\",\"title\":\"Moon\"}}").id);
            });
        }

        static Sprite Picture(string name)
        {
            var sprite = Sprite.Create(new Texture2D(8, 8), new Rect(0, 0, 8, 8), new Vector2(0.5f, 0.5f));
            sprite.name = name;
            return sprite;
        }

        /// <summary>
        /// The memory game's handler as the mini-games scene holds it: its game prefab (the game's
        /// store on an inactive object until the game starts), card pictures and cell sizes per level.
        /// </summary>
        static MemGameHandler MemoryHandler()
        {
            new GameObject("Main Camera", typeof(Camera)) { tag = "MainCamera" };
            var prefabs = new GameObject("Prefabs");
            prefabs.SetActive(false);
            var game = new GameObject("MemGame");
            game.transform.SetParent(prefabs.transform, false);
            var asset = game.AddComponent<StoryPlayer.MemoryGame.MemGameAsset>();
            var storeObject = new GameObject("Store");
            storeObject.transform.SetParent(game.transform, false);
            storeObject.SetActive(false);
            asset.Store = storeObject.AddComponent<StoryPlayer.MemoryGame.MemGameStore>();
            asset.Store.GameCanvas = storeObject.AddComponent<Canvas>();
            asset.Store.OnGameStarted = new UnityEngine.Events.UnityEvent();
            asset.Store.OnGameEnded = new UnityEngine.Events.UnityEvent();
            asset.Store.OnUnlockSuccess = new StoryPlayer.MyBoolEvent();

            var handler = new GameObject("MemGameHandler").AddComponent<MemGameHandler>();
            handler.GamePrefab = asset;
            handler.CardImages = Enumerable.Range(0, 7).Select(i => Picture("card" + i)).ToList();
            handler.PowerUpBackSprite = new List<Sprite> { Picture("power") };
            handler.CellSizesPerLevel = Enumerable.Range(0, 5).Select(i => new Vector2(2 - i * 0.2f, 2 - i * 0.2f)).ToArray();
            return handler;
        }

        /// <summary>
        /// The guest of a new install: the guest user and child are made once per process, so they
        /// are made again (their progress is read from this test's data folder).
        /// </summary>
        static ChildProgress NewGuestProgress()
        {
            typeof(User).GetField("m_Default", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
            typeof(Child).GetField("m_Default", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
            return UserManagerStore.Instance.CurrentChild.CurrentProgress;
        }

        /// <summary>Plays a memory round: 'm' a matched pair, 'f' a wrong pair, as the board reports them.</summary>
        static void Play(string moves)
        {
            foreach (char move in moves)
            {
                if (move == 'm') StoryPlayer.SPDispatcher.Instance.Dispatch(new StoryPlayer.MemoryGame.MEM_UNLOCKED_CARD());
                else StoryPlayer.SPDispatcher.Instance.Dispatch(new StoryPlayer.MemoryGame.MEM_UNLOCK_FAILED());
                EngineHost.Step();
            }
        }

        [Fact]
        public void SurpriseMemoryGameRunsARoundAndTheMeterGivesStars()
        {
            UnityMain.Run(() =>
            {
                PeldaNorPlayer.StartScenes.Register();
                var progress = NewGuestProgress();
                var surprise = progress.RegisterSurprise(3);
                var handler = MemoryHandler();
                int finished = 0, meterChanges = 0;
                handler.Initalize(new PlaySurpriseryGameParameters { SurpriseProgress = surprise, MiniGameType = SurpriseryMiniGameType.Memory },
                    Picture("surprise"), () => finished++, () => meterChanges++);

                // Level 0: three pairs of cards plus the surprise's own picture.
                var store = handler.GetComponentInChildren<StoryPlayer.MemoryGame.MemGameStore>(true);
                Assert.Equal(4, store.NumCards);
                Assert.Equal("surprise", store.CardImages.Last().name);
                Assert.Equal(new Vector2(2, 2), store.CellSize);

                handler.StartGame();
                Assert.Equal(StoryPlayer.MiniGameState.Playing, store.GameState);
                // A match is worth 100/3 = 33 points, a miss takes 20.
                Play("mf");
                Assert.Equal(13, handler.StarMeter);
                Play("mmm");
                Assert.Equal(StoryPlayer.MiniGameState.Closed, store.GameState);
                Assert.Equal(1, finished);
                Assert.Equal(5, meterChanges);
                Assert.Equal(100, handler.StarMeter);
                Assert.Equal(3, handler.StarsGained);
                Assert.Equal(3, surprise.UnlockedStars);
                Assert.Equal(1, progress.MemoryPlayedGames);

                // Moves after the end change nothing.
                Play("m");
                Assert.Equal(1, finished);
                Assert.Equal(5, meterChanges);
            });
        }

        [Theory]
        [InlineData("mffmffmffm", 33, 1)]
        [InlineData("mffmfmfm", 59, 2)]
        public void MemoryMeterThresholdsGiveOneOrTwoStarsAndOnlyNewStarsCount(string moves, int meter, int stars)
        {
            UnityMain.Run(() =>
            {
                PeldaNorPlayer.StartScenes.Register();
                var surprise = NewGuestProgress().RegisterSurprise(4);
                var handler = MemoryHandler();
                handler.Initalize(new PlaySurpriseryGameParameters { SurpriseProgress = surprise }, Picture("surprise"), null, null);
                handler.StartGame();
                Play(moves);
                Assert.Equal(meter, handler.StarMeter);
                Assert.Equal(stars, handler.StarsGained);

                // A second round as good as the first earns no more stars for this surprise.
                UnityEngine.Object.Destroy(handler.gameObject);
                EngineHost.Step();
                var again = MemoryHandler();
                again.Initalize(new PlaySurpriseryGameParameters { SurpriseProgress = surprise }, Picture("surprise"), null, null);
                again.StartGame();
                Play(moves);
                Assert.Equal(0, again.StarsGained);
                Assert.Equal(stars, surprise.UnlockedStars);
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
                    tabs.First(t => t.Family.title == "Sea").Click();
                    EngineHost.Step();
                    Assert.Equal("Sea", store.CurrentFamily.title);
                    Assert.Equal("Sea", collection.TabManager.ActiveButton.Family.title);
                    Shown(collection, 4).GetComponent<Button>().onClick.Invoke();
                    Assert.Null(store.CurrentItem);

                    tabs.First(t => t.Family.title == "Sky").Click();
                    EngineHost.Step();
                    Shown(collection, 2).GetComponent<Button>().onClick.Invoke();
                    Assert.Equal(2, store.CurrentItem.Item.id);
                    RunFor(1.2f);
                    Assert.True(collection.SurpriseItemView.Active);
                    Assert.True(collection.SurpriseItemView.PlayButtons[0].gameObject.activeSelf);

                    Dispatch(new MK_SUP_CLOSE_ITEM());
                    Assert.Null(store.CurrentItem);
                }
            });
        }

        [Fact]
        public void TheAppOpensTheCollectionAndTheMachineThroughTheContentManager()
        {
            UnityMain.Run(() =>
            {
                // The app starts to the hub, then its server answers (on the port of its links file, a copy).
                int port;
                var probe = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
                probe.Start();
                port = ((System.Net.IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
                string links = Path.Combine(EngineHost.ProjectRoot, "001_PeldaNor", "StreamingAssets", "ServerLinks.txt");
                string folder = Path.Combine(Application.persistentDataPath, "StreamingAssets");
                string bundles = Path.Combine(folder, MKConstants.AssetBundlesFolder, AssetBundles.Utility.GetPlatformName());
                Directory.CreateDirectory(bundles);
                File.Copy(Path.Combine(EngineHost.ProjectRoot, "001_PeldaNor", "StreamingAssets", MKConstants.AssetBundlesFolder, "Android", "surprisery"), Path.Combine(bundles, "surprisery"));
                File.WriteAllLines(Path.Combine(folder, "ServerLinks.txt"), File.ReadAllLines(links).Select(l => l.StartsWith("BASE_URL ") ? "BASE_URL http://127.0.0.1:" + port : l));
                Application.streamingAssetsPath = folder;
                PeldaNorPlayer.StartScenes.Register();
                PeldaNorPlayer.SurpriseryScenes.Register();
                DBManager.Instance.AddSetting("AcceptedARWarning", true);
                UnityEngine.SceneManagement.SceneManager.LoadScene(MKConstants.BootstrapSceneName);
                Func<string, bool> shown = scene => UnityEngine.SceneManagement.SceneManager.GetActiveScene().name == scene && !AppNavigationStore.Instance.IsTransitioning;
                Assert.True(EngineHost.RunUntil(() => shown(PeldaNorPlayer.StartScenes.HubScene), 3000));
                using (var server = new LoopbackServer(links, LoopbackServer.DefaultDataFolder(EngineHost.ProjectRoot)))
                {
                    server.Start(port);
                    RunUntil(() => InternetChecker.Instance.HasInternet);
                    CachePictures();

                    ContentManager.OpenSurprisery();
                    RunUntil(() => shown(MKConstants.SurpriseryScene) && SurpriseryStore.Instance.SIUpToDate);
                    var collection = UnityEngine.Object.FindObjectOfType<CollectionRenderer>();
                    EngineHost.Step();
                    Assert.Equal(2, collection.TabManager.Container.GetComponentsInChildren<TabButton>().Length);
                    Assert.Contains(server.Received, r => r.StartsWith("GET_SURPRISERYCATALOG"));

                    ContentManager.OpenMachine();
                    RunUntil(() => shown(MKConstants.MachineScene));
                    Assert.Equal(Flux.SurpriseryRenderState.MACHINE, SurpriseryStore.Instance.RenderState);
                    Assert.NotNull(UnityEngine.Object.FindObjectOfType<MachineRenderer>());
                }
            });
        }
}
}
