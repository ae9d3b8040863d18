/*
 * Drives the story-maker screens end to end in the running engine: each test either opens content
 * as the hub does and then taps, types and waits through UserInput and EngineHost, or builds a
 * bare create-your-own-story player and renders JSON stories into it. Waiting is done by polling:
 * the Shown helpers step the engine until a drawing is loaded or until an object with a given path
 * tail exists, and Tap always waits through Shown before it taps. The Cyos helper holds the
 * player's renderers and a file base URL. The tests with built stories write each picture those
 * stories name under that URL before calling Start. Story JSON is assembled from the Img, Text and
 * CyosStory string builders and parsed with JsonUtility.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using AssetBundles;
using FluxUnity;
using PeldaNor;
using PeldaNor.Creator;
using PeldaNor.StoryPlayer;
using PeldaNorPlayer;
using StoryPlayer;
using StoryPlayer.CreateYourOwnStory;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

namespace Tests
{
    /// <summary>
    /// The story-maker jobs: the Creator colouring book (gen-1 CreatorStore driven by CREATOR_*
    /// actions), the Story Makers library, and create-your-own-story through the player.
    /// </summary>
    public class CreatorTests
    {
        // ---------------- Creator ----------------

        static Drawing Shown(CreatorStore store, int index)
        {
            // Polls for up to 600 engine steps until the store shows a loaded drawing at the
            // wanted index and allows switching again, so a following tap lands on a settled page;
            // UserInput.Idle is then called before the drawing is returned.
            Assert.True(EngineHost.RunUntil(() => store.CurrentDrawing != null && store.CurrentDrawing.Loaded && store.CurrentDrawingIndex == index && store.CanSwitchDrawings, 600));
            UserInput.Idle();
            return store.CurrentDrawing;
        }

        /// <summary>
        /// Walks the colouring book from the hub through fill, mix, erase, gallery and locked
        /// drawing, then returns to a colouring that was kept.
        /// </summary>
        [Fact]
        public void CreatorFromTheHubFillsMixesRubsSwitchesAndOpensFromTheGallery()
        {
            UnityMain.Run(() =>
            {
                // Opens the drawings content the way the hub does, registering the painting scenes
                // through the passed callback.
                ContentFromHub.Open(ContentType.DrawingsMagic, 3, "drawingsmagic", PaintingScenes.MagicScene, PaintingScenes.Register);
                var store = CreatorStore.Instance;
                // Waiting for index 0 keeps the first tap off a page that is still loading.
                Shown(store, 0);

                // A colour from the wheel, then a tap on a part fills it.
                Tap("Colors/Container/Color 0");
                // The (Clone) segment is the page's instantiated copy of the drawing prefab; parts
                // are addressed by their child names.
                Tap("Creator Drawing Page/creator_cat(Clone)/part1");
                Assert.Equal(Color.red, store.GetPartColor(1));
                Assert.Equal(Color.red, UserInput.Find("Creator Drawing Page/creator_cat(Clone)/part1").GetComponent<SpriteRenderer>().color);
                // Part 0 was never tapped, so it keeps the starting white, which shows the fill
                // reached only the tapped part.
                Assert.Equal(Color.white, store.GetPartColor(0));
                // The bundle's drawings are templates, not in the scene: only the page's copy takes taps.
                Assert.DoesNotContain(UserInput.List(), p => p.StartsWith("creator_drawings/"));

                // Red then blue in the mixer mix to purple; the rubber paints white and leaves the mixer.
                Tap("Colors/Container/Color 2");
                Tap("Tools/Mixer");
                // The expected purple is the channel midpoint of red (1, 0, 0) and blue (0, 0, 1),
                // which is (0.5, 0, 0.5).
                Assert.Equal(new Color(0.5f, 0f, 0.5f, 1f), store.CurrentColor);
                // Counting the log first lets the check below look only at actions dispatched by
                // the rubber tap.
                int logged = ActionLog.Dispatched.Count;
                Tap("Tools/Rubber");
                Assert.Equal(Color.white, store.CurrentColor);
                Assert.Contains("CREATOR_SELECT_ERASER", ActionLog.Dispatched.Skip(logged));
                Assert.Equal(new Color(0.5f, 0f, 0.5f, 1f), store.ColorMixerLeftColor);

                // Next, then the gallery: its cells show the prices; the priced drawing opens locked.
                Tap("Creator/Next");
                Shown(store, 1);
                Tap("Creator/Gallery Button");
                Assert.Equal(CreatorStore.NavigationState.Gallery, store.CurrentNavState);
                // Shown waits for the gallery cell to appear before Find reads its star count
                // text.
                Assert.Equal("5", UserInput.Find(Shown("Drawings/Container/Item 2/Stars/Count")).GetComponent<Text>().text);
                // Item 0 is a free drawing, so its price badge is hidden.
                Assert.False(UserInput.Find("Drawings/Container/Item 0").transform.Find("Stars").gameObject.activeSelf);
                Tap("Drawings/Container/Item 2");
                Shown(store, 2);
                Assert.Equal(CreatorStore.NavigationState.Drawing, store.CurrentNavState);
                // Index 2 is the priced drawing chosen from the gallery; its lock overlay is up
                // even though the drawing itself is shown.
                Assert.True(UserInput.Find("Creator/Lock/Root").activeSelf);
                // A guest without stars cannot pay: the lock stays.
                Tap("Lock/Root/Button");
                Assert.True(store.CurrentDrawing.IsLocked(UserManagerStore.Instance.CurrentChild));

                // Back round to the first drawing: its colouring was kept.
                Tap("Creator/Next");
                // Next from index 2 wraps back to index 0, so the cycle restarts after the third
                // drawing.
                Shown(store, 0);
                Assert.Equal(Color.red, store.GetPartColor(1));

                // The mixer's colour and the rubber reach the drawing's parts: purple, white, white.
                Tap("Tools/Mixer");
                Tap("Creator Drawing Page/creator_cat(Clone)/part0");
                Tap("Tools/Rubber");
                Tap("Creator Drawing Page/creator_cat(Clone)/part1");
                // Parts 0, 1 and 2 are read from their sprite renderers in order, so this checks
                // the colours on screen and not only the store's record.
                Assert.Equal(new[] { new Color(0.5f, 0f, 0.5f, 1f), Color.white, Color.white }, Enumerable.Range(0, 3).Select(i => UserInput.Find("Creator Drawing Page/creator_cat(Clone)/part" + i).GetComponent<SpriteRenderer>().color));
            });
        }

        /// <summary>
        /// Checks locking directly on Drawing and Child objects, with no scene: a drawing without a
        /// star cost is free, and a priced one stays locked until it is unlocked for that child.
        /// </summary>
        [Fact]
        public void CreatorDrawingWithAStarCostStaysLockedUntilTheChildUnlocksIt()
        {
            UnityMain.Run(() =>
            {
                var free = new Drawing { PrefabName = "cat" };
                var priced = new Drawing { PrefabName = "lion", StarsCost = 5 };
                // A second child id used below shows that the unlock is kept per child.
                var child = new Child(41);

                Assert.False(free.IsLocked(child));
                Assert.True(priced.IsLocked(child));

                child.AProgress.UnlockDrawing(priced.Name);
                // Save runs before the fresh Child(41) below, which has to read the unlock from
                // saved progress rather than share this object.
                child.AProgress.Save();
                Assert.False(priced.IsLocked(child));
                // The unlock is kept in the child's saved progress.
                Assert.False(priced.IsLocked(new Child(41)));
                Assert.True(priced.IsLocked(new Child(42)));
            });
        }

        // ---------------- Story Makers ----------------

        /// <summary>
        /// Story Makers opened from the hub as ContentFromHub does, offline, with the story player
        /// installed beside it and the surprise catalog kept from an earlier online start.
        /// </summary>
        static void OpenStoryMakers()
        {
            // Builds an offline install under the persistent data folder; the app is pointed at
            // this StreamingAssets copy further down.
            string streaming = Path.Combine(Application.persistentDataPath, "StreamingAssets");
            string folder = Path.Combine(streaming, MKConstants.AssetBundlesFolder, AssetBundles.Utility.GetPlatformName());
            Directory.CreateDirectory(folder);
            // File.Copy without overwrite throws if the file already exists, so this expects a
            // persistent data folder with no earlier copy; the links file is copied unchanged.
            File.Copy(Path.Combine(EngineHost.ProjectRoot, "001_PeldaNor", "StreamingAssets", "ServerLinks.txt"), Path.Combine(streaming, "ServerLinks.txt"));
            // Each bundle file is an empty zip archive, enough for both contents to be present on
            // disk.
            foreach (var bundle in new[] { "storymaker", "storyplayer" })
                ZipFile.Open(Path.Combine(folder, bundle), ZipArchiveMode.Create).Dispose();
            Application.streamingAssetsPath = streaming;
            StartScenes.Register();
            StoryMakerScenes.Register();
            StoryPlayerScenes.Register();
            DBManager.Instance.AddSetting("AcceptedARWarning", true);
            // One version entry, with code and asset version 1 and empty URLs, is reused for both
            // content ids 7 and 6 in the remote setting written next.
            const string version = "\"versionlist\":[{\"codeversion\":1,\"assetversion\":1,\"url\":\"\",\"resource_url\":\"\"}]";
            DBManager.Instance.AddSetting("CMRemote", "{\"contentlist\":[{\"contentid\":7," + version + "},{\"contentid\":6," + version + "}]}");
            SceneManager.LoadScene(MKConstants.BootstrapSceneName);
            // Bootstrap runs through to the hub; it gets up to 3000 steps because the whole start
            // sequence runs.
            Assert.True(EngineHost.RunUntil(() => SceneManager.GetActiveScene().name == StartScenes.HubScene && !AppNavigationStore.Instance.IsTransitioning, 3000));
            var items = CatalogStore.Catalog.CatalogItems;
            // The catalog entries carry the same 7 and 6 as the remote setting's content ids, and
            // availability is refreshed afterwards with the updated list.
            items.Add(new CatalogContent(90, "StoryMakers", "StoryMakers", null, null, null, null, null, 3, 7, null, false));
            items.Add(new CatalogContent(91, "Stories", "Stories", null, null, null, null, null, 3, 6, null, false));
            ContentManager.Instance.RefreshContentInfoAvailability(items);
            // The surprise catalog comes from the stub server's surprises.json. It is stored for
            // the current user's country and then loaded into SurpriseryStore, and the assert
            // stops the test if that load produced nothing.
            DBManager.Instance.UpdateSupCatalog(UserManagerStore.Instance.CurrentUser.CountryID,
                File.ReadAllText(Path.Combine(EngineHost.ProjectRoot, "stubs", "PeldaNorServer", "data", "surprises.json")));
            SurpriseryStore.Instance.GetSurpriseData();
            Assert.NotNull(SurpriseryStore.Instance.SurpriseInfo);
            // Opens Story Makers and waits until its scene is active and no transition is running.
            ContentManager.OpenContent(ContentType.StoryMaker);
            Assert.True(EngineHost.RunUntil(() => SceneManager.GetActiveScene().name == StoryMakerScenes.SceneName && !AppNavigationStore.Instance.IsTransitioning, 600));
        }

        /// <summary>Taps the object once it is shown (screens come in after their transition).</summary>
        static void Tap(string path)
        {
            // The outcome of the wait is not checked here, so the tap goes ahead after at most 300
            // steps either way.
            UserInput.Tap(Shown(path));
        }

        static string Shown(string path)
        {
            // Matches on the tail of each transform's full path, so a short path such as Element 2
            // fits any object whose path ends in it.
            EngineHost.RunUntil(() => UnityEngine.Object.FindObjectsOfType<Transform>().Any(t => UserInput.PathOf(t).EndsWith(path)), 300);
            return path;
        }

        /// <summary>
        /// One visit through Story Makers: avatar setup, building a story, reading it in the
        /// player, saving it, reading it again, removing it and leaving to the hub.
        /// </summary>
        [Fact]
        public void StoryMakersAvatarStoryMadeFromTheShelfIsSavedReadBackAndRemoved()
        {
            UnityMain.Run(() =>
            {
                OpenStoryMakers();
                // First visit: the avatar picker. A picture and a name show the done button.
                Tap("Avatar Selection/Avatars/Avatar(Clone)");
                UserInput.Type("Avatar Selection/Name", "Mia");
                Tap("Avatar Selection/Done");
                // The avatar is in the library database as soon as Done is tapped.
                Assert.Equal("Mia", StoryMakersLibraryStore.Instance.Database.CurrentAvatar.Name);
                // An empty shelf shows this prompt instead of books.
                Assert.True(UserInput.Find("StoryMakers Canvas/Shelf/Create Your First Story").activeSelf);

                // Create: a toy, its name, the story, the cover; the story player reads it with both names.
                Tap("Shelf/Create Story");
                Tap("Surprise Selection/Surprises/Container/Row(Clone)/Toy 0");
                Tap("Surprise Selection/Next");
                UserInput.Type("Surprise Name/Name", "Robo");
                Tap("Surprise Name/Next");
                Tap("Story Selection/Forest");
                Tap("Story Selection/Next");
                // The cover spells the joining word in capitals, unlike the lowercase forms
                // asserted later on the shelf and in the page text.
                Assert.Equal("Robo AND Mia", UserInput.Find("Story Creation/Cover/Names").GetComponent<Text>().text);
                // The local toy's picture, from the local toys' database.
                Assert.NotNull(UserInput.Find("Story Creation/Cover/Surprise").GetComponent<Image>().sprite);
                Tap("Cover/Next");
                // This is checked right after the tap with no wait, so the switch to the player
                // scene has to be complete by the time Tap returns.
                Assert.Equal(StoryPlayerScenes.SceneName, SceneManager.GetActiveScene().name);
                // The player is ready once its navigation store exists and reports that a page is
                // shown.
                Assert.True(EngineHost.RunUntil(() => StoryNavigationStore.InstanceExists && StoryNavigationStore.Instance.CurrentState == StoryNavigationStore.State.Page, 600));

                // The page's {PET} is the child's word, typed into the picker's own option: a word on the
                // profanity list is refused, another fills the text.
                const string input = "Text choice/Options/Option(Clone)/Input";
                UserInput.Type(Shown(input), "Ugly");
                // The option's own reminder object turns on for the refused word.
                Assert.True(UserInput.Find("Text choice/Options/Option(Clone)").GetComponent<StoryTextChoiceOptionRenderer>().ProfanityFilterRemainder.activeSelf);
                UserInput.Type(Shown(input), "Rex");
                Tap("Text choice/Done");
                // Single also proves that only one text choice result was recorded across the
                // refused attempt and the accepted one.
                Assert.Equal("Rex", StoryCustomizationStore.Instance.ChoicesResults.TextChoiceResults.Single().ChoiceResult);
                // Sixty steps give the page text time to be rebuilt with the choice before it is
                // read.
                EngineHost.Run(60);
                // The placeholders resolve to the avatar name, the surprise name typed earlier and
                // the word typed into the choice.
                Assert.Equal("Mia and Robo walk into the forest with a Rex.", Object.FindObjectOfType<StoryPlayerUIText>().BaseText);

                // The last page's close button saves the story on the shelf, back in Story Makers.
                Tap("Page 0/Element 2");
                // Element indices follow each page's element order in the story: one tap leaves
                // page 0, and the next closes from page 1.
                Tap("Page 1/Element 1");
                Assert.True(EngineHost.RunUntil(() => SceneManager.GetActiveScene().name == StoryMakerScenes.SceneName, 600));
                // Shown waits for the new book to be instantiated on the shelf before its label is
                // read.
                Assert.Equal("Robo and Mia", UserInput.Find(Shown("Shelf/Books/Book(Clone)/Characters")).GetComponent<Text>().text);
                Assert.Equal("Forest", StoryMakersLibraryStore.Instance.Database.Stories.Single().StoryName);

                // A tap on the book reads it back with the same names; the back key returns to the shelf.
                Tap("Shelf/Books/Book(Clone)");
                // IsReadingCreatedStory tells this reading apart from the first run, in which the
                // story was being created.
                Assert.True(EngineHost.RunUntil(() => StoryPlayContext.Current.IsReadingCreatedStory() && StoryNavigationStore.Instance.CurrentState == StoryNavigationStore.State.Page, 600));
                EngineHost.Run(30);
                Assert.Equal("Mia and Robo walk into the forest with a Rex.", Object.FindObjectOfType<StoryPlayerUIText>().BaseText);
                // Back is the device back key, after which the Story Makers scene is expected to
                // return.
                UserInput.Back();
                Assert.True(EngineHost.RunUntil(() => SceneManager.GetActiveScene().name == StoryMakerScenes.SceneName, 600));

                // Removing it asks first; OK takes it off the shelf and out of the child's saved shelf.
                Tap("Shelf/Books/Book(Clone)/Remove");
                // The message box asks before removal, and only its OK is tapped here.
                Tap("MessageBox(Clone)/Box/OK");
                Assert.Empty(StoryMakersLibraryStore.Instance.Database.Stories);
                // The shelf and the avatar are kept in the StoryMaker content folder, where the app's start moves them.
                var dir = Path.Combine(ContentManager.Instance.GetPersistentDir(ContentType.StoryMaker), Mathf.Abs(UserManagerStore.Instance.CurrentChild.ChildID).ToString());
                // A new database read from the child's folder shows that the removal reached disk,
                // not only the in-memory store.
                Assert.Empty(new StoryMakersDatabase(dir).Stories);
                Assert.Equal("Mia", new StoryMakersDatabase(dir).CurrentAvatar.Name);

                // Story Makers' close leaves to the hub: the story player it opened is no longer behind it.
                Tap("StoryMakers Canvas/Close");
                Assert.True(EngineHost.RunUntil(() => SceneManager.GetActiveScene().name == StartScenes.HubScene && !AppNavigationStore.Instance.IsTransitioning, 600));
            });
        }

        // ---------------- Create-your-own-story ----------------

        /// <summary>The customizable story root as the player scene holds it: the player, the customization store and the CYOS delegate with its choice screens.</summary>
        class Cyos
        {
            /// <summary>
            /// Renderer that takes the story and the play settings in Start.
            /// </summary>
            public StoryPlayerContentRenderer Content;
            /// <summary>
            /// The customization delegate returned by AddCustomization, which owns the three choice
            /// screens below.
            /// </summary>
            public CreateYourOwnStoryDelegate Delegate;
            public StoryImageChoiceRenderer ImageChoice;
            public StoryPathBranchChoiceRenderer PathChoice;
            public StoryTextChoiceRenderer TextChoice;
            /// <summary>
            /// File URI of the folder that story image URLs are resolved against; it is read when
            /// Start runs, so change it before Start.
            /// </summary>
            public string BaseUrl;

            /// <summary>
            /// Both stores are read through their singletons on each access, so the values reflect
            /// the state after the latest step.
            /// </summary>
            public StoryNavigationStore Nav { get { return StoryNavigationStore.Instance; } }
            public StoryCustomizationStore Store { get { return StoryCustomizationStore.Instance; } }

            public StoryPageRenderer Page
            {
                // Picks the page renderer whose page index is the navigation store's current one;
                // the result is null while that page has no renderer.
                get { return Object.FindObjectsOfType<StoryPageRenderer>().FirstOrDefault(p => p != null && p.Page != null && p.Page.Index == Nav.CurrentPageIndex); }
            }

            /// <summary>
            /// Renders as a story being created, with a named avatar and a surprise called Robot,
            /// each with an empty image resource, and with fresh progress.
            /// </summary>
            public void Start(Story story, string avatarName = "Mia")
            {
                // The base URL is set before Render so the story's images are looked up under it.
                Content.StoryBaseURL = BaseUrl;
                Content.Render(story, new StoryPlaySettings
                {
                    Language = StoryLanguage.English,
                    MyOwnStorySettings = new MyOwnStorySettings
                    {
                        Perspective = MyOwnStoryPerspective.Creating,
                        MyAvatar = new MyOwnStoryAvatar { Name = avatarName, Image = new StoryImageResource() },
                        MySurprise = new MyOwnStorySurprise { Name = "Robot", Image = new StoryImageResource() },
                    }
                }, new StoryProgress());
            }

            public void WaitForPage(int index)
            {
                // The Background child is also required, so a page counts as shown only once its
                // background object exists; the failure message reports where navigation stopped.
                Assert.True(EngineHost.RunUntil(() => Nav.CurrentState == StoryNavigationStore.State.Page && Nav.CurrentPageIndex == index && Page != null && Page.transform.Find("Background") != null, 600), "page " + index + " not shown, state " + Nav.CurrentState + " at " + Nav.CurrentPageIndex);
                // A few extra steps let the page's elements settle before tests read text or
                // sprites.
                EngineHost.Run(5);
            }

            public string Text(int element)
            {
                // Reads the base text of the element's text component, which already holds any
                // placeholder the player replaced.
                return Page.GetElementRenderer(element).GetComponentInChildren<StoryPlayerUIText>().BaseText;
            }

            public Sprite Background
            {
                get { return Page.transform.Find("Background").GetComponent<Image>().sprite; }
            }

            public void Image(string name, Color colour)
            {
                // A 4 by 4 texture has 16 pixels, so the repeated colour fills it entirely.
                var texture = new Texture2D(4, 4);
                texture.SetPixels(Enumerable.Repeat(colour, 16).ToArray());
                // Archives go in an android folder under the local path of the base URL.
                var dir = Path.Combine(new Uri(BaseUrl).LocalPath, "android");
                Directory.CreateDirectory(dir);
                // Each picture is a zip archive named img plus the name with a .png extension,
                // holding one entry called name.png, the same asset name that Img writes.
                using (var zip = ZipFile.Open(Path.Combine(dir, "img" + name + ".png"), ZipArchiveMode.Create))
                using (var s = zip.CreateEntry(name + ".png").Open())
                {
                    // The PNG bytes are written straight into the archive entry, and both usings
                    // close the entry and the archive so the file is complete before a story loads
                    // it.
                    var bytes = texture.EncodeToPNG();
                    s.Write(bytes, 0, bytes.Length);
                }
            }
        }

        static Cyos BuildCyos(params string[] profanity)
        {
            // Tagged MainCamera so that lookups through Camera.main find this camera.
            var camera = new GameObject("Main Camera", typeof(Camera)) { tag = "MainCamera" };
            camera.GetComponent<Camera>().orthographicSize = 5;
            var root = new GameObject("Customizable Story", typeof(RectTransform));
            // The root stays inactive while the player and the customization are added, so Unity
            // runs their Awake and OnEnable only after both are attached.
            root.SetActive(false);
            var content = StoryPlayerScenes.BuildPlayer(root);
            // Profanity words passed to BuildCyos go to the customization setup; the tests in this
            // class pass none.
            var cyos = CustomizableStoryScenes.AddCustomization(root, content, profanity);
            root.SetActive(true);
            // One step runs the newly enabled components before the caller starts a story.
            EngineHost.Step();

            var baseDir = Path.Combine(Application.persistentDataPath, "story");
            Directory.CreateDirectory(baseDir);
            // BaseUrl is the absolute file URI of the story folder under persistentDataPath, which
            // is where Image writes.
            return new Cyos { Content = content, Delegate = cyos, ImageChoice = cyos.StoryImageChoiceRenderer, PathChoice = cyos.StoryPathBranchChoiceRenderer, TextChoice = cyos.StoryTextChoiceRenderer, BaseUrl = new Uri(baseDir).AbsoluteUri };
        }

        /// <summary>
        /// One name fills the URL path, the asset name and the identifier, so the same string ties
        /// a story reference to the file that Image wrote.
        /// </summary>
        static string Img(string name) { return "{\"URL\":\"/img/" + name + ".png\",\"AssetName\":\"" + name + ".png\",\"UniqueIdentifier\":\"" + name + "\"}"; }

        static string Text(string text, bool charByChar = false)
        {
            // With charByChar the element also gets the enter animation object written here;
            // otherwise only the text string is set.
            return "{\"Text\":{\"String\":\"" + text + "\"}" + (charByChar ? ",\"OnEnterAnimation\":{\"Type\":8,\"Duration\":100}" : "") + "}";
        }

        /// <summary>A create-your-own story: its customization JSON and one entry per page (background, then element JSON).</summary>
        static Story CyosStory(string customization, params string[] pages)
        {
            // Pages are named p0, p1 and so on, with ids id0, id1 and so on; an empty page string
            // leaves only those two fields, as the four blank pages of the path test do.
            var pageJson = pages.Select((page, i) => "{\"Name\":\"p" + i + "\",\"Id\":\"id" + i + "\"" + (page.Length > 0 ? "," + page : "") + "}");
            // Every story has a close button image named close, so each test with a built story
            // writes a close picture.
            var json = "{\"Name\":\"Forest\",\"Type\":1,\"ExportSettings\":{\"Version\":1},\"CloseButton\":" + Img("close") +
                ",\"Customization\":{" + customization + "},\"Pages\":[" + string.Join(",", pageJson) + "]}";
            return JsonUtility.FromJson<Story>(json);
        }

        /// <summary>
        /// An image the user chooses stands in for the hero image on each page that uses it.
        /// </summary>
        [Fact]
        public void CyosChosenImageReplacesItOnLaterPages()
        {
            UnityMain.Run(() =>
            {
                var player = BuildCyos();
                // The picture contents do not matter to these checks, so every picture the story
                // names is plain grey.
                foreach (var name in new[] { "close", "hero", "red", "blue", "redpick", "bluepick" })
                    player.Image(name, Color.gray);
                // One direct-choice replacement for hero, with a red and a blue option that each
                // have their own selection thumbnail; both pages use hero as their background.
                var story = CyosStory("\"ImageChoices\":[{\"ImageToReplace\":" + Img("hero") + ",\"DirectChoiceByUser\":true,\"ChoiceOptions\":[{\"FullImage\":" + Img("red") + ",\"SelectionImage\":" + Img("redpick") + "},{\"FullImage\":" + Img("blue") + ",\"SelectionImage\":" + Img("bluepick") + "}]}]",
                    "\"BackgroundImage\":" + Img("hero"), "\"BackgroundImage\":" + Img("hero"));

                player.Start(story);
                // The page waits behind the picker until an image is chosen.
                Assert.True(EngineHost.RunUntil(() => player.ImageChoice.gameObject.activeInHierarchy, 600), "state " + player.Nav.CurrentState + " " + player.Nav.CurrentPageIndex);
                // The picker opens on option 0 and shows its selection image, not its full image.
                Assert.Same(story.Customization.ImageChoices[0].ChoiceOptions[0].SelectionImage.MainSprite, player.ImageChoice.CurrentImage.sprite);
                player.ImageChoice.GoToNextImage();
                // With two options, one move reaches the last, so the next button hides.
                Assert.False(player.ImageChoice.NextImageButton.gameObject.activeSelf);
                player.ImageChoice.ChooseCurrentImage();

                player.WaitForPage(0);
                var blue = story.Customization.ImageChoices[0].ChoiceOptions[1].FullImage;
                // Option 1's full image replaces hero here, and again on page 1.
                Assert.Same(blue.MainSprite, player.Background);
                StoryAction.GoToNextPage.Perform();
                player.WaitForPage(1);
                Assert.Same(blue.MainSprite, player.Background);
                Assert.Equal(1, player.Store.ChoicesResults.ImageChoiceResults.Single().SelectedOptionIndex);
            });
        }

        /// <summary>
        /// A path branch chosen when leaving a page leads to that branch's page, and a chosen
        /// branch is not offered again. Once every branch is read, the story goes to its end page.
        /// </summary>
        [Fact]
        public void CyosPathBranchLeadsToItsPageAndOnceEveryBranchIsReadToTheEnd()
        {
            UnityMain.Run(() =>
            {
                var player = BuildCyos();
                foreach (var name in new[] { "close", "a", "b", "c" })
                    player.Image(name, Color.gray);
                var branches = string.Join(",", new[] { "a", "b", "c" }.Select(n => "{\"DisplayTitle\":{\"String\":\"Path " + n + "\"},\"BackgroundImage\":" + Img(n) + "}"));
                // Branches are chosen when leaving pages 0, 1 and 2, only pages 1 and 2 can be
                // reached, page 3 is the end, and all four pages are blank.
                var story = CyosStory("\"StoryPath\":{\"ChooseBranchWhenLeavingPages\":[0,1,2],\"BranchPages\":[" + branches + "],\"CanGoToPages\":[1,2],\"EndStory\":3}", "", "", "", "");

                player.Start(story);
                player.WaitForPage(0);
                StoryAction.GoToNextPage.Perform();
                // Leaving the page asks for a branch first: two not yet chosen branches are offered.
                Assert.True(EngineHost.RunUntil(() => player.PathChoice.gameObject.activeInHierarchy, 60));
                // The picker opens over the current page, so navigation stays in its page state
                // while the choice is open.
                Assert.Equal(StoryNavigationStore.State.Page, player.Nav.CurrentState);
                Assert.Equal("Path a", player.PathChoice.Option1Renderer.TitleRenderer.text);
                Assert.Equal("Path b", player.PathChoice.Option2Renderer.TitleRenderer.text);
                player.PathChoice.Option1Renderer.SelectOption();

                // WentTo is the page the chosen branch led to, and a single choice leaves exactly
                // one result.
                int first = player.Store.ChoicesResults.PathBranchResults.Single().WentTo;
                Assert.Contains(first, new[] { 1, 2 });
                player.WaitForPage(first);

                // From the first branch page the remaining branch is offered (a was chosen).
                StoryAction.GoToNextPage.Perform();
                Assert.True(EngineHost.RunUntil(() => player.PathChoice.gameObject.activeInHierarchy, 60));
                Assert.Equal("Path b", player.PathChoice.Option1Renderer.TitleRenderer.text);
                player.PathChoice.Option1Renderer.SelectOption();
                // 3 - first is the other branch page: from 1 it gives 2, and from 2 it gives 1.
                player.WaitForPage(3 - first);

                // Every branch page read: leaving goes to the end page.
                StoryAction.GoToNextPage.Perform();
                player.WaitForPage(3);
            });
        }

        /// <summary>
        /// A goal reached on page 2 switches the goal text and the goal image used from then on.
        /// </summary>
        [Fact]
        public void CyosReachingAGoalChangesTheArtAndTextThatDependOnIt()
        {
            UnityMain.Run(() =>
            {
                var player = BuildCyos();
                foreach (var name in new[] { "close", "face", "sad", "glad" })
                    player.Image(name, Color.gray);
                // The goal is reaching page 2. Before it {MOOD} reads sad and the face image shows
                // as sad; after it they become happy and glad. Pages 0 and 2 show both, and page 1
                // is blank.
                var story = CyosStory("\"StoryGoals\":[{\"ReachPage\":2}]," +
                    "\"GoalTexts\":[{\"TextCodeToReplace\":\"MOOD\",\"TextWithoutAnyGoal\":\"sad\",\"TextAfterOneGoal\":\"happy\"}]," +
                    "\"GoalImages\":[{\"ImageToReplace\":" + Img("face") + ",\"ImageBeforeGoalsReached\":" + Img("sad") + ",\"ImageAfterOneGoalReached\":" + Img("glad") + "}]",
                    "\"BackgroundImage\":" + Img("face") + ",\"Elements\":[" + Text("I am {MOOD}") + "]", "", "\"BackgroundImage\":" + Img("face") + ",\"Elements\":[" + Text("I am {MOOD}") + "]");

                player.Start(story);
                player.WaitForPage(0);
                Assert.Equal("I am sad", player.Text(0));
                var goalImage = story.Customization.GoalImages[0];
                Assert.Same(goalImage.ImageBeforeGoalsReached.MainSprite, player.Background);

                StoryAction.GoToNextPage.Perform();
                player.WaitForPage(1);
                // Passing page 1 does not count, because the goal is met only on arriving at page
                // 2.
                Assert.Equal(0, player.Store.NumGoalsReached);
                StoryAction.GoToNextPage.Perform();
                player.WaitForPage(2);
                Assert.Equal(1, player.Store.NumGoalsReached);
                // Page 2 uses the same text and background as page 0, so the change comes from the
                // goal alone.
                Assert.Equal("I am happy", player.Text(0));
                Assert.Same(goalImage.ImageAfterOneGoalReached.MainSprite, player.Background);
            });
        }

        /// <summary>
        /// Plays the castle template from StreamingAssets through the picker, the crossroads, both
        /// paths and the goal page.
        /// </summary>
        [Fact]
        public void CyosCastleTemplateHasAHeroToPickTwoPathsAndAGoalThatOpensTheDoor()
        {
            UnityMain.Run(() =>
            {
                var player = BuildCyos();
                var folder = Path.Combine(EngineHost.ProjectRoot, "001_PeldaNor", "StreamingAssets", "StoryMakers", "castle");
                // BaseUrl is moved to the template folder before Start, so the template's images
                // load from there.
                player.BaseUrl = new Uri(folder).AbsoluteUri;
                var story = JsonUtility.FromJson<Story>(File.ReadAllText(Path.Combine(folder, "story.json")));
                player.Start(story);
                Assert.True(EngineHost.RunUntil(() => player.ImageChoice.gameObject.activeInHierarchy, 600));
                // Next and then Select picks the picker's second option, the one the background
                // check below expects.
                UserInput.Tap("Image choice/Next");
                UserInput.Tap("Image choice/Select");
                player.WaitForPage(0);
                Assert.Same(story.Customization.ImageChoices[0].ChoiceOptions[1].FullImage.MainSprite, player.Background);
                Assert.Equal("Mia and Robot come to the castle. The door is locked.", player.Text(0));

                // Leaving the crossroads page asks for a path; both branch pages are read, then the end.
                UserInput.Tap("Page 0/Element 2");
                player.WaitForPage(1);
                UserInput.Tap("Page 1/Element 2");
                // Option 1 is the first branch offered, and WentTo records which page it led to.
                UserInput.Tap("Path choice/Option 1");
                var first = player.Store.ChoicesResults.PathBranchResults.Single().WentTo;
                player.WaitForPage(first);
                // Only the tail of the element's path is given, which matches the branch page now
                // shown.
                UserInput.Tap("Element 2");
                UserInput.Tap("Path choice/Option 1");
                // 5 - first is the other branch page when the branches are pages 2 and 3: from 2
                // it gives 3, and from 3 it gives 2.
                player.WaitForPage(5 - first);
                UserInput.Tap("Element 2");
                // After both branches the story goes to its end page, index 4.
                player.WaitForPage(4);
                Assert.Equal(1, player.Store.NumGoalsReached);
                Assert.Equal("The castle door is open. The end.", player.Text(0));
                Assert.Same(story.Customization.GoalImages[0].ImageAfterOneGoalReached.MainSprite, player.Background);
            });
        }
    }
}
