/*
 * Each test builds a scene with BuildScene and plays a two-page story from PlayGame, whose game
 * page loads its pictures from zip bundles Image writes under persistentDataPath and reaches
 * through a file: base URL. The game is then driven with simulated taps and drags from
 * PointerInput and UserInput while EngineHost.RunUntil steps frames, and the assertions read the
 * game's singleton store for its state, score and events. Where a game picks at random,
 * UnityEngine.Random is reseeded on every frame of the wait so that the same items come out on
 * each run. Most game tests end by waiting for page 1; the last test plays a story served by
 * LoopbackServer over HTTP.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using FluxUnity;
using PeldaNor.StoryPlayer;
using PeldaNorPlayer;
using StoryPlayer;
using StoryPlayer.Arkanoid;
using StoryPlayer.BucketGame;
using StoryPlayer.DrawingActivity;
using StoryPlayer.JigsawPuzzle;
using StoryPlayer.MemoryGame;
using StoryPlayer.OnBoarding;
using StoryPlayer.SlidePuzzle;
using StoryPlayer.WhacGame;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The story mini-games: a game page instantiates its game from the player's prefabs, hands it the
    /// page's parameters and starts it; a win moves the story on, a loss runs the game's lost action.
    /// </summary>
    public class StoryGamesTests
    {
        /// <summary>
        /// Holds the rendered content and the file: URL that stories are loaded from;
        /// StoryNavigationStore is read through Nav.
        /// </summary>
        class Player
        {
            public StoryPlayerContentRenderer Content;
            public string BaseUrl;
            public StoryNavigationStore Nav { get { return StoryNavigationStore.Instance; } }

            public void WaitForPage(int index)
            {
                // Up to 900 frames for the page to show; the message names the state reached if it
                // never does.
                Assert.True(EngineHost.RunUntil(() => Nav.CurrentState == StoryNavigationStore.State.Page && Nav.CurrentPageIndex == index, 900), "page " + index + " not shown, state " + Nav.CurrentState);
                // Three more frames run before returning, after the page is shown.
                EngineHost.Run(3);
            }

            /// <summary>Writes an image bundle where the resolver sends "/img/{name}.png".</summary>
            public string Image(string name, int width = 64, int height = 64, Color? fill = null)
            {
                // Turns the file: URL back into a folder path; bundles go in its "android"
                // subfolder.
                var dir = Path.Combine(new Uri(BaseUrl).LocalPath, "android");
                Directory.CreateDirectory(dir);
                var texture = new Texture2D(width, height);
                // Without fill, the texture's pixels are left as created.
                if (fill != null) texture.SetPixels(Enumerable.Repeat(fill.Value, width * height).ToArray());
                var bytes = texture.EncodeToPNG();
                // The bundle file is "img" plus the name plus ".png", while the returned URL is
                // "/img/name.png".
                var path = Path.Combine(dir, "img" + name + ".png");
                // A name already written keeps its first bundle: a later call with another size or
                // fill does not replace it.
                if (!File.Exists(path))
                    using (var zip = ZipFile.Open(path, ZipArchiveMode.Create))
                    using (var s = zip.CreateEntry(name + ".png").Open())
                        s.Write(bytes, 0, bytes.Length);
                // Returns a resource object with URL and AssetName, ready to splice into story
                // JSON.
                return "{\"URL\":\"/img/" + name + ".png\",\"AssetName\":\"" + name + ".png\"}";
            }

            /// <summary>Plays a story whose first page is a game of the kind and whose second page is plain.</summary>
            public Story PlayGame(StoryGameKind kind, string field, string game)
            {
                // Type 1 marks a game page, GameType is the kind's integer value and field is the
                // property holding the game settings; for example Memory with "MemoryGame" gives
                // "GameType":<Memory's value>,"MemoryGame":{...}. The second page has only a name.
                var json = "{\"Name\":\"Games\",\"ExportSettings\":{\"Version\":1},\"CloseButton\":" + Image("close") + ",\"Pages\":[" +
                    "{\"Name\":\"game\",\"Type\":1,\"GameType\":" + (int)kind + ",\"" + field + "\":" + game + "},{\"Name\":\"after\"}]}";
                var story = JsonUtility.FromJson<Story>(json);
                // Set before Render so the relative "/img/..." URLs resolve under the story
                // folder.
                Content.StoryBaseURL = BaseUrl;
                Content.Render(story, new StoryPlaySettings { Language = StoryLanguage.English }, new StoryProgress());
                WaitForPage(0);
                return story;
            }
        }

        static Player BuildScene()
        {
            // Tagged MainCamera so Camera.main finds it; DragPiece, Drag and the slide test
            // convert world points to screen points with it.
            var camera = new GameObject("Main Camera", typeof(Camera)) { tag = "MainCamera" };
            camera.GetComponent<Camera>().orthographic = true;
            // An orthographic size of 5 at y 0 shows world y from -5 to 5; Drop's y > 6 check is
            // above that view.
            camera.GetComponent<Camera>().orthographicSize = 5;
            camera.transform.position = new Vector3(0, 0, -10);
            new GameObject("EventSystem").AddComponent<EventSystem>();
            var root = new GameObject("StoryPlayer", typeof(RectTransform));
            // Inactive while BuildPlayer adds components, so none of them starts before the whole
            // hierarchy exists; activated afterward, then one frame is stepped.
            root.SetActive(false);
            var content = StoryPlayerScenes.BuildPlayer(root);
            root.SetActive(true);
            EngineHost.Step();
            var baseDir = Path.Combine(Application.persistentDataPath, "story");
            Directory.CreateDirectory(baseDir);
            // BaseUrl is the story folder as a file: URI, the form Image turns back into a path.
            return new Player { Content = content, BaseUrl = new Uri(baseDir).AbsoluteUri };
        }

        static void Dispatch(IFluxAction action)
        {
            FluxDispatcher<SPDispatcher>.Instance.Dispatch(action);
        }

        /// <summary>
        /// Wraps s as a text object; s must hold no quote or backslash, since it is not escaped.
        /// </summary>
        static string Text(string s) { return "{\"String\":\"" + s + "\"}"; }

        [Fact]
        public void QuizRightAnswersAdvanceAWrongOneIsMarkedTheLastWins()
        {
            UnityMain.Run(() =>
            {
                var player = BuildScene();
                // One right and one wrong answer; the question is used twice, so the quiz has two
                // questions.
                var question = "{\"Question\":" + Text("Q") + ",\"CorrectAnswer\":" + Text("yes") + ",\"OtherAnswers\":[" + Text("no") + "],\"ExtraInfo\":{}}";
                player.PlayGame(StoryGameKind.Quizz, "QuizzGame", "{\"AnswerImage\":" + player.Image("answer") + ",\"QuizzTitle\":" + Text("Quiz") +
                    ",\"Questions\":[" + question + "," + question + "]}");

                var store = QuizGameStore.Instance;
                Assert.Equal(MiniGameState.Playing, store.GameState);
                var wrong = 0;
                store.OnWrongAnswer.AddListener(() => wrong++);
                // Finds the active answer control showing the given text and returns its button.
                Func<string, Button> answer = text => UnityEngine.Object.FindObjectsOfType<QuizAnswerControl>()
                    .First(c => c.gameObject.activeInHierarchy && c.AnswerText.text == text).GetComponent<Button>();
                // Waits until both answers of the current question are shown.
                Assert.True(EngineHost.RunUntil(() => UnityEngine.Object.FindObjectsOfType<QuizAnswerControl>().Count(c => c.gameObject.activeInHierarchy) == 2, 300));
                // The first text component under the quiz renderer shows the title.
                Assert.Equal("Quiz", UnityEngine.Object.FindObjectOfType<QuizGameRenderer>().GetComponentsInChildren<StoryPlayerUIText>()[0].text);

                PointerInput.Tap(answer("no").gameObject, UserInput.Frame);
                // A wrong tap is counted once and the quiz stays on the same question.
                Assert.Equal(1, wrong);
                PointerInput.Tap(answer("yes").gameObject, UserInput.Frame);
                // The right answer moves CurrentQuiz from 0 to 1.
                Assert.True(EngineHost.RunUntil(() => store.CurrentQuiz == 1, 300));
                // The condition is never true, so this runs 60 frames and ignores the result,
                // letting the next question settle.
                EngineHost.RunUntil(() => false, 60);
                PointerInput.Tap(answer("yes").gameObject, UserInput.Frame);
                // The right answer to the last question closes the game, and the story moves to
                // page 1.
                Assert.True(EngineHost.RunUntil(() => store.GameState == MiniGameState.Closed, 300));
                player.WaitForPage(1);
            });
        }

        [Fact]
        public void DrawingColoursPickedAndMixedFillTheShapeTheLinesClose()
        {
            UnityMain.Run(() =>
            {
                var player = BuildScene();
                // Two palette colours, red and blue, a white 64×64 page and tool sizes of 90 and
                // 80.
                player.PlayGame(StoryGameKind.DrawingActivity, "DrawingActivityGame", "{\"ColorPalette\":[{\"r\":255,\"g\":0,\"b\":0,\"a\":255},{\"r\":0,\"g\":0,\"b\":255,\"a\":255}]," +
                    "\"ColoringPage\":" + player.Image("page", 64, 64, Color.white) + ",\"RubberIcon\":" + player.Image("rubber") + ",\"BucketIcon\":" + player.Image("bucket") + ",\"BucketToolSize\":{\"Width\":90,\"Height\":90},\"RubberToolSize\":{\"Width\":80,\"Height\":80}}");
                var store = DAStore.Instance;
                Assert.Equal(MiniGameState.Playing, store.GameState);
                // The bucket tool's width comes from BucketToolSize (90), and the bucket is the
                // starting tool.
                Assert.Equal(90, store.BucketToolElement.preferredWidth);
                Assert.Equal(DAStore.Tool.Bucket, store.SelectedTool);

                // The palette's swatches pick red, then blue; the mixer mixes them.
                UserInput.Tap("Palette/Container/Color 0");
                UserInput.Tap("Palette/Container/Color 1");
                UserInput.Tap("Drawing Activity Game(Clone)/Mixer");
                Color32 mixed = store.CurrentColor;
                // Red and blue mixed have red and blue but no green.
                Assert.True(mixed.r > 0 && mixed.b > 0 && mixed.g == 0);
                // The mixer's left image shows the mixed colour.
                Assert.Equal((Color)mixed, UserInput.Find("Mixer/Left").GetComponent<Image>().color);
                // A tap on the page fills the white area under it.
                UserInput.Tap("Page Container/Page");
                var shown = (Texture2D)UserInput.Find("Page Container/Page").GetComponent<RawImage>().texture;
                // A tap on the white page fills it: the centre pixel takes the mixed colour.
                Assert.Equal(mixed, (Color32)shown.GetPixel(shown.width / 2, shown.height / 2));

                // a white page split by a black line: the fill stops at the line
                var page = new Texture2D(8, 8);
                for (var x = 0; x < 8; x++)
                    for (var y = 0; y < 8; y++)
                        page.SetPixel(x, y, x == 4 ? Color.black : Color.white);
                var drawing = new DrawableTextureContainer(page, new Rect(0, 0, 8, 8), true, false);
                Assert.True(drawing.UsePaintBucketTool(1, 1, store.CurrentColor));
                // With index row * 8 + column, index 10 is column 2 of row 1, on the start side of
                // the line, so it is filled; index 14 is column 6, beyond the line, so it stays
                // white.
                Assert.Equal(mixed, drawing.Pixels[1 * 8 + 2]);
                Assert.Equal(DrawableTextureContainer.White, drawing.Pixels[1 * 8 + 6]);

                UserInput.Tap("Tools/Rubber");
                // A tap on the rubber selects it.
                Assert.Equal(DAStore.Tool.Rubber, store.SelectedTool);
            });
        }

        [Fact]
        public void GamePagesMapTheirKindAndValidateTheirSettings()
        {
            UnityMain.Run(() =>
            {
                // Pages with game types 8, 2, 4 and 1 take the Whac, Memory, Arkanoid and Bucket
                // games in that order; the fifth page has Type 0 and, despite its GameType 8, no
                // game.
                var story = JsonUtility.FromJson<Story>("{\"Pages\":[{\"Type\":1,\"GameType\":8,\"WhacGame\":{\"ItemsToWhac\":[],\"TargetScore\":4}}," +
                    "{\"Type\":1,\"GameType\":2,\"MemoryGame\":{\"CardImages\":[{\"URL\":\"/a.png\"}]}},{\"Type\":1,\"GameType\":4,\"ArkanoidGame\":{\"Blocks\":[{\"BlockImageResource\":{\"URL\":\"/b.png\"},\"IsIndestructible\":true}]}}," +
                    "{\"Type\":1,\"GameType\":1,\"BucketGame\":{\"ItemsToCatch\":[],\"TargetScore\":0}},{\"Type\":0,\"GameType\":8}]}");
                Assert.IsType<StoryWhacGame>(story.Pages[0].Game);
                Assert.IsType<StoryMemoryGame>(story.Pages[1].Game);
                Assert.IsType<StoryArkanoidGame>(story.Pages[2].Game);
                Assert.IsType<StoryBucketGame>(story.Pages[3].Game);
                Assert.Null(story.Pages[4].Game);
                foreach (var page in story.Pages.Take(4))
                    Assert.NotEmpty(page.Game.Validate().Errors);
                Assert.Equal(2, story.Pages[2].Game.Validate().Errors.Count);
                // The Arkanoid settings give two errors and the Bucket ones three.
                Assert.Equal(3, story.Pages[3].Game.Validate().Errors.Count);

                var whac = (WhacGameParams)story.Pages[0].Game.GameParams;
                Assert.Equal(4, whac.TargetScore);
                // Difficulty is missing from the JSON and comes out as Easy.
                Assert.Equal(MinigameDifficulty.Easy, whac.Difficulty);
                Assert.Same(StoryAction.None, story.Pages[0].Game.OnGameLost);
                // Assert.Same: OnGameLost is a shared StoryAction, None for the Whac page and
                // ReloadPage for the Arkanoid page.
                Assert.Same(StoryAction.ReloadPage, story.Pages[2].Game.OnGameLost);
            });
        }

        [Fact]
        public void PoolsHandBackTheirCopiesAndGoWithTheirParent()
        {
            UnityMain.Run(() =>
            {
                var bin = new GameObject("Recycle Bin");
                var prefab = new GameObject("Card", typeof(RectTransform));
                // The bin is the pool's parent, so destroying the bin ends the pool.
                PoolingSystem.PoolManager.CreatePool("Cards", prefab.transform, 2, false, 0, bin.transform);
                Assert.True(PoolingSystem.PoolManager.ContainsPool("Cards"));
                var first = PoolingSystem.PoolManager.Pools["Cards"].Spawn(prefab.transform);
                Assert.True(first.gameObject.activeSelf);
                PoolingSystem.PoolManager.Pools["Cards"].Despawn(first);
                // Despawn deactivates the copy rather than destroying it.
                Assert.False(first.gameObject.activeSelf);
                // The next spawn returns the same despawned copy.
                Assert.Same(first, PoolingSystem.PoolManager.Pools["Cards"].Spawn(prefab.transform));

                UnityEngine.Object.Destroy(bin);
                EngineHost.Step();
                // One frame after the bin is destroyed, the pool is gone.
                Assert.False(PoolingSystem.PoolManager.ContainsPool("Cards"));
            });
        }

        /// <summary>Shows the game's hint as its board does, then checks that the first move hides it.</summary>
        static void AssertHintHiddenBy(Action firstMove)
        {
            // Shows the hint at the world origin, then checks that it shows before the move.
            OnBoardingControl.Instance.ShowClickHoverWorldPosition(Vector3.zero);
            Assert.True(OnBoardingControl.Instance.Showing);
            firstMove();
            Assert.False(OnBoardingControl.Instance.Showing);
        }

        static void Tap(MemCard card)
        {
            PointerInput.Tap(card.gameObject, UserInput.Frame);
        }

        [Fact]
        public void MemoryMatchingCardsStayOpenOthersCloseAllPairsWin()
        {
            UnityMain.Run(() =>
            {
                var player = BuildScene();
                // Three images give six cards, two of each; ShowOnBoarding turns the hints on.
                player.PlayGame(StoryGameKind.Memory, "MemoryGame", "{\"CardImages\":[" + player.Image("cat") + "," + player.Image("dog") + "," + player.Image("cow") + "],\"CardBackImage\":" + player.Image("back") + ",\"ShowOnBoarding\":true}");
                var store = MemGameStore.Instance;
                Assert.Equal(MiniGameState.Playing, store.GameState);
                var board = UnityEngine.Object.FindObjectOfType<MemBoardRenderer>();
                // Up to 600 frames for the board to deal.
                Assert.True(EngineHost.RunUntil(() => board.Ready, 600), "cards not dealt");
                var cards = UnityEngine.Object.FindObjectsOfType<MemCard>().Where(c => c.gameObject.activeInHierarchy).ToList();
                Assert.Equal(6, cards.Count);
                var results = new System.Collections.Generic.List<bool>();
                // OnUnlockSuccess passes true for a matched pair and false for a miss; results
                // keeps them in order.
                store.OnUnlockSuccess.AddListener(results.Add);

                // a power falls five seconds into the game (this seed, set each frame, makes it the reveal-pair one); a tap on it shows one pair for a while
                MemGamePowerUp power = null;
                // The wait returns as soon as the power appears, and power keeps it.
                Assert.True(EngineHost.RunUntil(() => { UnityEngine.Random.InitState(5); return (power = UnityEngine.Object.FindObjectOfType<MemGamePowerUp>()) != null; }, 600));
                PointerInput.Tap(power.gameObject, UserInput.Frame);
                var shown = cards.Where(c => !c.IsFaceDown).ToList();
                Assert.Equal(2, shown.Count);
                // The power shows exactly two face-up cards, and they share an ID.
                Assert.Equal(shown[0].ID, shown[1].ID);
                // Waits for the power to end and every card to turn face down, then runs 60 more
                // frames.
                Assert.True(EngineHost.RunUntil(() => !board.HasPowerActive && cards.All(c => c.IsFaceDown), 600));
                EngineHost.RunUntil(() => false, 60);

                var first = cards[0];
                // The first card with another ID makes a sure mismatch.
                var other = cards.First(c => c.ID != first.ID);
                Tap(first);
                Tap(other);
                Assert.True(EngineHost.RunUntil(() => results.Count == 1, 300));
                // The mismatch reports false, both cards turn back, and the second hint step is
                // marked completed.
                Assert.False(results[0]);
                Assert.True(EngineHost.RunUntil(() => first.IsFaceDown && other.IsFaceDown, 300));
                Assert.True(OnBoardingStore.Instance.MemorySecondOnBoardCompleted);

                var matched = 0;
                // IDs of the missed pair first, then the rest; Distinct keeps each pair once, so
                // cards with IDs A,B,A,C,B,C and first A, other B give A, B, C.
                foreach (var id in new[] { first.ID, other.ID }.Concat(cards.Select(c => c.ID)).Distinct().ToList())
                {
                    var pair = cards.Where(c => c.ID == id).ToList();
                    // The result is ignored: this just runs 30 frames before each pair.
                    EngineHost.RunUntil(() => false, 30);
                    Tap(pair[0]);
                    Tap(pair[1]);
                    matched++;
                    // Waits until the number of true results equals the pairs matched so far; a
                    // matched card stays face up.
                    Assert.True(EngineHost.RunUntil(() => results.Count(r => r) == matched, 300));
                    Assert.False(pair[0].IsFaceDown);
                }
                // The last match closes the game.
                Assert.Equal(MiniGameState.Closed, store.GameState);
                player.WaitForPage(1);
            });
        }

        [Fact]
        public void MemoryPairPowerTakenWhileTheLastPairMatchesStillEndsTheGame()
        {
            UnityMain.Run(() =>
            {
                var player = BuildScene();
                player.PlayGame(StoryGameKind.Memory, "MemoryGame", "{\"CardImages\":[" + player.Image("cat") + "," + player.Image("dog") + "," + player.Image("cow") + "],\"CardBackImage\":" + player.Image("back") + "}");
                var store = MemGameStore.Instance;
                var board = UnityEngine.Object.FindObjectOfType<MemBoardRenderer>();
                Assert.True(EngineHost.RunUntil(() => board.Ready, 600), "cards not dealt");
                var cards = UnityEngine.Object.FindObjectsOfType<MemCard>().Where(c => c.gameObject.activeInHierarchy).ToList();
                var matched = 0;
                // Counts only successes; misses are ignored.
                store.OnUnlockSuccess.AddListener(right => { if (right) matched++; });

                // the reveal-pair power falls (as above) and is kept until the last pair is being matched: no card is face down then
                MemGamePowerUp power = null;
                Assert.True(EngineHost.RunUntil(() => { UnityEngine.Random.InitState(5); return (power = UnityEngine.Object.FindObjectOfType<MemGamePowerUp>()) != null; }, 600));
                // Groups the six cards by ID into three pairs.
                var pairs = cards.GroupBy(c => c.ID).Select(g => g.ToList()).ToList();
                foreach (var pair in pairs)
                {
                    EngineHost.RunUntil(() => false, 30);
                    Tap(pair[0]);
                    Tap(pair[1]);
                    // The power is tapped right after both cards of the last pair, when no card is
                    // face down.
                    if (pair == pairs.Last()) PointerInput.Tap(power.gameObject, UserInput.Frame);
                    // The count of matches must reach the pair's position plus one; the third pair
                    // waits for 3.
                    Assert.True(EngineHost.RunUntil(() => matched == pairs.IndexOf(pair) + 1, 300));
                }
                Assert.Equal(MiniGameState.Closed, store.GameState);
                player.WaitForPage(1);
            });
        }

        [Fact]
        public void BucketGoodCatchesScoreBadOnesCostAShieldProtectsTheTargetWins()
        {
            UnityMain.Run(() =>
            {
                var player = BuildScene();
                // Seeded before the game starts so its first random picks come out the same each
                // run.
                UnityEngine.Random.InitState(6);
                // Target 3, +2 for a good catch, -1 for a bad one.
                player.PlayGame(StoryGameKind.Bucket, "BucketGame", "{\"PaddleImage\":" + player.Image("paddle") + ",\"ItemsToCatch\":[" + player.Image("apple") + "],\"DangersToPrevent\":[" + player.Image("rock") +
                    "],\"TargetScore\":3,\"ItemScore\":2,\"DangerScore\":1,\"ShowOnBoarding\":true}");
                var store = BucketGameStore.Instance;
                Assert.Equal(MiniGameState.Playing, store.GameState);
                Assert.Equal(3, store.TargetScore);
                // The paddle shows the first sprite of the store's paddle animation.
                Assert.Same(store.PaddleAnimatedSprite.SpriteList[0], UnityEngine.Object.FindObjectOfType<BucketGamePaddleRenderer>().PaddleSpriteRenderer.sprite);
                var catches = 0;
                // Counts every catch, good or bad, since the argument is ignored.
                store.OnItemCatch.AddListener(bad => catches++);

                // the paddle dragged to x 2.8, where the spawns below drop; its trigger takes what falls on it
                AssertHintHiddenBy(() => UserInput.Drag("Bucket Game(Clone)/Drag Area", 400, 300, 700, 300));
                Drop(12, () => catches == 1);
                // A good catch: 0 + 2 = 2, then a bad one: 2 - 1 = 1.
                Assert.Equal(2, store.CurrentScore);
                Drop(7, () => catches == 2);
                Assert.Equal(1, store.CurrentScore);
                // a shield power taken, the next bad item costs nothing; a good one reaches the target
                Drop(1334, () => UnityEngine.Object.FindObjectOfType<BucketPowerItem>() == null);
                Drop(7, () => catches == 3);
                // With the shield, the bad catch leaves the score at 1.
                Assert.Equal(1, store.CurrentScore);
                Drop(12, () => catches == 4);
                // 1 + 2 = 3 reaches the target and closes the game.
                Assert.Equal(MiniGameState.Closed, store.GameState);
                player.WaitForPage(1);
            });
        }

        /// <summary>
        /// Runs until the next spawn drops above the paddle, then until the condition holds. The random seed, set each
        /// frame, picks what a spawn drops: 12 a good item, 7 a bad one, 1334 a shield power; 6, set between, far away.
        /// </summary>
        static void Drop(int seed, Func<bool> until)
        {
            // Reseeds each frame and waits up to 60 frames for an item above y 6 within 0.5 of x
            // 2.8.
            Assert.True(EngineHost.RunUntil(() => { UnityEngine.Random.InitState(seed); return UnityEngine.Object.FindObjectsOfType<MonoBehaviour>()
                .Any(m => (m is BucketDropItem || m is BucketPowerItem) && m.transform.position.y > 6 && Mathf.Abs(m.transform.position.x - 2.8f) < 0.5f); }, 60));
            // Reseeds with 6 each frame, so other spawns fall elsewhere, until the condition holds
            // or 600 frames pass.
            Assert.True(EngineHost.RunUntil(() => { UnityEngine.Random.InitState(6); return until(); }, 600));
        }

        /// <summary>
        /// One block definition with 1 health point, 5 points per block, and the given number of
        /// lives.
        /// </summary>
        static string Arkanoid(Player player, int lives)
        {
            return "{\"Blocks\":[{\"BlockImageResource\":" + player.Image("block") + ",\"HealthPoints\":1}],\"PaddleImage\":" + player.Image("paddle") +
                ",\"BallImage\":" + player.Image("ball") + ",\"Lives\":" + lives + ",\"ItemScore\":5,\"ShowOnBoarding\":true}";
        }

        [Fact]
        public void ArkanoidBlocksScoreAndClearingThemWins()
        {
            UnityMain.Run(() =>
            {
                var player = BuildScene();
                player.PlayGame(StoryGameKind.Arkanoid, "ArkanoidGame", Arkanoid(player, 3));
                var store = ArkanoidStore.Instance;
                Assert.Equal(MiniGameState.Playing, store.GameState);
                // Three lives show as three life images.
                Assert.Equal(3, store.CurrentLives);
                // The paddle holds its ball, the lives show, and the drag hint comes a second later.
                var paddle = UnityEngine.Object.FindObjectOfType<ArkanoidPaddleRenderer>();
                Assert.NotNull(UnityEngine.Object.FindObjectOfType<ArkanoidBall>());
                Assert.Equal(3, UnityEngine.Object.FindObjectsOfType<ArkanoidLifeImage>().Length);
                // Up to 120 frames for the hint.
                Assert.True(EngineHost.RunUntil(() => OnBoardingControl.Instance.Showing, 120));
                var blocks = UnityEngine.Object.FindObjectsOfType<ArkanoidBlock>().Where(b => b.gameObject.activeInHierarchy).ToList();
                Assert.NotEmpty(blocks);
                // Every active block counts as generated.
                Assert.Equal(blocks.Count, store.GeneratedBlocks);
                // A drag on the play area moves the paddle and hides the hint; its press launches the ball, which breaks the blocks it flies into.
                float x = paddle.transform.position.x;
                UserInput.Drag("Arkanoid Game(Clone)/Drag Area", 400, 300, 700, 300);
                // The drag from x 400 to 700 moves the paddle right.
                Assert.True(paddle.transform.position.x > x);
                Assert.False(OnBoardingControl.Instance.Showing);
                Assert.True(EngineHost.RunUntil(() => store.CurrentScore > 0, 300));
                // 5 points for each block already broken, that is inactive.
                Assert.Equal(5 * blocks.Count(b => !b.gameObject.activeSelf), store.CurrentScore);
                // the blocks it has not reached yet
                foreach (var block in blocks.Where(b => b.gameObject.activeSelf))
                    block.DamageBlock();
                Assert.Equal(5 * blocks.Count, store.CurrentScore);
                // The score text ends with the total, 5 times the block count.
                Assert.EndsWith((5 * blocks.Count).ToString(), UnityEngine.Object.FindObjectOfType<ArkanoidScoreRenderer>().ScoreText.text);
                // Clearing every block wins, so the story moves to page 1.
                player.WaitForPage(1);
            });
        }

        [Fact]
        public void ArkanoidLosingEveryBallLosesAndReloadsThePage()
        {
            UnityMain.Run(() =>
            {
                var player = BuildScene();
                player.PlayGame(StoryGameKind.Arkanoid, "ArkanoidGame", Arkanoid(player, 2));
                var store = ArkanoidStore.Instance;
                // A drag's press launches the ball up to a side while the paddle moves a little: the ball breaks a block,
                // bounces off it and the side wall and falls past the paddle into the bottom trigger; a new ball waits on the paddle.
                for (int lives = 1; lives >= 0; lives--)
                {
                    // Waits for a ball on the paddle before each launch.
                    Assert.True(EngineHost.RunUntil(() => UnityEngine.Object.FindObjectOfType<ArkanoidBall>() != null, 200));
                    // A short drag near the right of the screen, from x 960 to 1060.
                    UserInput.Drag("Arkanoid Game(Clone)/Drag Area", 960, 300, 1060, 300);
                    Assert.True(EngineHost.RunUntil(() => store.CurrentLives == lives, 600));
                }
                // Each lost ball broke one block first: 2 blocks × 5 = 10.
                Assert.Equal(2 * 5, store.CurrentScore);
                Assert.Equal(MiniGameState.Closed, store.GameState);
                // The loss reloads the page, so navigation passes through Loading and back to page
                // 0.
                Assert.True(EngineHost.RunUntil(() => player.Nav.CurrentState == StoryNavigationStore.State.Loading, 200));
                player.WaitForPage(0);
                // The reloaded page has a new store, playing again with its 2 lives.
                Assert.True(EngineHost.RunUntil(() => ArkanoidStore.InstanceExists && ArkanoidStore.Instance != store && ArkanoidStore.Instance.GameState == MiniGameState.Playing, 600));
                Assert.Equal(2, ArkanoidStore.Instance.CurrentLives);
            });
        }

        /// <summary>A finger's drag of a piece so that it lies on target: the piece hangs above the finger by 0.85 of its height.</summary>
        static void DragPiece(JigsawPuzzlePieceRenderer piece, Vector3 target)
        {
            var camera = Camera.main;
            // The screen target is lowered by 0.85 of the piece's height, so the piece itself ends
            // on target.
            var to = camera.WorldToScreenPoint(target) - new Vector3(0, piece.Dimensions.height * 0.85f, 0);
            // Drags from the piece's current screen point in 4 steps, then runs 30 frames.
            PointerInput.Drag(piece.gameObject, camera.WorldToScreenPoint(piece.transform.position), to, 4, UserInput.Frame);
            EngineHost.RunUntil(() => false, 30);
        }

        [Fact]
        public void JigsawMatchedPiecesCountWrongOnesAreRefusedAllPlacedWins()
        {
            UnityMain.Run(() =>
            {
                var player = BuildScene();
                player.PlayGame(StoryGameKind.JigsawPuzzle, "JigsawPuzzleGame", "{\"PuzzleColumns\":2,\"PuzzleRows\":2,\"PuzzleImage\":" + player.Image("puzzle") + ",\"ShowOnBoarding\":true}");
                var store = JigsawPuzzleStore.Instance;
                // A 2×2 puzzle has 4 pieces to place.
                Assert.Equal(4, store.PuzzleTotalScore);
                var refused = 0;
                store.OnPiecePlacedFailed.AddListener(() => refused++);
                // The hint shows once the pieces are scrambled; 40 more frames follow.
                Assert.True(EngineHost.RunUntil(() => OnBoardingControl.Instance.Showing, 400), "not scrambled");
                EngineHost.RunUntil(() => false, 40);
                // Only initialized pieces are puzzle pieces.
                var pieces = UnityEngine.Object.FindObjectsOfType<JigsawPuzzlePieceRenderer>().Where(p => p.Initialized).ToList();
                Assert.Equal(4, pieces.Count);

                // dropped on the board but on another piece's place: refused, back where it lay
                DragPiece(pieces[0], pieces[1].PuzzlePosition);
                // Dropped on another piece's place: refused, no score, and the hint still shows.
                Assert.Equal(1, refused);
                Assert.Equal(0, store.PuzzleScore);
                Assert.True(OnBoardingControl.Instance.Showing);
                // dropped clear of the board at the right edge: in the top quarter (the close button's corner) refused, lower down it stays
                var camera = Camera.main;
                // 100 px from the right and 150 from the top, at depth 8: the corner area, so the
                // drop is refused.
                DragPiece(pieces[0], camera.ScreenToWorldPoint(new Vector3(Screen.width - 100, Screen.height - 150, 8)));
                Assert.Equal(2, refused);
                var lower = camera.ScreenToWorldPoint(new Vector3(Screen.width - 100, Screen.height - 380, 8));
                // 380 px from the top is lower: the piece stays there, within 0.1.
                DragPiece(pieces[0], lower);
                Assert.Equal(2, refused);
                Assert.True(Vector2.Distance(lower, pieces[0].transform.position) < 0.1f);
                foreach (var piece in pieces)
                    DragPiece(piece, piece.PuzzlePosition);
                Assert.Equal(4, store.PuzzleScore);
                Assert.False(OnBoardingControl.Instance.Showing);
                // All four placed closes the game and hides the hint.
                Assert.Equal(MiniGameState.Closed, store.GameState);
                player.WaitForPage(1);
            });
        }

        /// <summary>A finger's drag from piece a onto piece b (the input manager takes swipes of 200 px on), and a wait for the slide.</summary>
        static void Drag(Component a, Component b)
        {
            var camera = Camera.main;
            // Drags from a's screen point to b's in 4 steps, then runs 40 frames for the slide.
            PointerInput.Drag(a.gameObject, camera.WorldToScreenPoint(a.transform.position), camera.WorldToScreenPoint(b.transform.position), 4, UserInput.Frame);
            EngineHost.RunUntil(() => false, 40);
        }

        [Fact]
        public void SlidePuzzleSwapsOnlyNeighboursAndTheSolvedOrderWins()
        {
            UnityMain.Run(() =>
            {
                var player = BuildScene();
                // A 600×600 picture cut into 2×2 pieces.
                player.PlayGame(StoryGameKind.SlidePuzzle, "SlidePuzzleGame", "{\"PuzzleColumns\":2,\"PuzzleRows\":2,\"PuzzleImage\":" + player.Image("slide", 600, 600) + ",\"ShowOnBoarding\":true}");
                var store = SlidePuzzleStore.Instance;
                Assert.True(EngineHost.RunUntil(() => OnBoardingControl.Instance.Showing, 400), "not scrambled");
                EngineHost.RunUntil(() => false, 40);
                var pieces = UnityEngine.Object.FindObjectsOfType<SlidePuzzlePieceRenderer>().Where(p => p.gameObject.activeInHierarchy).ToList();
                Assert.Equal(4, pieces.Count);
                // Grid cells sorted by y then x: cells 0 and 1 are the lower row, left and right,
                // cells 2 and 3 the upper row, so cells 0 and 3 are diagonal.
                var cells = pieces.Select(p => p.transform.position).Distinct().OrderBy(v => v.y).ThenBy(v => v.x).ToList();
                // The piece within 0.1 of a cell.
                Func<Vector3, SlidePuzzlePieceRenderer> at = cell => pieces.First(p => Vector3.Distance(p.transform.position, cell) < 0.1f);

                // a diagonal drag moves nothing
                var corner = at(cells[0]);
                Drag(corner, at(cells[3]));
                Assert.Same(corner, at(cells[0]));
                // The diagonal drag moves nothing but still hides the hint.
                Assert.False(OnBoardingControl.Instance.Showing);
                // a drag from beside the board onto the corner's neighbour moves nothing either
                var camera = Camera.main;
                var screen = camera.WorldToScreenPoint(cells[1]);
                // Starts at screen x 100, beside the board, on the input manager's object.
                PointerInput.Drag(UnityEngine.Object.FindObjectOfType<SlidePuzzleInputManager>().gameObject, new Vector2(100, screen.y), screen, 4, UserInput.Frame);
                EngineHost.RunUntil(() => false, 40);
                Assert.Same(corner, at(cells[0]));

                // a neighbour drag swaps the two
                var right = at(cells[1]);
                Drag(corner, right);
                Assert.Same(corner, at(cells[1]));
                // A drag onto the right-hand neighbour swaps the two pieces.
                Assert.Same(right, at(cells[0]));

                // swapped back, and at once swiped again while the two still slide: that swipe moves nothing, both end on the grid
                PointerInput.Drag(corner.gameObject, camera.WorldToScreenPoint(cells[1]), camera.WorldToScreenPoint(cells[0]), 1, UserInput.Frame);
                PointerInput.Drag(right.gameObject, camera.WorldToScreenPoint(cells[0]), camera.WorldToScreenPoint(cells[1]), 1, UserInput.Frame);
                EngineHost.RunUntil(() => false, 40);
                // Every piece ends within 0.1 of a grid cell, and the corner is back in cell 0.
                Assert.True(pieces.All(p => cells.Any(c => Vector3.Distance(p.transform.position, c) < 0.1f)), "a piece off the grid");
                Assert.Same(corner, at(cells[0]));

                // solve: bring each cell's piece home, moving along x first, then y
                var home = new System.Collections.Generic.Dictionary<SlidePuzzlePieceRenderer, Vector3>();
                foreach (var piece in pieces)
                    home[piece] = cells.First(c => { var saved = piece.transform.position; piece.transform.position = c; var ok = piece.CheckPosition(); piece.transform.position = saved; return ok; });
                foreach (var cell in cells)
                {
                    // The piece whose home is this cell; a drag onto the piece in its way swaps
                    // the two.
                    var piece = home.First(kv => kv.Value == cell).Key;
                    if (Mathf.Abs(piece.transform.position.x - cell.x) > 0.1f)
                        Drag(piece, at(new Vector3(cell.x, piece.transform.position.y, cell.z)));
                    if (Mathf.Abs(piece.transform.position.y - cell.y) > 0.1f)
                        Drag(piece, at(cell));
                }
                Assert.True(pieces.All(p => p.CheckPosition()));
                // With every piece home the game closes.
                Assert.Equal(MiniGameState.Closed, store.GameState);
                player.WaitForPage(1);
            });
        }

        [Fact]
        public void WhacItemsPopUpAWhackScoresAMissDoesNotTheTargetWins()
        {
            UnityMain.Run(() =>
            {
                var player = BuildScene();
                // Target 2, one point per whack.
                player.PlayGame(StoryGameKind.Whac, "WhacGame", "{\"ItemsToWhac\":[{\"ItemImage\":" + player.Image("mole") + "}],\"TargetScore\":2,\"ItemScorePoints\":1,\"ShowOnBoarding\":true}");
                var store = WhacGameStore.Instance;
                Assert.Equal(MiniGameState.Playing, store.GameState);
                var holes = UnityEngine.Object.FindObjectsOfType<WhacHoleRenderer>();
                // Three holes.
                Assert.Equal(3, holes.Length);

                Assert.True(EngineHost.RunUntil(() => holes.Any(h => h.IsUp), 300));
                Assert.True(OnBoardingControl.Instance.Showing);
                var up = holes.First(h => h.IsUp);
                // The raised hole shows the first sprite of the item's animation.
                Assert.Equal(store.Items[0].ItemAnimation.SpriteList[0], up.ItemImage.sprite);
                PointerInput.Tap(holes.First(h => !h.IsUp).gameObject, UserInput.Frame);
                // A tap on an empty hole scores nothing.
                Assert.Equal(0, store.Score);
                PointerInput.Tap(up.gameObject, UserInput.Frame);
                Assert.Equal(1, store.Score);
                // A whack scores 1 and hides the hint.
                Assert.False(OnBoardingControl.Instance.Showing);

                // two items up: the first whack wins, the second one scores no more
                Assert.True(EngineHost.RunUntil(() => holes.Count(h => h.IsUp) == 2, 600));
                PointerInput.Tap(holes.First(h => h.IsUp).gameObject, UserInput.Frame);
                // The whack reaching 2 closes the game.
                Assert.Equal(MiniGameState.Closed, store.GameState);
                PointerInput.Tap(holes.First(h => h.IsUp).gameObject, UserInput.Frame);
                // A later whack adds nothing: the score stays 2.
                Assert.Equal(2, store.Score);
                player.WaitForPage(1);
            });
        }

        [Fact]
        public void TheServedStoryJumpsByIdGoesBackAndStartsEachOfItsGames()
        {
            UnityMain.Run(() =>
            {
                var player = BuildScene();
                // Disposed when the lambda ends.
                using var server = new PeldaNorServer.LoopbackServer(Path.Combine(EngineHost.ProjectRoot, "001_PeldaNor", "StreamingAssets", "ServerLinks.txt"),
                    PeldaNorServer.LoopbackServer.DefaultDataFolder(EngineHost.ProjectRoot));
                server.Start();
                // Read straight from the data folder, which the server serves under
                // /files/stories/1.
                var story = JsonUtility.FromJson<Story>(File.ReadAllText(Path.Combine(PeldaNorServer.LoopbackServer.DefaultDataFolder(EngineHost.ProjectRoot), "files", "stories", "1", "story.json")));
                player.Content.StoryBaseURL = server.BaseUrl + "/files/stories/1";
                player.Content.Render(story, new StoryPlaySettings { Language = StoryLanguage.English }, new StoryProgress());
                // The server answers in wall-clock time.
                Action<int> wait = index =>
                {
                    // Steps frames until the page shows or 20 seconds pass, then WaitForPage waits
                    // by frames.
                    for (var until = DateTime.Now.AddSeconds(20); DateTime.Now < until && !(player.Nav.CurrentState == StoryNavigationStore.State.Page && player.Nav.CurrentPageIndex == index);)
                        UserInput.Frame();
                    player.WaitForPage(index);
                };
                // The device goes offline as the first page shows: the later pages' bundles fail to preload,
                // and load when their pages open online.
                for (var until = DateTime.Now.AddSeconds(20); DateTime.Now < until && player.Nav.CurrentState != StoryNavigationStore.State.Page;)
                    UserInput.Frame();
                // Offline for 30 frames, then back online.
                Application.internetReachability = NetworkReachability.NotReachable;
                EngineHost.Run(30);
                Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
                wait(0);

                // The first page's element jumps to the page of id "end", whose previous button goes back a page
                // and whose element jumps back to "start".
                UserInput.Tap("Page 0/Element 1");
                // Jumps by element: page 8, back to 7, to 8 again, then to 0.
                wait(8);
                UserInput.Tap("Page 8/Element 3");
                wait(7);
                UserInput.Tap("Page 7/Element 1");
                wait(8);
                UserInput.Tap("Page 8/Element 1");
                wait(0);

                // Next through the pages: each game page starts its game.
                UserInput.Tap("Page 0/Element 3");
                // Next from page 0 reaches page 1, and from page 1 the first game page.
                wait(1);
                UserInput.Tap("Page 1/Element 2");
                // Game stores in page order: pages 2 to 7 hold Quiz, Memory, Bucket, Jigsaw, Slide
                // and Whac.
                var games = new Func<MiniGameState>[] { () => QuizGameStore.Instance.GameState, () => MemGameStore.Instance.GameState, () => BucketGameStore.Instance.GameState,
                    () => JigsawPuzzleStore.Instance.GameState, () => SlidePuzzleStore.Instance.GameState, () => WhacGameStore.Instance.GameState };
                for (var i = 0; i < games.Length; i++)
                {
                    // Page 2 + i; i = 3 is page 5, the jigsaw.
                    wait(2 + i);
                    Assert.Equal(MiniGameState.Playing, games[i]());
                    // Element 1 moves each game page on.
                    UserInput.Tap("Page " + (2 + i) + "/Element 1");
                }
                // After the Whac page, page 8.
                wait(8);
            });
        }
    }
}
