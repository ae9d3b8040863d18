/*
 * Drives the hub end to end through the Unity engine host. StartHub boots from the bootstrap scene
 * with chosen empty bundles installed and a server-links file whose base URL points either at a
 * loopback server or at an unused local port. Each test then taps, drags or calls the external
 * interface and asserts on the navigator, navigation, onboarding and progress stores. Content
 * scenes are registered as stubs that only append their name to the opened list, so tests can
 * check which scenes loaded and in what order. BackToTheHub waits for a transition to end before
 * it closes content. RunUntil and StepUntil step frames against wall-clock time wherever a server
 * or a decoder thread answers outside the frame loop.
 */
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading;
using FluxUnity;
using PeldaNor;
using PeldaNor.NewContent;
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
    public class HubTests
    {
        /// <summary>
        /// Names of the stub scenes in the order they were loaded; xUnit makes a new class instance
        /// per test, so each test starts with an empty list.
        /// </summary>
        readonly List<string> opened = new List<string>();
        /// <summary>
        /// Set by a test that starts a loopback server before it calls StartHub; left null, the
        /// base URL becomes port 1 on the local machine, where the offline test expects no server
        /// to answer.
        /// </summary>
        string baseUrl;

        /// <summary>
        /// Starts the app through Bootstrap to the hub with the given content bundles installed,
        /// and lets the hub camera's intro finish. Content scenes only record that they opened.
        /// </summary>
        HubNavigatorStore StartHub(params string[] bundles)
        {
            StartScenes.Register();
            // Everything is written under persistentDataPath and that folder only becomes
            // streamingAssetsPath once the files are in place, so the app reads this copy and not
            // the project's own.
            string streaming = Path.Combine(Application.persistentDataPath, "StreamingAssets");
            string folder = Path.Combine(streaming, MKConstants.AssetBundlesFolder, AssetBundles.Utility.GetPlatformName());
            Directory.CreateDirectory(folder);
            // Copies the project's links file line by line, replacing only the line that starts
            // with "BASE_URL ".
            File.WriteAllLines(Path.Combine(streaming, "ServerLinks.txt"), File.ReadAllLines(Path.Combine(EngineHost.ProjectRoot, "001_PeldaNor", "StreamingAssets", "ServerLinks.txt"))
                .Select(l => l.StartsWith("BASE_URL ") ? "BASE_URL " + (baseUrl ?? "http://127.0.0.1:1") : l));
            // Each requested bundle is an empty zip archive; the offline test shows that a missing
            // bundle means the content is treated as not installed, so only the file's presence
            // matters here.
            foreach (var bundle in bundles)
                ZipFile.Open(Path.Combine(folder, bundle), ZipArchiveMode.Create).Dispose();
            // The app's own bundles (the avatar frame) come with it.
            File.Copy(Path.Combine(EngineHost.ProjectRoot, "001_PeldaNor", "StreamingAssets", MKConstants.AssetBundlesFolder, "Android", "avatarframeprefab"), Path.Combine(folder, "avatarframeprefab"));
            // This must be set before the bootstrap scene loads, because the app reads its links
            // and bundles from this path during boot.
            Application.streamingAssetsPath = streaming;

            foreach (var scene in new[] { MKConstants.TransitionScene, "Bubblezor", "UserManagerScene", "VideoService" })
            {
                // Each scene's loader records its own name, so opened lists only the stubbed
                // scenes, in load order.
                string name = scene;
                EngineHost.RegisterScene(name, () => opened.Add(name));
            }
            // The breadcrumb is static and would keep items from an earlier test, so it is emptied
            // before boot.
            HubNavigatorStore.CurrentBreadcrumb.Clear();
            DBManager.Instance.AddSetting("AcceptedARWarning", true);

            SceneManager.LoadScene(MKConstants.BootstrapSceneName);
            // Waits, with a limit of 3000, for the navigator to exist and for its islands to be
            // built from the catalog.
            Assert.True(EngineHost.RunUntil(() => HubNavigatorStore.InstanceExists && HubNavigatorStore.Instance.Islands != null, 3000));
            // The count is taken before the intro is finished, so the search below only looks at
            // actions dispatched after that point.
            int seen = ActionLog.Dispatched.Count;
            StartScenes.FinishCameraIntro();
            // The hub is only driven once the intro-finished action has been dispatched.
            Assert.True(EngineHost.RunUntil(() => ActionLog.Dispatched.Skip(seen).Contains(nameof(MKHubCameraIntroFinished)), 1000));
            EngineHost.Run(5);
            return HubNavigatorStore.Instance;
        }

        /// <summary>The content closes: the hub opens again and the content's bundle is unloaded.</summary>
        static void BackToTheHub()
        {
            // The navigator drops requests until its scene change has finished.
            Assert.True(EngineHost.RunUntil(() => !AppNavigationStore.Instance.IsTransitioning, 600));
            // Ten extra frames pass after the transition ends before the content is closed.
            EngineHost.Run(10);
            ContentManager.CloseExternalContent();
            // Returns only when the hub scene is active again and no transition is running, so the
            // next step in the test starts from a settled hub.
            Assert.True(EngineHost.RunUntil(() => SceneManager.GetActiveScene().name == StartScenes.HubScene && !AppNavigationStore.Instance.IsTransitioning, 600));
        }

        static HubIslandRenderer Island(HubNavigatorStore hub, string title)
        {
            // First throws if no island has this English title, which fails the test at the
            // lookup.
            return hub.Islands.First(i => i.Item.EnglishTitle == title);
        }

        [Fact]
        public void IslandsAreBuiltFromTheCatalogAndAContainerOpensTheSecondLevel()
        {
            UnityMain.Run(() =>
            {
                // No bundles are installed, so no content island can open a scene here.
                var hub = StartHub();
                // The Games container gets no island.
                Assert.Equal(new[] { "Surprises", "Draw and Paint", "Stories", "Bubbles", "Cartoons" }, hub.Islands.Select(i => i.Item.EnglishTitle));

                // The arrows step from island to island; the focused island's name shows.
                var name = GameObject.Find("Middle Layer").transform.Find("Island Name").GetComponent<Text>();
                // Next moves focus from the first island to index 1, whose name comes from the
                // language table; the assertion after it guards against that text being empty. A
                // second Next reaches index 2, Stories, and Previous returns to index 1.
                UserInput.Tap("Middle Layer/Next");
                Assert.Same(hub.Islands[1], hub.FocusedIsland);
                Assert.Equal(MKLanguageManager.Instance.GetTextValue("HOME_BUTTON_SECTION_CREATOR"), name.text);
                Assert.NotEqual("", name.text);
                UserInput.Tap("Middle Layer/Next");
                Assert.Equal("Stories", name.text);
                UserInput.Tap("Middle Layer/Previous");
                Assert.Same(hub.Islands[1], hub.FocusedIsland);

                // A tap on another island scrolls to it; a tap on the focused container opens the second level.
                UserInput.Tap("Islands/Island Place 3/Placeholder/Island(Clone)");
                UserInput.Tap("Islands/Island Place 4/Placeholder/Island(Clone)");
                var cartoons = Island(hub, "Cartoons");
                Assert.Same(cartoons, hub.FocusedIsland);
                Assert.Equal(HubNavigationLevel.First, hub.CurrentNavLevel);
                UserInput.Tap("Islands/Island Place 4/Placeholder/Island(Clone)");
                Assert.Equal(HubNavigationLevel.Second, hub.CurrentNavLevel);
                Assert.Equal(HubScreenState.Catalog, hub.CurrentHubScreenState);
                // The opened container's item is pushed on the breadcrumb, so its top names the
                // level shown.
                Assert.Same(cartoons.Item, HubNavigatorStore.CurrentBreadcrumb.Peek());
                // Cartoons holds two items, Animals and Songs, so exactly two catalog renderers
                // are expected to be active.
                Assert.Equal(2, Object.FindObjectsOfType<HubUICatalogItemRenderer>().Count(c => c.gameObject.activeInHierarchy));

                UserInput.Tap("Level 2/Close");
                Assert.Equal(HubNavigationLevel.First, hub.CurrentNavLevel);
                // Closing the second level pops the container, leaving the breadcrumb empty.
                Assert.Empty(HubNavigatorStore.CurrentBreadcrumb);
            });
        }

        [Fact]
        public void ASwipeOverTheIslandsSnapsToAnIslandAndFocusesIt()
        {
            UnityMain.Run(() =>
            {
                var hub = StartHub();
                var first = hub.FocusedIsland;
                var scroller = GameObject.Find("Hub Canvas").transform.Find("Islands Scroller").gameObject;
                // A leftward drag of 600 pixels at the same height, from x 1500 to x 900.
                UserInput.Drag("Hub Canvas/Islands Scroller", 1500, 500, 900, 500);

                var rect = scroller.GetComponent<ScrollRect>();
                // Waits until focus has moved and the scroll rect has stopped, since the snap
                // continues after the drag ends.
                Assert.True(EngineHost.RunUntil(() => hub.FocusedIsland != first && rect.velocity == Vector2.zero, 600));
                // Once it stops, the scroll position must equal the focused island's ScrollPos to
                // three decimal places.
                Assert.Equal(hub.FocusedIsland.ScrollPos, rect.horizontalNormalizedPosition, 3);
                // The first swipe completes that onboarding step.
                Assert.True(OnBoardingStore.Instance.HasSwipedIslands);
            });
        }

        [Fact]
        public void AContentIslandOpensItsSceneThroughTheTransitionScene()
        {
            UnityMain.Run(() =>
            {
                // Only the bubblezor bundle is installed, so Bubbles, in place 3, can open its
                // scene.
                var hub = StartHub("bubblezor");
                int seen = ActionLog.Dispatched.Count;
                UserInput.Tap("Islands/Island Place 3/Placeholder/Island(Clone)");
                // The second tap on the now focused island opens its content.
                UserInput.Tap("Islands/Island Place 3/Placeholder/Island(Clone)");

                // The scene from the content's bundle ends the transition once.
                Assert.Single(ActionLog.Dispatched.Skip(seen), nameof(MKFinishedOpeningScene));
                Assert.Equal(ContentType.Bubblezor, AppNavigationStore.Instance.ActiveContent.ContentType);
                Assert.Equal("Bubblezor", SceneManager.GetActiveScene().name);
                // The transition scene loads first and the content scene after it, each once.
                Assert.Equal(new[] { MKConstants.TransitionScene, "Bubblezor" }, opened);
                BackToTheHub();
            });
        }

        [Fact]
        public void AVideoOfAContainerOpensTheVideoServiceWithTheContainersPlaylist()
        {
            UnityMain.Run(() =>
            {
                var hub = StartHub();
                UserInput.Tap("Islands/Island Place 3/Placeholder/Island(Clone)");
                // The same taps as in the container test focus Cartoons and then open its second
                // level.
                UserInput.Tap("Islands/Island Place 4/Placeholder/Island(Clone)");
                UserInput.Tap("Islands/Island Place 4/Placeholder/Island(Clone)");
                var animals = Object.FindObjectsOfType<HubUICatalogItemRenderer>().First(c => c.gameObject.activeInHierarchy && c.Item.EnglishTitle == "Animals");
                // Tapping the Animals item in the second level is expected to start the video
                // service instead of a content scene.
                PointerInput.Tap(animals.gameObject, EngineHost.Step);

                var service = AppNavigationStore.Instance.ActiveService;
                Assert.Equal("VideoService", service.SceneName);
                // The service's context is cast to the video context to reach the playlist that
                // the container built.
                var playlist = ((VideoServiceContext)service.ServiceContext).VideoList;
                Assert.Equal("Cartoons", playlist.PlayListName);
                // The chosen video plays first, then the rest of the container.
                Assert.Equal(new[] { "Animals", "Songs" }, playlist.Videos.Select(v => v.VideoName));
                // The test ends only after the stub video scene has loaded and the transition has
                // finished.
                Assert.True(EngineHost.RunUntil(() => opened.Contains("VideoService") && !AppNavigationStore.Instance.IsTransitioning, 600));
            });
        }

        [Fact]
        public void OpeningANewItemOfflineTellsTheChildAndMarksItViewed()
        {
            UnityMain.Run(() =>
            {
                var hub = StartHub();
                // The item is taken before the taps so its id can be checked after the failed
                // open.
                var bubbles = Island(hub, "Bubbles").Item;
                UserInput.Tap("Islands/Island Place 3/Placeholder/Island(Clone)");
                UserInput.Tap("Islands/Island Place 3/Placeholder/Island(Clone)");

                // Bubbles is not installed and the app is offline: the child is told, the hub
                // stays, and the item counts as viewed.
                Assert.Equal(MKLanguageManager.Instance.GetTextValue("ERROR_MESSAGE_NETWORK_NOT_AVAILABLE"), StartScenes.ShownMessageBox().TextMessage.text);
                Assert.Equal(ContentType.Hub, AppNavigationStore.Instance.ActiveContent.ContentType);
                Assert.False(CatalogStore.Instance.IsItemNewContent(bubbles.ID));
                // A fresh database is read from the hub's storage directory, so the viewed mark
                // must have been written to disk and not only kept in memory.
                var saved = new NewContentDatabase(StoragePathProvider.GetStorageDirectoryPath(ContentType.Hub));
                saved.LoadFromDisk();
                Assert.Contains(bubbles.ID, saved.ViewedItems);
                // The box is dismissed so the test leaves no message box open.
                UserInput.Tap("MessageBox(Clone)/Box/OK");
            });
        }

        [Fact]
        public void ADownloadWhoseConnectionFailsTellsTheChildAndClosesTheOverlay()
        {
            UnityMain.Run(() =>
            {
                string links = Path.Combine(EngineHost.ProjectRoot, "001_PeldaNor", "StreamingAssets", "ServerLinks.txt");
                // The loopback server answers with the project's links file and its default data
                // folder.
                using (var server = new LoopbackServer(links, LoopbackServer.DefaultDataFolder(EngineHost.ProjectRoot)))
                {
                    server.Start();
                    // Must be set before StartHub, which writes this address into the links file.
                    baseUrl = server.BaseUrl;
                    var hub = StartHub();
                    while (hub.FocusedIsland.Item.EnglishTitle != "Bubbles")
                        UserInput.Tap("Middle Layer/Next");
                    // Just after a check found the server, the network goes: Bubbles' download fails with no answer.
                    int checks = server.Received.Count(r => r.StartsWith("GET_IP_ADDRESS "));
                    Assert.True(RunUntil(() => server.Received.Count(r => r.StartsWith("GET_IP_ADDRESS ")) > checks && InternetChecker.Instance.HasInternet));
                    Thread.Sleep(200);
                    EngineHost.Run(5);
                    // The simulated network is cut after the check succeeded, so the app still
                    // believes it is online when the tap starts the download.
                    UserInput.Network(false);
                    PointerInput.Tap(hub.FocusedIsland.gameObject, EngineHost.Step);
                    var area = GameObject.Find("Hub Canvas").transform.Find("Download Area").gameObject;
                    // Uses the wall-clock RunUntil because the download's failure depends on real
                    // time, not on frame count; both the message box and the hidden download area
                    // must be seen.
                    Assert.True(RunUntil(() => StartScenes.ShownMessageBox() != null && !area.activeSelf));
                    Assert.Equal(MKLanguageManager.Instance.GetTextValue("ERROR_GENERIC_NETWORK"), StartScenes.ShownMessageBox().TextMessage.text);
                }
            });
        }

        /// <summary>Steps frames until done; the server's answers take wall-clock time.</summary>
        static bool RunUntil(System.Func<bool> done, int seconds = 10)
        {
            // Deadline in wall-clock seconds (10 by default); done is checked before each step, so
            // a condition already true returns true without stepping, and false is returned only
            // after the deadline passes with done still false.
            var until = System.DateTime.Now.AddSeconds(seconds);
            while (!done())
            {
                if (System.DateTime.Now > until)
                    return false;
                EngineHost.Step();
                System.Threading.Thread.Sleep(1);
            }
            return true;
        }

        /// <summary>A printed QR code of text, as a picture file the camera can be shown.</summary>
        static string QRPicture(string text)
        {
            // ZXing encodes the text as a QR code into raw pixel data of the requested 200 by 200
            // size.
            var writer = new ZXing.BarcodeWriterPixelData { Format = ZXing.BarcodeFormat.QR_CODE, Options = new ZXing.Common.EncodingOptions { Width = 200, Height = 200, Margin = 4 } };
            var data = writer.Write(text);
            var pixels = new Color32[data.Width * data.Height];
            for (int i = 0; i < pixels.Length; i++)
                pixels[i] = new Color32(data.Pixels[i * 4 + 2], data.Pixels[i * 4 + 1], data.Pixels[i * 4], 255);
            var picture = new Texture2D(data.Width, data.Height);
            picture.SetPixels32(pixels);
            // The file name is fixed, so each call overwrites the picture of the previous one.
            string file = System.IO.Path.Combine(Application.persistentDataPath, "qr.png");
            System.IO.File.WriteAllBytes(file, picture.EncodeToPNG());
            return file;
        }

        /// <summary>Steps frames in real time while the scanner's decoder thread works.</summary>
        static bool StepUntil(System.Func<bool> done)
        {
            // Allows 15 seconds of real time and sleeps 20 ms between steps; done is evaluated
            // once more at the end so a condition met just at the limit still counts.
            var clock = System.Diagnostics.Stopwatch.StartNew();
            while (!done() && clock.Elapsed < System.TimeSpan.FromSeconds(15)) { EngineHost.Step(); Thread.Sleep(20); }
            return done();
        }

        [Fact]
        public void AContentsQRScanReadsTheCameraAndHandsBackACodeOfItsListOrItsExit()
        {
            UnityMain.Run(() =>
            {
                StartHub("bubblezor");
                UserInput.Tap("Islands/Island Place 3/Placeholder/Island(Clone)");
                UserInput.Tap("Islands/Island Place 3/Placeholder/Island(Clone)");
                Assert.Equal("Bubblezor", SceneManager.GetActiveScene().name);
                var scanned = new List<string>();
                bool exited = false;
                // The content asks the host for the scanner, and goes back to its scene with the code.
                MKExternal.MK_EI_OnQRScanSuccess back = code => { scanned.Add(code); MKExternal.MKExternalInterface.Instance.OpenScene("Bubblezor", null, false); };
                // The first argument is the exit callback, which only sets exited.
                MKExternal.MKExternalInterface.Instance.OpenQRService(() => exited = true, back, ScreenOrientation.Landscape);
                Assert.True(EngineHost.RunUntil(() => SceneManager.GetActiveScene().name == "QRService" && !AppNavigationStore.Instance.IsTransitioning, 600));

                // A wrong code first: the scanner reads on, and takes the right one after its 5 second window.
                UserInput.Camera(QRPicture("http://qr.example/NOPE"));
                // Waits until the scanner has checked a code at least once, which shows the wrong
                // code was read and not accepted.
                Assert.True(StepUntil(() => Object.FindObjectOfType<PeldaNor.QRScanner>().LastCheck != default));
                UserInput.Camera(QRPicture("http://qr.example/BUBBLES"));
                // The 15-second limit of StepUntil leaves room for the 5-second window before the
                // right code is taken.
                Assert.True(StepUntil(() => SceneManager.GetActiveScene().name == "Bubblezor"));
                UserInput.Idle();
                // The callback receives only the code BUBBLES, not the whole scanned text, and
                // receives it once.
                Assert.Equal(new[] { "BUBBLES" }, scanned);
                // The accepted code is recorded as used, which is what makes a later scan of it
                // within a day refused.
                Assert.True(SurpriseryStore.Instance.UsedQRCodes.ContainsKey("BUBBLES"));

                // Scanned again within a day, the code is refused; the back button leaves.
                MKExternal.MKExternalInterface.Instance.OpenQRService(() => exited = true, back, ScreenOrientation.Landscape);
                Assert.True(EngineHost.RunUntil(() => SceneManager.GetActiveScene().name == "QRService" && !AppNavigationStore.Instance.IsTransitioning, 600));
                var box = Object.FindObjectOfType<QRServiceInterface>().ErrorBox;
                // The camera still shows the BUBBLES picture, so the reopened scanner reads the
                // same code and shows its error box.
                Assert.True(StepUntil(() => box.activeSelf));
                UserInput.Tap("QR Service/Canvas/Back");
                // The back button calls the exit callback, and no second code is handed back.
                Assert.True(exited);
                Assert.Single(scanned);
                BackToTheHub();
                WebCamTexture.ShowImage(null);
            });
        }

        [Fact]
        public void AContentPaysAndSpendsStarsThroughTheAvatarFrameAfterTheHubClosed()
        {
            UnityMain.Run(() =>
            {
                StartHub("bubblezor");
                UserInput.Tap("Islands/Island Place 3/Placeholder/Island(Clone)");
                UserInput.Tap("Islands/Island Place 3/Placeholder/Island(Clone)");
                Assert.Equal("Bubblezor", SceneManager.GetActiveScene().name);
                // The progress object is read once and checked later, so the host must update this
                // same object.
                var progress = UserManagerStore.Instance.CurrentChild.CurrentProgress;
                var host = MKExternal.MKExternalInterface.Instance;
                // The content manager is passed as the caller of both star calls.
                var caller = Object.FindObjectOfType<ContentManager>();
                int stars = progress.CurrentStarCount;

                // The content pays three stars, closes the frame, then spends them.
                bool done = false;
                // Pays three stars; the callback runs when the frame has finished, and the count
                // must then be three higher.
                host.AddStarsAvatar(3, Vector3.zero, "test", caller, () => done = true);
                Assert.True(EngineHost.RunUntil(() => done, 600));
                Assert.Equal(stars + 3, progress.CurrentStarCount);
                host.CloseAvatar();
                // Waits until the avatar frame no longer exists, so the spend below has to bring
                // it back.
                Assert.True(EngineHost.RunUntil(() => !AssetSingleton<AvatarFrameRenderer>.IsInstanciated, 600));
                done = false;
                host.UseStarsAvatar(3, Vector3.zero, "test", caller, () => done = true);
                Assert.True(EngineHost.RunUntil(() => done, 600));
                Assert.Equal(stars, progress.CurrentStarCount);
                // The recreated frame must show the count after the spend, which equals the count
                // before the payment.
                Assert.Equal(stars.ToString(), AssetSingleton<AvatarFrameRenderer>.Instance.TextStarCount.text);
                BackToTheHub();
            });
        }

        [Fact]
        public void TheParentalGateLeadsToTheUserSettingsOnlyWhenPassed()
        {
            UnityMain.Run(() =>
            {
                // The usermanager bundle is installed so that passing the gate can open the user
                // settings scene.
                var hub = StartHub("usermanager");
                // Closed, the gate opens nothing, and the button shows it again.
                UserInput.Tap("Back Layer/ParentGateButton");
                Assert.Equal(HubScreenState.ParentalGate, hub.CurrentHubScreenState);
                UserInput.Tap("ParentGate(Clone)/Root/Close");
                Assert.Equal(HubScreenState.None, hub.CurrentHubScreenState);
                Assert.Equal(ContentType.Hub, AppNavigationStore.Instance.ActiveContent.ContentType);

                UserInput.Tap("Back Layer/ParentGateButton");
                // Answer passes the gate, which leads to the stub UserManager scene loading and
                // becoming the active content.
                UserInput.Tap("ParentGate(Clone)/Root/Answer");
                Assert.True(EngineHost.RunUntil(() => opened.Contains("UserManagerScene"), 600));
                Assert.Equal(ContentType.UserManager, AppNavigationStore.Instance.ActiveContent.ContentType);
                BackToTheHub();
            });
        }

        [Fact]
        public void AGuestsPortraitOpensNothingAndThePrivacyButtonOpensThePageInAWebView()
        {
            UnityMain.Run(() =>
            {
                var hub = StartHub();
                // A plain boot in this setup leaves a guest as the current user.
                Assert.True(UserManagerStore.Instance.CurrentUser.IsGuest);
                UserInput.Tap("Back Layer/AvatarPortaitButton");
                // The portrait tap changes no screen state for a guest.
                Assert.Equal(HubScreenState.None, hub.CurrentHubScreenState);

                UserInput.Tap("Back Layer/PrivacyPolicyButton");
                var webView = hub.GetComponent<UniWebView>();
                // The web view's URL is expected to be the privacy page for the current user's
                // language code.
                Assert.Equal(AppConfig.GetPrivacyPolicyURL(UserManagerStore.Instance.CurrentUser.GetLanguageCode), webView.url);
            });
        }

        [Fact]
        public void AGuestsFourthSessionShowsTheReasonToRegisterWhichClosesAndFreesTheHub()
        {
            UnityMain.Run(() =>
            {
                // A new run of the app at a guest's fourth session; the rater was answered before.
                foreach (var flag in new[] { "FIRST_HUB_VISIT", "RTR_FIRST_TIME" })
                    typeof(HubUIAppExtraPanelsRenderer).GetField(flag, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, true);
                // Three sessions are stored; the boot in StartHub is expected to make this the
                // fourth.
                DBManager.Instance.AddSetting("number_of_sessions", 3);
                DBManager.Instance.AddSetting("app_rater_accepted_or_dismissed", true);
                var hub = StartHub();
                Assert.True(EngineHost.RunUntil(() => hub.CurrentHubScreenState == HubScreenState.ReasonToRegister, 300));
                UserInput.Tap("ReasonRegisterFrame(Clone)/Root/Close");
                Assert.Equal(HubScreenState.None, hub.CurrentHubScreenState);
                // After the panel closes, the gate button works again, which shows the hub is no
                // longer blocked by the panel.
                UserInput.Tap("Back Layer/ParentGateButton");
                Assert.Equal(HubScreenState.ParentalGate, hub.CurrentHubScreenState);
            });
        }

        [Fact]
        public void OutsideTheUSTheThirdSessionShowsTheAppRater()
        {
            UnityMain.Run(() =>
            {
                // The server's address look-up answers a Spanish address.
                string links = Path.Combine(EngineHost.ProjectRoot, "001_PeldaNor", "StreamingAssets", "ServerLinks.txt");
                // Country sets the address look-up's answer before the server starts.
                using (var server = new LoopbackServer(links, LoopbackServer.DefaultDataFolder(EngineHost.ProjectRoot)) { Country = "ES" })
                {
                    server.Start();
                    baseUrl = server.BaseUrl;
                    foreach (var flag in new[] { "FIRST_HUB_VISIT", "RATER_FIRST_TIME" })
                        typeof(HubUIAppExtraPanelsRenderer).GetField(flag, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, true);
                    // Two sessions are stored, so the boot that follows is expected to be the
                    // third.
                    DBManager.Instance.AddSetting("number_of_sessions", 2);
                    var hub = StartHub();
                    // The 1 ms sleep inside the condition gives the server real time to answer the
                    // address look-up between frames.
                    Assert.True(EngineHost.RunUntil(() => { Thread.Sleep(1); return hub.CurrentHubScreenState == HubScreenState.AppRater; }, 600));
                    UserInput.Tap("AppRater(Clone)/Root/Later");
                    Assert.Equal(HubScreenState.None, hub.CurrentHubScreenState);
                }
            });
        }

        [Fact]
        public void ATapOnTheMascotStartsTheBubbleGameWhosePopsAddPowerUntilItIsClosed()
        {
            UnityMain.Run(() =>
            {
                var hub = StartHub();
                UserInput.Tap("Mascot");
                Assert.Equal(HubScreenState.Waka, hub.CurrentHubScreenState);
                // Waits, with a limit of 100, for the bubble game to reach Playing after the
                // mascot tap.
                Assert.True(EngineHost.RunUntil(() => WakaBubbleStore.Instance.GameState == WakaGameState.Playing, 100));
                var game = WakaBubbleStore.Instance;

                // Bubbles rise from the bottom; a tap on one pops it and adds power.
                WakaBubble bubble = null;
                // The condition assigns the first active bubble as it searches, so the bubble
                // found is the one tapped next.
                Assert.True(RunUntil(() => (bubble = Object.FindObjectsOfType<WakaBubble>().FirstOrDefault(b => b.gameObject.activeInHierarchy)) != null));
                UnityEngine.EventSystems.PointerInput.Tap(bubble.gameObject, EngineHost.Step);
                // A single pop is expected to add exactly one point of power.
                Assert.Equal(1, game.CurStarPower);

                // The close button ends the round.
                UserInput.Tap("Back Layer/CloseWakkaButton");
                Assert.Equal(WakaGameState.Closed, game.GameState);
                Assert.Equal(HubScreenState.None, hub.CurrentHubScreenState);
            });
        }

        [Fact]
        public void AChildWhoPopsEveryBubbleFillsTheWakaBarAndItsStarGoesToTheAvatar()
        {
            UnityMain.Run(() =>
            {
                StartHub();
                int stars = UserManagerStore.Instance.CurrentChild.CurrentProgress.CurrentStarCount;
                UserInput.Tap("Mascot");
                // Every bubble is tapped as it rises, until the bar's star has flown to the avatar frame.
                Assert.True(RunUntil(() =>
                {
                    // Only bubbles whose button is still enabled are tapped.
                    var bubble = Object.FindObjectsOfType<BaseWakaBubble>().FirstOrDefault(b => b.GetComponent<Button>().enabled);
                    if (bubble != null) UnityEngine.EventSystems.PointerInput.Tap(bubble.gameObject, EngineHost.Step);
                    // Stops once the avatar frame exists and shows one star more than before the
                    // game.
                    return AssetSingleton<AvatarFrameRenderer>.IsInstanciated && AssetSingleton<AvatarFrameRenderer>.Instance.TextStarCount.text == (stars + 1).ToString();
                }, WakaBubbleStore.Instance.MaxTime));
                UserInput.Tap("Back Layer/CloseWakkaButton");
                // The stored star count must also have grown by one, not only the frame's text.
                Assert.Equal(stars + 1, UserManagerStore.Instance.CurrentChild.CurrentProgress.CurrentStarCount);
            });
        }

        [Fact]
        public void ASwipeOverAContainersItemsRecordsTheContentOnboardingStep()
        {
            UnityMain.Run(() =>
            {
                var hub = StartHub();
                UserInput.Tap("Islands/Island Place 3/Placeholder/Island(Clone)");
                UserInput.Tap("Islands/Island Place 4/Placeholder/Island(Clone)");
                // These three taps open the Cartoons container's second level, as in the container
                // test.
                UserInput.Tap("Islands/Island Place 4/Placeholder/Island(Clone)");
                Assert.Equal(HubNavigationLevel.Second, hub.CurrentNavLevel);
                // A leftward drag of 600 pixels across the container's items.
                UserInput.Drag("Level 2/Items", 1200, 500, 600, 500);
                Assert.True(OnBoardingStore.Instance.HasSwipedContent);
                // The step is also saved as a setting, not only held in the onboarding store.
                Assert.True(DBManager.Instance.GetSetting("ONBOARDING_SWIPED_CONTENT", false));
                UserInput.Tap("Level 2/Close");
                Assert.Equal(HubNavigationLevel.First, hub.CurrentNavLevel);
            });
        }

        [Fact]
        public void ADeepLinkOpensTheContentItsQRCodeNames()
        {
            UnityMain.Run(() =>
            {
                StartHub("bubblezor");
                // The receiver is found before the link arrives so its stored code can be read
                // afterwards.
                var receiver = Object.FindObjectOfType<AppDeepLinkReceiver>();
                // Execute returns true when the simulated link command was handled.
                Assert.True(UserInput.Execute("link https://qr.example/BUBBLES"));
                Assert.Equal(ContentType.Bubblezor, AppNavigationStore.Instance.ActiveContent.ContentType);
                Assert.True(EngineHost.RunUntil(() => opened.Contains("Bubblezor"), 600));
                // After handling the link, the receiver's code reads as empty.
                Assert.Equal("", receiver.RetrieveCode());
                // The scan is counted by the analytics tracker.
                Assert.Contains(AnalyticsStore.Instance.googleAnalytics.LoggedEvents, h => h.EventCategory == "QR Code scan completed" && h.EventAction == "Code -> BUBBLES");
                BackToTheHub();
            });
        }

        [Fact]
        public void ADeepLinkWithAnUnknownCodeOrUninstalledContentOpensNothing()
        {
            UnityMain.Run(() =>
            {
                StartHub();
                // No bundles are installed in this test, so neither an unknown code nor a link
                // naming BUBBLES has content to open.
                UserInput.Execute("link https://qr.example/NOSUCHCODE");
                UserInput.Execute("link utm_source=x&utm_medium=BUBBLES");
                // Sixty frames give either link time to start a transition before the checks.
                EngineHost.Run(60);
                Assert.Equal(ContentType.Hub, AppNavigationStore.Instance.ActiveContent.ContentType);
                // At most the transition scene may have loaded; no content scene may appear in
                // opened.
                Assert.DoesNotContain(opened, s => s != MKConstants.TransitionScene);
            });
        }
    }
}
