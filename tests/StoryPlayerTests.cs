/*
 * Runs the story player end to end inside a stepped engine loop. Each test builds the player scene
 * or boots the host app, then writes zipped image and sound bundles under the persistent data
 * path, where the resource resolver maps story URLs. It then parses a story from JSON, renders it,
 * and drives frames and simulated taps while checking the navigation store's state and current
 * page. The nested Player helper holds the content renderer, the renderer and the base URL. It
 * reads navigation state from the StoryNavigationStore singleton, so BuildScene must fill it
 * before Start. Milestone tests carry progress through StoryPlayerDatabase across two separate
 * UnityMain.Run calls.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using FluxUnity;
using PeldaNor;
using PeldaNor.StoryPlayer;
using PeldaNorPlayer;
using StoryPlayer;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
    public class StoryPlayerTests
    {
        /// <summary>The player scene's objects, set up as the scene holds them.</summary>
        class Player
        {
            /// <summary>
            /// Filled by BuildScene; Start writes BaseUrl into it before every render.
            /// </summary>
            public StoryPlayerContentRenderer Content;
            public StoryRenderer Renderer;
            /// <summary>
            /// File URI of the persistent "story" folder; WriteBundle turns it back into a local
            /// path to place bundles where the resolver will look.
            /// </summary>
            public string BaseUrl;

            /// <summary>
            /// Read anew on every access, so it always reflects the store the current scene
            /// created.
            /// </summary>
            public StoryNavigationStore Nav { get { return StoryNavigationStore.Instance; } }

            public StoryPageRenderer Page
            {
                // Finds the page renderer whose page index equals the current index, skipping
                // destroyed or unbound ones; it is null until that page is built, which
                // WaitForPage relies on.
                get { return UnityEngine.Object.FindObjectsOfType<StoryPageRenderer>().FirstOrDefault(p => p != null && p.Page != null && p.Page.Index == Nav.CurrentPageIndex); }
            }

            public void Start(Story story, StoryProgress progress, StoryLanguage language = StoryLanguage.English)
            {
                // Must be set before Render, because resolved resource URLs are built from it,
                // e.g. "/img/next.png" becomes BaseUrl + "/android/imgnext.png".
                Content.StoryBaseURL = BaseUrl;
                Content.Render(story, new StoryPlaySettings { Language = language }, progress);
            }

            public void WaitForPage(int index)
            {
                // Steps the engine until the store is in Page state on this index and a renderer
                // exists, giving up at the 600 limit and failing with the state reached.
                Assert.True(EngineHost.RunUntil(() => Nav.CurrentState == StoryNavigationStore.State.Page && Nav.CurrentPageIndex == index && Page != null, 600), "page " + index + " not shown, state " + Nav.CurrentState);
                // Gives the newly shown page five more steps before the caller inspects or taps
                // it.
                EngineHost.Run(5);
            }
        }

        static Player BuildScene()
        {
            // Tagged MainCamera so Unity's Camera.main finds it.
            var camera = new GameObject("Main Camera", typeof(Camera)) { tag = "MainCamera" };
            camera.GetComponent<Camera>().orthographicSize = 5;
            var root = new GameObject("StoryPlayer", typeof(RectTransform));
            // Kept inactive while BuildPlayer adds components, so their Awake and OnEnable run
            // only after activation below, with everything already attached.
            root.SetActive(false);
            var content = StoryPlayerScenes.BuildPlayer(root);
            root.SetActive(true);
            // One step lets the new components run their Start methods.
            EngineHost.Step();

            var baseDir = Path.Combine(Application.persistentDataPath, "story");
            Directory.CreateDirectory(baseDir);
            return new Player { Content = content, Renderer = root.GetComponent<StoryRenderer>(), BaseUrl = new Uri(baseDir).AbsoluteUri };
        }

        /// <summary>Writes an image bundle where the resolver sends "/img/{name}.png" (Android path).</summary>
        static void WriteImageBundle(Player player, string name, int width, int height)
        {
            // A bundle for "next" is android/imgnext.png holding the entry next.png, a PNG of a
            // blank texture of the given size.
            WriteBundle(player, "img" + name + ".png", name + ".png", new Texture2D(width, height).EncodeToPNG());
        }

        static void WriteBundle(Player player, string bundle, string entry, byte[] bytes)
        {
            // Every bundle goes into the "android" subfolder below the base path.
            var dir = Path.Combine(new Uri(player.BaseUrl).LocalPath, "android");
            Directory.CreateDirectory(dir);
            using (var zip = ZipFile.Open(Path.Combine(dir, bundle), ZipArchiveMode.Create))
            using (var s = zip.CreateEntry(entry).Open())
                s.Write(bytes, 0, bytes.Length);
        }

        /// <summary>
        /// Image("bg") yields {"URL":"/img/bg.png","AssetName":"bg.png"}, the form WriteImageBundle
        /// serves.
        /// </summary>
        static string Image(string name) { return "{\"URL\":\"/img/" + name + ".png\",\"AssetName\":\"" + name + ".png\"}"; }

        /// <summary>A story of plain pages; pageExtras holds each page's extra JSON members.</summary>
        static Story ParseStory(string storyExtras, params string[] pageExtras)
        {
            // Page i gets Name "p{i}" and Id "id{i}"; an empty extra leaves the page plain, so
            // ParseStory("", "", "") gives two bare pages.
            var pages = pageExtras.Select((extra, i) => "{\"Name\":\"p" + i + "\",\"Id\":\"id" + i + "\"" + (extra.Length > 0 ? "," + extra : "") + "}");
            // The base ExportSettings comes first, so any ExportSettings passed in storyExtras
            // appears after it in the JSON.
            var json = "{\"Name\":\"Test\",\"ExportSettings\":{\"Version\":1}" + (storyExtras.Length > 0 ? "," + storyExtras : "") + ",\"Pages\":[" + string.Join(",", pages) + "]}";
            return JsonUtility.FromJson<Story>(json);
        }

        /// <summary>
        /// Fresh progress with nothing reached, so play starts at page 0.
        /// </summary>
        static StoryProgress NoProgress() { return new StoryProgress(); }

        [Fact]
        public void LoadStoryResolvesAndLoadsResourcesThenShowsFirstPage()
        {
            UnityMain.Run(() =>
            {
                var player = BuildScene();
                WriteImageBundle(player, "next", 60, 40);
                WriteImageBundle(player, "bg", 8, 8);
                WriteImageBundle(player, "close", 40, 40);
                // 64 zero bytes stand in for the sound; the "/snd/music.wav" URL maps to
                // sndmusic.wav in the same way images map.
                WriteBundle(player, "sndmusic.wav", "music.wav", new byte[64]);
                // Two pages: the first has a background image and the second is empty.
                var story = ParseStory("\"NextButton\":" + Image("next") + ",\"CloseButton\":" + Image("close") +
                    ",\"BackgroundMusic\":{\"URL\":\"/snd/music.wav\",\"AssetName\":\"music.wav\"}", "\"BackgroundImage\":" + Image("bg"), "");

                player.Start(story, NoProgress());
                player.WaitForPage(0);

                // The resolver joins the URL's folder and file name under android/, matching the
                // bundle written above.
                Assert.Equal(player.BaseUrl + "/android/imgnext.png", story.NextButton.URL);
                Assert.True(story.NextButton.IsLoaded);
                Assert.True(story.Pages[0].BackgroundImage.IsLoaded);
                var background = player.Page.transform.Find("Background").GetComponent<Image>();
                // The page's Background image shows the very sprite instance that the resource
                // loaded.
                Assert.Same(story.Pages[0].BackgroundImage.MainSprite, background.sprite);
                Assert.NotNull(story.BackgroundMusic.Clip);
                // The music clip is handed to the player's AudioSource later than the page
                // appears, so it is polled.
                Assert.True(EngineHost.RunUntil(() => player.Renderer.BackgroundMusicPlayer.GetComponent<AudioSource>().clip == story.BackgroundMusic.Clip, 120));
            });
        }

        static StoryElementRenderer Element(Player player, int index)
        {
            return player.Page.GetElementRenderer(index);
        }

        static void Tap(Component element) { PointerInput.Tap(element.gameObject, EngineHost.Step); }

        /// <summary>The page's navigation button (next, previous, close) of that action.</summary>
        static StoryElementRenderer NavButton(Player player, StoryActionType type)
        {
            return player.Page.GetComponentsInChildren<StoryElementRenderer>().First(r => r.Element.OnTapAction.Type == type);
        }

        [Fact]
        public void RenderPageGivesElementsSizeTextColourAnimationAndTapAction()
        {
            UnityMain.Run(() =>
            {
                var player = BuildScene();
                WriteImageBundle(player, "close", 40, 40);
                const string arabic = "\u0645\u0631\u062D\u0628\u0627";
                // One element: font size 60, red background, 300x100 size, alignment 1/0 with
                // distances 10/20, enter animation type 2 over 200, and a tap that goes to page 2.
                var element = "{\"Id\":\"hello\",\"Text\":{\"String\":\"" + arabic + "\",\"UserDefinedAttributes\":{\"FontSize\":60}}," +
                    "\"BackgroundColor\":{\"RGB\":\"#FF0000FF\"},\"Size\":{\"Width\":300,\"Height\":100}," +
                    "\"Transform\":{\"Position\":{\"HorizontalAlignment\":1,\"VerticalAlignment\":0,\"HorizontalDistance\":10,\"VerticalDistance\":20}}," +
                    "\"OnEnterAnimation\":{\"Type\":2,\"Duration\":200},\"OnTapAction\":{\"Type\":1,\"Page\":2}}";
                // Three pages, so page index 2 exists for the tap target.
                var story = ParseStory("\"CloseButton\":" + Image("close"), "\"Elements\":[" + element + "]", "", "");

                // Arabic is requested so the text renderer takes its right-to-left path.
                player.Start(story, NoProgress(), StoryLanguage.Arabic);
                player.WaitForPage(0);

                var rendered = Element(player, 0);
                var rt = rendered.GetComponent<RectTransform>();
                Assert.Equal(new Vector2(300, 100), rt.sizeDelta);
                // Horizontal alignment 1 with vertical alignment 0 anchors the element at the top
                // centre, (0.5, 1).
                Assert.Equal(new Vector2(0.5f, 1f), rt.anchorMin);
                // Vertical distance 20 from the top becomes a y offset of -20, downward.
                Assert.Equal(new Vector2(10, -20), rt.anchoredPosition);
                // The colour "#FF0000FF" parses to opaque red.
                Assert.Equal(Color.red, rendered.GetComponent<Image>().color);
                var text = rendered.GetComponentInChildren<StoryPlayerUIText>();
                Assert.True(text.IsRTL);
                Assert.Equal(arabic, text.BaseText);
                Assert.Equal(60, text.fontSize);
                // BaseText keeps the source string, while the displayed text differs from it for
                // right-to-left display.
                Assert.NotEqual(arabic, text.text);
                // The enter animation raises the element's CanvasGroup alpha until it reaches 1.
                Assert.True(EngineHost.RunUntil(() => rendered.GetComponent<CanvasGroup>().alpha == 1, 300));

                Tap(rendered);
                player.WaitForPage(2);
            });
        }

        [Fact]
        public void NavigateNextPreviousByIdReloadAndExit()
        {
            UnityMain.Run(() =>
            {
                var player = BuildScene();
                WriteImageBundle(player, "next", 40, 40);
                WriteImageBundle(player, "prev", 40, 40);
                WriteImageBundle(player, "close", 40, 40);
                // Page 0 has an element that goes to the page of id "id2"; page 2 one that reloads the page.
                var story = ParseStory("\"NextButton\":" + Image("next") + ",\"PreviousButton\":" + Image("prev") + ",\"CloseButton\":" + Image("close"),
                    "\"Elements\":[{\"Id\":\"byId\",\"OnTapAction\":{\"Type\":1,\"PageId\":\"id2\"}}]", "", "\"Elements\":[{\"Id\":\"reload\",\"OnTapAction\":{\"Type\":6}}]");
                // Counts filled by the observer below; it is registered before Start, so every
                // event is seen.
                var changes = 0;
                var refreshes = 0;
                player.Nav.RegisterObserver(new Observer(e => { if (e is PageChanged) changes++; if (e is PageRefreshed) refreshes++; }));

                player.Start(story, NoProgress());
                player.WaitForPage(0);
                Tap(NavButton(player, StoryActionType.GoToNextPage));
                player.WaitForPage(1);
                // Next came while page 0's loading screen still faded out: page 1's fades out over its second, not snapped away.
                var loading = player.Renderer.LoadingRenderer.LoadingContainer.GetComponent<CanvasGroup>();
                // The loading screen must still be active and mostly opaque right after page 1
                // shows.
                Assert.True(loading.gameObject.activeSelf && loading.alpha > 0.3f, "loading screen at " + loading.alpha);
                Tap(NavButton(player, StoryActionType.GoToPreviousPage));
                player.WaitForPage(0);
                // The "byId" element resolves PageId "id2" to index 2.
                Tap(Element(player, 0));
                player.WaitForPage(2);
                // An empty step action means no frame runs after the tap, so the reload's Loading
                // state is seen at once.
                PointerInput.Tap(Element(player, 0).gameObject, () => { });
                Assert.Equal(StoryNavigationStore.State.Loading, player.Nav.CurrentState);
                player.WaitForPage(2);
                // Three PageChanged events match the moves 0→1, 1→0 and 0→2; reloading page 2
                // counts only as the single PageRefreshed.
                Assert.Equal(3, changes);
                Assert.Equal(1, refreshes);

                Tap(NavButton(player, StoryActionType.ExitStory));
                // Exit reaches Finish within the tap's own steps.
                Assert.Equal(StoryNavigationStore.State.Finish, player.Nav.CurrentState);
            });
        }

        [Fact]
        public void NavigationOutOfRangeOrWhileLoadingIsIgnored()
        {
            UnityMain.Run(() =>
            {
                var player = BuildScene();
                WriteImageBundle(player, "next", 40, 40);
                WriteImageBundle(player, "close", 40, 40);
                // Page 0's elements go to page 5 (there is none), back (there is no page before) and to page 0.
                var tapTo = new[] { "\"Type\":1,\"Page\":5", "\"Type\":3", "\"Type\":1,\"Page\":0" }.Select((a, i) => "{\"Id\":\"e" + i + "\",\"OnTapAction\":{" + a + "}}");
                // Two pages, so page 5 is out of range.
                var story = ParseStory("\"NextButton\":" + Image("next") + ",\"CloseButton\":" + Image("close"), "\"Elements\":[" + string.Join(",", tapTo) + "]", "");
                player.Start(story, NoProgress());
                player.WaitForPage(0);
                var toPage0 = Element(player, 2);
                var next = NavButton(player, StoryActionType.GoToNextPage);

                // The taps on a missing page and on "back" from the first page leave the store on
                // page 0 in Page state.
                Tap(Element(player, 0));
                Tap(Element(player, 1));
                Assert.Equal(StoryNavigationStore.State.Page, player.Nav.CurrentState);
                Assert.Equal(0, player.Nav.CurrentPageIndex);

                // Two fingers in one frame: the second tap comes while page 1 loads.
                PointerInput.Tap(next.gameObject, () => { });
                PointerInput.Tap(toPage0.gameObject, () => { });
                // Ending on page 1 shows that the go-to-page-0 tap was dropped.
                player.WaitForPage(1);
                Assert.True(player.Nav.WasPageVisited(1));
            });
        }

        [Fact]
        public void MilestoneReachedIsSavedByTheHostDatabaseAndTheNextLoadResumesThere()
        {
            // Carries the saved progress from the first run into the second.
            StoryProgress saved = null;
            UnityMain.Run(() =>
            {
                var player = BuildScene();
                WriteImageBundle(player, "next", 40, 40);
                WriteImageBundle(player, "prev", 40, 40);
                WriteImageBundle(player, "close", 40, 40);
                var story = ParseStory("\"NextButton\":" + Image("next") + ",\"PreviousButton\":" + Image("prev") + ",\"CloseButton\":" + Image("close"), "", "\"IsMilestone\":true", "");
                // Progress under the key "milestones" starts with no milestone reached here.
                player.Start(story, StoryPlayerDatabase.Instance.LoadStoryProgress("milestones"));
                player.WaitForPage(0);
                Assert.Same(StoryMilestone.NoMilestone, player.Nav.CurrentProgress.LastMilestoneReached);

                // Page 1 is visited twice, but only one milestone is recorded.
                Tap(NavButton(player, StoryActionType.GoToNextPage));
                player.WaitForPage(1);
                Tap(NavButton(player, StoryActionType.GoToPreviousPage));
                player.WaitForPage(0);
                Tap(NavButton(player, StoryActionType.GoToNextPage));
                player.WaitForPage(1);
                Tap(NavButton(player, StoryActionType.ExitStory));
                // what the host does once the player reaches Finish
                StoryPlayerDatabase.Instance.SaveStoryProgress("milestones", player.Nav.CurrentProgress);

                Assert.Single(player.Nav.CurrentProgress.MilestonesReached);
                // The database file on disk holds the milestone's page index.
                Assert.Contains("\"PageIndex\":1", File.ReadAllText(Path.Combine(DeviceUtils.PersistentInternalDataPath, "story_player_db.json")));
                saved = StoryPlayerDatabase.Instance.LoadStoryProgress("milestones");
            });
            UnityMain.Run(() =>
            {
                var player = BuildScene();
                WriteImageBundle(player, "close", 40, 40);
                // This story has no next or previous button; reaching page 1 can only come from
                // resuming.
                var story = ParseStory("\"CloseButton\":" + Image("close"), "", "\"IsMilestone\":true", "");
                player.Start(story, saved);
                // Resumes at page 1, the last milestone reached in the first run.
                player.WaitForPage(1);
                Assert.Equal(1, player.Nav.CurrentProgress.LastMilestoneReached.PageIndex);
            });
        }

        [Fact]
        public void AnExplicitStartPageOrIgnoringMilestonesOverridesTheResume()
        {
            UnityMain.Run(() =>
            {
                var player = BuildScene();
                WriteImageBundle(player, "close", 40, 40);
                var progress = new StoryProgress();
                progress.AddMilestone(1);
                // IgnoreLastMilestonePage makes play start at page 0 despite the milestone on page
                // 1.
                player.Start(ParseStory("\"CloseButton\":" + Image("close") + ",\"IgnoreLastMilestonePage\":true", "", "\"IsMilestone\":true", ""), progress);
                player.WaitForPage(0);
            });
            UnityMain.Run(() =>
            {
                var player = BuildScene();
                WriteImageBundle(player, "close", 40, 40);
                var progress = new StoryProgress();
                progress.AddMilestone(1);
                // An explicit start page takes precedence over the milestone resume, so page 2
                // shows instead of page 1.
                player.Content.StoryInitialPageIndex = 2;
                player.Start(ParseStory("\"CloseButton\":" + Image("close"), "", "\"IsMilestone\":true", ""), progress);
                player.WaitForPage(2);
            });
        }

        [Fact]
        public void ParsedStoryLinksPagesAndDefaultsTexts()
        {
            UnityMain.Run(() =>
            {
                // Two pages; story-wide TextAttributes set font size 90 and the element's text has
                // no attributes of its own.
                var story = ParseStory("\"TextAttributes\":{\"FontSize\":90}", "\"Elements\":[{\"Text\":{\"String\":\"Hi\"}}]", "");
                Assert.Equal(2, story.NumberOfPages);
                Assert.Same(story, story.Pages[1].Story);
                Assert.Equal(1, story.Pages[1].Index);
                var attributes = story.Pages[0].Elements[0].Text.Attributes;
                // The element inherits the story's font size when it sets none.
                Assert.Equal(90, attributes.FontSize);
                // Unset values take defaults: MaxSize 200, the Londrina font, a close button shown
                // and no game.
                Assert.Equal(200, attributes.MaxSize);
                Assert.Equal(StoryFontType.Londrina, attributes.Font.Type);
                Assert.True(story.Pages[0].ShowCloseButton);
                Assert.Null(story.Pages[0].Game);
            });
        }

        [Fact]
        public void StoryStringReadsTheDisplayLanguageElseItsDefault()
        {
            UnityMain.Run(() =>
            {
                // The assertion below ties translation language value 12 to StoryLanguage.Spanish.
                var text = JsonUtility.FromJson<StoryString>("{\"String\":\"Hello\",\"Translations\":[{\"Language\":12,\"Value\":\"Hola\"}]}");
                StoryPlayContext.SetCurrentContext(new StoryPlayContext { CurrentDisplayLanguage = StoryLanguage.Spanish });
                Assert.Equal("Hola", (string)text);
                StoryPlayContext.SetCurrentContext(new StoryPlayContext { CurrentDisplayLanguage = StoryLanguage.French });
                // French has no translation, so the default String is returned.
                Assert.Equal("Hello", text.ValueForCurrentContext);
                Assert.True(new StoryString().IsEmpty);
            });
        }

        [Fact]
        public void ResourceUrlsGetTheStoryGuidFromPlayerVersion1011()
        {
            UnityMain.Run(() =>
            {
                // Export version 1.0.11 with GUID "G1"; the close button carries an absolute URL.
                var story = ParseStory("\"GUID\":\"G1\",\"ExportSettings\":{\"ExportedForStoryPlayerVersion\":\"1.0.11\"},\"NextButton\":" + Image("Next") +
                    ",\"CloseButton\":{\"URL\":\"https://cdn.example/close.png\"}", "");
                StoryResourceURLResolver.ResolveResourceURLs("http://host/story", story);
                // From this version on, the lowercased GUID prefixes the bundle file name, and the
                // asset name "Next" is lowercased too, giving g1imgnext.png.
                Assert.Equal("http://host/story/android/g1imgnext.png", story.NextButton.URL);
                // An absolute URL is left unchanged by the resolver.
                Assert.Equal("https://cdn.example/close.png", story.CloseButton.URL);
                // Versions compare by number, so 1.0.9 is below 1.0.11 although a plain string
                // comparison would order them the other way.
                Assert.False(new SemanticVersion("1.0.9").IsEqualOrGreaterThan(new SemanticVersion("1.0.11")));
            });
        }

        [Fact]
        public void MissingResourceIsReportedAndTheStoryWaits()
        {
            UnityMain.Run(() =>
            {
                var player = BuildScene();
                string failedUrl = null;
                var handler = new StoryPlayerEventHandler { OnResourceFailedToLoad = (url, reason) => failedUrl = url };
                // No bundle is written for the close button, so loading it fails.
                var story = ParseStory("\"CloseButton\":" + Image("close"), "");
                player.Content.StoryBaseURL = player.BaseUrl;
                // Renders directly so the event handler can be passed in the play settings.
                player.Content.Render(story, new StoryPlaySettings { EventHandler = handler }, NoProgress());

                Assert.True(EngineHost.RunUntil(() => failedUrl != null, 300));
                // Ten more steps show that the store stays waiting rather than moving on.
                EngineHost.Run(10);
                Assert.Equal(story.CloseButton.URL, failedUrl);
                Assert.Equal(StoryNavigationStore.State.WaitingForRequiredResourcesToLoad, player.Nav.CurrentState);
            });
        }

        [Fact]
        public void HostOpensAStoryFromContentManagerAndSavesItsProgressOnExit()
        {
            UnityMain.Run(() =>
            {
                try
                {
                    // Resets the StreamingAssets path in case an earlier test changed it.
                    Application.streamingAssetsPath = null; // the project's StreamingAssets, whatever an earlier test set
                    // A FluxBaseStore is built once per process; if an earlier test built it, the
                    // cleared dispatcher no longer holds it.
                    if (MKDispatcher.Instance.GetStore(AppNavigationStore.Instance.FluxStoreID) == null)
                        MKDispatcher.Instance.RegisterStore(AppNavigationStore.Instance);
                    // Registers the host's scenes and the player scene before loading the
                    // bootstrap scene.
                    StartScenes.Register();
                    StoryPlayerScenes.Register();
                    SceneManager.LoadScene(MKConstants.BootstrapSceneName);
                    // Dismisses any message box with OK on each step until the hub scene becomes
                    // active.
                    Assert.True(EngineHost.RunUntil(() =>
                    {
                        var box = StartScenes.ShownMessageBox();
                        if (box != null) StartScenes.PressOk(box);
                        return SceneManager.GetActiveScene().name == StartScenes.HubScene;
                    }, 2000));

                    // The content folder for story ID "5643".
                    var dir = Path.Combine(Application.persistentDataPath, "content", "5643");
                    // This Player only supplies a base URL for the bundle writers and a Page
                    // lookup; it has no renderer.
                    var files = new Player { BaseUrl = new Uri(dir).AbsoluteUri };
                    WriteImageBundle(files, "close", 40, 40);
                    WriteImageBundle(files, "next", 40, 40);
                    // Page p1 is a milestone, so moving to it and exiting should leave progress
                    // saved.
                    File.WriteAllText(Path.Combine(dir, "story.json"), "{\"Name\":\"x\",\"CloseButton\":" + Image("close") + ",\"NextButton\":" + Image("next") +
                        ",\"Pages\":[{\"Name\":\"p0\"},{\"Name\":\"p1\",\"IsMilestone\":true}]}");

                    ContentManager.OpenStoryPlayer(new StoryPlayerParams { StoryURL = new Uri(Path.Combine(dir, "story.json")).AbsoluteUri, StoryID = "5643", EnglishTitle = "Crazy Friends" });
                    // Waits for the player scene, a created store in Reading state and a rendered
                    // current page.
                    Assert.True(EngineHost.RunUntil(() => SceneManager.GetActiveScene().name == StoryPlayerScenes.SceneName && StoryNavigationStore.InstanceExists
                        && StoryNavigationStore.Instance.CurrentState == StoryNavigationStore.State.Reading && files.Page != null, 2000));
                    // The story name comes from EnglishTitle in the open parameters, not from the
                    // JSON's "x".
                    Assert.Equal("Crazy Friends", StoryNavigationStore.Instance.CurrentStory.Name);

                    Tap(NavButton(files, StoryActionType.GoToNextPage));
                    Assert.True(EngineHost.RunUntil(() => StoryNavigationStore.Instance.CurrentState == StoryNavigationStore.State.Reading && files.Page != null, 600));
                    Tap(NavButton(files, StoryActionType.ExitStory));
                    Assert.True(EngineHost.RunUntil(() => SceneManager.GetActiveScene().name == StartScenes.HubScene, 2000));
                    // The host saved the story's progress on exit, keyed by its ID.
                    Assert.True(StoryPlayerDatabase.Instance.LoadStoryProgress("5643").ReachedMilestone(1));
                }
                finally
                {
                    // Unregisters MonoBehaviour stores and the ActionLog with IDs up to
                    // ActionLog.StoreID, so later runs in the process do not find this scene's
                    // stores.
                    for (int id = 0; id <= ActionLog.StoreID; id++)
                    {
                        var store = MKDispatcher.Instance.GetStore(id);
                        if (store is MonoBehaviour || store is ActionLog)
                            MKDispatcher.Instance.UnregisterStore(store);
                    }
                }
            });
        }

        /// <summary>
        /// Adapts a lambda to the store's observer interface; each Refresh forwards the event.
        /// </summary>
        class Observer : IFluxStoreObserver
        {
            readonly Action<IFluxEvent> onRefresh;
            public Observer(Action<IFluxEvent> onRefresh) { this.onRefresh = onRefresh; }
            public void Refresh(IFluxEvent e) { onRefresh(e); }
        }
    }
}
