using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using FluxUnity;
using PeldaNor;
using PeldaNorPlayer;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Tests
{
    public class BubblezorTests
    {
        class Observer : IFluxStoreObserver
        {
            public readonly List<IFluxEvent> Events = new List<IFluxEvent>();
            public void Refresh(IFluxEvent e) { if (e != null) Events.Add(e); }
            public T Last<T>() where T : class, IFluxEvent { return Events.OfType<T>().LastOrDefault(); }
        }

        /// <summary>
        /// Starts the app (offline) through Bootstrap to the hub with the Bubblezor bundle installed
        /// and its scene registered.
        /// </summary>
        static void StartApp()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            string links = Path.Combine(EngineHost.ProjectRoot, "001_PeldaNor", "StreamingAssets", "ServerLinks.txt");
            string streaming = Path.Combine(Application.persistentDataPath, "StreamingAssets");
            string bundles = Path.Combine(streaming, MKConstants.AssetBundlesFolder, AssetBundles.Utility.GetPlatformName());
            Directory.CreateDirectory(bundles);
            ZipFile.Open(Path.Combine(bundles, "bubblezor"), ZipArchiveMode.Create).Dispose();
            File.WriteAllLines(Path.Combine(streaming, "ServerLinks.txt"), File.ReadAllLines(links).Select(l => l.StartsWith("BASE_URL ") ? "BASE_URL http://127.0.0.1:" + port : l));
            Application.streamingAssetsPath = streaming;

            StartScenes.Register();
            BubblezorScenes.Register();
            DBManager.Instance.AddSetting("AcceptedARWarning", true);
            SceneManager.LoadScene(MKConstants.BootstrapSceneName);
            Assert.True(EngineHost.RunUntil(() => SceneManager.GetActiveScene().name == StartScenes.HubScene && !AppNavigationStore.Instance.IsTransitioning, 3000));
            // The hub settles before the child taps a surprise.
            RunFor(1f);
        }

        /// <summary>Runs a game in a started app, then closes the content back to the hub (its bundle unloads).</summary>
        static void Play(HexSegmentData level, Action body)
        {
            var before = BubblezorScenes.LevelData;
            if (level != null)
                BubblezorScenes.LevelData = () => level;
            UnityMain.Run(() =>
            {
                StartApp();
                try { body(); }
                finally
                {
                    BubblezorScenes.LevelData = before;
                    ContentManager.CloseExternalContent();
                    EngineHost.RunUntil(() => SceneManager.GetActiveScene().name == StartScenes.HubScene && !AppNavigationStore.Instance.IsTransitioning, 900);
                }
            });
        }

        /// <summary>
        /// Opens the game as the surprise screen does, then plays until the view has panned to the
        /// board's end, the cannon is loaded and deployed and the star tank has sent its anchors.
        /// </summary>
        static BubblezorStore Open(SurpriseProgress progress, Observer observer)
        {
            ContentManager.OpenSurpriseryMinigame(SurpriseryMiniGameType.Bubblezor, new PlaySurpriseryGameParameters
            {
                SurpriseProgress = progress,
                FamilyColor = Color.blue,
                SurpriseItem = new SurpriseItem { id = 7, title = "Owl", imageDetail = "http://127.0.0.1:1/owl.png" },
                MiniGameType = SurpriseryMiniGameType.Bubblezor
            });
            Assert.True(EngineHost.RunUntil(() => SceneManager.GetActiveScene().name == BubblezorScenes.SceneName
                && FluxBaseMonoBehaviourStore<BubblezorStore>.Instance != null, 900));
            var store = FluxBaseMonoBehaviourStore<BubblezorStore>.Instance;
            store.RegisterObserver(observer);
            Assert.True(EngineHost.RunUntil(() => !AppNavigationStore.Instance.IsTransitioning, 900));
            // The game starts once the view has panned: the cannon loads its first bubble.
            Assert.True(EngineHost.RunUntil(() => Cannon.PivotOne.GetComponentInChildren<BaseBubblezorItem>() != null, 1200));
            RunFor(2f);
            return store;
        }

        static void RunFor(float seconds)
        {
            float end = Time.time + seconds;
            while (Time.time < end) EngineHost.Step();
        }

        static BoardManager Board { get { return UnityEngine.Object.FindObjectOfType<BoardManager>(); } }
        static CannonRenderer Cannon { get { return UnityEngine.Object.FindObjectOfType<CannonRenderer>(); } }

        static IBubblezorItem At(int q, int r)
        {
            var hex = Board.Map.Get(q, r);
            return hex == null ? null : hex.Item;
        }

        /// <summary>
        /// Holds a touch on the target's point of the screen, then lets go: the cannon aims and
        /// fires its loaded bubble (given the colour asked for), which is returned once it has
        /// landed and the board has resolved the shot.
        /// </summary>
        static BaseBubblezorItem Fire(Vector3 target, Color color, Observer observer)
        {
            var shot = Cannon.PivotOne.GetComponentInChildren<BaseBubblezorItem>();
            Assert.NotNull(shot);
            if (shot is ColoredBubble)
                ((ColoredBubble)shot).OverrideColor(color);
            int results = observer.Events.OfType<BubbleAddResultEvent>().Count();
            Input.mousePosition = Camera.main.WorldToScreenPoint(target);
            Input.SetMouseButton(0, true);
            EngineHost.Run(2);
            // The aiming laser runs from the barrel to the point the aim hits.
            Assert.True(Cannon.CannonLaser.SegmentOne.enabled);
            Assert.NotEqual(Cannon.CannonLaser.SegmentOne.GetPosition(0), Cannon.CannonLaser.SegmentOne.GetPosition(1));
            Input.SetMouseButton(0, false);
            EngineHost.Step();
            Assert.Equal(BubbleState.MOVING, shot.State);
            Assert.True(EngineHost.RunUntil(() => observer.Events.OfType<BubbleAddResultEvent>().Count() > results, 600));
            return shot;
        }

        /// <summary>
        /// A level of 4-wide segments from cells given on the board's grid (q, r, item, colour ID):
        /// the goal segment holds columns 0-3, one segment of each difficulty the columns 4-7.
        /// </summary>
        static HexSegmentData Level(params (int q, int r, BubbleItemType type, int color)[] cells)
        {
            var data = ScriptableObject.CreateInstance<HexSegmentData>();
            data.SegmentWidth = 4;
            data.SegmentHeight = 3;
            data.SegmentGoalList = new List<HexSegmentLayout> { Layout(SegmentDifficulty.EASY) };
            data.SegmentList = new List<HexSegmentLayout> { Layout(SegmentDifficulty.EASY), Layout(SegmentDifficulty.MEDIUM), Layout(SegmentDifficulty.HARD) };
            foreach (var c in cells)
            {
                int k = c.q / 4;
                var layout = k == 0 ? data.SegmentGoalList[0] : data.SegmentList[0];
                int q = c.q - 4 * k, r = c.r + 2 * k;
                layout.CellList.Add(new HexSegmentCell { ID = Hex.HexToHash(q, r), Q = q, R = r, Restriction = c.type, RestrictionColorID = c.color });
            }
            return data;
        }

        static HexSegmentLayout Layout(SegmentDifficulty difficulty)
        {
            var layout = ScriptableObject.CreateInstance<HexSegmentLayout>();
            layout.Difficulty = difficulty;
            layout.CellList = new List<HexSegmentCell>();
            return layout;
        }

        static Color ColorOf(int id) { return BubblezorScenes.Colors[id - 1]; }

        static Vector3 WorldOf(int q, int r) { return ((MonoBehaviour)At(q, r)).transform.position; }

        // ---------------- jobs ----------------

        [Fact]
        public void ALevelBuildsItsBoardFromItsSegmentsAndDifficulty()
        {
            Play(null, () =>
            {
                var observer = new Observer();
                var store = Open(new SurpriseProgress(0), observer);

                // A first game: level 1, the easy tier, one segment after the goal segment.
                Assert.Equal(1, store.ProgressLevel);
                Assert.Equal(SegmentDifficulty.EASY, store.Difficulty);
                Assert.Equal(85, store.AvailableBubbles);
                var board = Board;
                Assert.Equal(2, board.Segments.Count);
                Assert.True(board.Segments[0].HasGoal);
                Assert.Equal(SegmentDifficulty.EASY, board.Segments[1].Difficulty);

                // Every cell of segment k sits k segments further along, rows kept level.
                int width = board.SegmentData.SegmentWidth, cells = 0;
                for (int k = 0; k < board.Segments.Count; k++)
                {
                    foreach (var cell in board.Segments[k].CellList)
                    {
                        var item = At(cell.Q + k * width, cell.R - k * (width >> 1));
                        Assert.NotNull(item);
                        Assert.Equal(cell.Restriction, item.Type);
                        if (item is ColoredBubble)
                            Assert.Equal(ColorOf(cell.RestrictionColorID), ((ColoredBubble)item).Color);
                        Assert.Equal(HexLayout.HexToPixel(board.Layout, item.Hex), ((MonoBehaviour)item).transform.localPosition);
                        cells++;
                    }
                }
                Assert.Equal(cells, board.Map.HexMap.Count);
                Assert.Equal(BubbleItemType.GOAL, board.Goal.Type);
                // The view panned to the last column, and the cannon loads colours on view.
                Assert.Equal(2 * width - 1, store.InitialSegmentLength);
                Assert.Equal(4, board.SegmentColorList.Count);
                Assert.NotNull(Cannon.PivotOne.GetComponentInChildren<ColoredBubble>());
                // A board this long shows its progression bar.
                Assert.True(GameObject.Find("Progression").GetComponent<ProgressionRenderer>().Root.activeSelf);
            });
        }

        [Fact]
        public void AShotBindsBesideTheBubbleItHitsAMatchPopsAndWhatHangsFalls()
        {
            var level = Level((0, 0, BubbleItemType.COLORED, 1), (1, 0, BubbleItemType.GOAL, 0), (2, -1, BubbleItemType.COLORED, 1),
                (3, -1, BubbleItemType.COLORED, 2), (4, -2, BubbleItemType.COLORED, 3), (5, -2, BubbleItemType.COLORED, 3),
                (6, -3, BubbleItemType.COLORED, 4), (7, -3, BubbleItemType.COLORED, 4), (7, -2, BubbleItemType.COLORED, 2));
            Play(level, () =>
            {
                var observer = new Observer();
                var store = Open(new SurpriseProgress(0), observer);
                var board = Board;
                var hit = At(7, -3);

                var shot = Fire(WorldOf(7, -3), ColorOf(4), observer);

                // It took a free cell beside the bubble it hit, on the grid.
                Assert.NotNull(shot.Hex);
                Assert.Equal(1, Hex.Distance(shot.Hex, hit.Hex));
                Assert.Equal(HexLayout.HexToPixel(board.Layout, shot.Hex), shot.transform.localPosition);
                // Three of colour 4 popped, the bubble that hung on them fell, the rest stays.
                var result = observer.Last<BubbleAddResultEvent>();
                Assert.Equal(3, result.PopNum);
                Assert.Equal(1, result.DisconnectNum);
                Assert.Equal(3, observer.Last<BubblePopEvent>().Count);
                Assert.Null(At(7, -3));
                Assert.Null(At(6, -3));
                Assert.Null(At(7, -2));
                Assert.Equal(6, board.Map.HexMap.Count);
                Assert.Equal(BubbleState.DESTROYED, shot.State);
                // One bubble spent; the view follows the board's new end.
                Assert.Equal(84, store.AvailableBubbles);
                Assert.Equal(5, observer.Last<BubblePanEvent>().SegmentEnd);
                Assert.False(store.GameEnded);
                // The cannon reloads for the next shot.
                Assert.True(EngineHost.RunUntil(() => Cannon.PivotOne.GetComponentInChildren<ColoredBubble>() != null
                    && Cannon.PivotTwo.GetComponentInChildren<ColoredBubble>() != null, 10));
            });
        }

        [Fact]
        public void ABombBlowsUpItsNeighboursAndAStarFillsTheTank()
        {
            var level = Level((0, 0, BubbleItemType.COLORED, 1), (1, 0, BubbleItemType.GOAL, 0), (2, -1, BubbleItemType.COLORED, 1),
                (3, -1, BubbleItemType.COLORED, 2), (4, -2, BubbleItemType.COLORED, 3), (5, -3, BubbleItemType.COLORED, 3),
                (5, -2, BubbleItemType.COLORED_STAR, 4), (6, -3, BubbleItemType.COLORED_BOMB, 4), (7, -3, BubbleItemType.COLORED, 4));
            Play(level, () =>
            {
                var observer = new Observer();
                var store = Open(new SurpriseProgress(0), observer);

                Fire(WorldOf(7, -3), ColorOf(4), observer);

                // Four of colour 4 (with the star and the bomb) popped, and the bomb took the
                // colour 3 bubble beside it, which was still held.
                Assert.Single(observer.Events.OfType<BombExplodedEvent>());
                var result = observer.Last<BubbleAddResultEvent>();
                Assert.Equal(5, result.PopNum);
                Assert.Equal(0, result.DisconnectNum);
                Assert.Null(At(5, -3));
                Assert.NotNull(At(4, -2));
                Assert.Equal(84, store.AvailableBubbles);

                // The star's trail flies to the tank and brings ten bubbles.
                Assert.True(EngineHost.RunUntil(() => observer.Events.OfType<BubblezorStarReplenished>().Any(), 600));
                Assert.Equal(94, store.AvailableBubbles);
            });
        }

        static HexSegmentData GoalLevel()
        {
            return Level((0, 0, BubbleItemType.COLORED, 1), (1, 0, BubbleItemType.GOAL, 0), (2, -1, BubbleItemType.COLORED, 1), (3, -1, BubbleItemType.COLORED, 1));
        }

        [Fact]
        public void FreeingTheGoalWinsTheGameWithStarsForTheBubblesLeft()
        {
            Play(GoalLevel(), () =>
            {
                var progress = UserManagerStore.Instance.CurrentChild.CurrentProgress;
                int played = progress.BublezorPlayedGames;
                var surprise = new SurpriseProgress(7);
                var observer = new Observer();
                var store = Open(surprise, observer);

                // The pop beside the goal frees it.
                Fire(WorldOf(3, -1), ColorOf(1), observer);

                Assert.True(Board.GoalFreed);
                Assert.True(store.GameEnded);
                Assert.True(store.GamePaused);
                // 84 bubbles left are three stars, which the surprise screen shows as new.
                Assert.Equal(3, observer.Last<BubbleGameEndEvent>().StarsGained);
                Assert.Equal(3, surprise.UnlockedStars);
                Assert.Equal(3, surprise.LastUnlock);
                Assert.Equal(played + 1, progress.BublezorPlayedGames);
                Assert.Null(At(1, 0));
                Assert.True(GameObject.Find("End Game").transform.Find("Root").gameObject.activeSelf);
            });
        }

        [Fact]
        public void WithNoBubblesLeftTheGameEndsWithoutAStar()
        {
            Play(GoalLevel(), () =>
            {
                // Eighty games played: level 41, the hard tier, which starts with no bubbles.
                var progress = UserManagerStore.Instance.CurrentChild.CurrentProgress;
                for (int i = 0; i < 80; i++)
                    progress.OnFinishSurpriseryGame(SurpriseryMiniGameType.Bubblezor);
                var surprise = new SurpriseProgress(7);
                var observer = new Observer();
                var store = Open(surprise, observer);

                Assert.Equal(41, store.ProgressLevel);
                Assert.Equal(SegmentDifficulty.HARD, store.Difficulty);
                Assert.Equal(0, store.AvailableBubbles);
                // After the goal: the hard tier's one segment, then nine of the tier before.
                Assert.Equal(new[] { SegmentDifficulty.HARD }.Concat(Enumerable.Repeat(SegmentDifficulty.MEDIUM, 9)),
                    Board.Segments.Skip(1).Select(s => s.Difficulty));

                Fire(WorldOf(3, -1), ColorOf(1), observer);

                Assert.True(store.GameEnded);
                Assert.Equal(0, store.AvailableBubbles);
                Assert.Equal(0, observer.Last<BubbleGameEndEvent>().StarsGained);
                Assert.Equal(0, surprise.UnlockedStars);
                Assert.Equal(0, surprise.LastUnlock);
                // The end screen offers only the way out, which leaves the game for where it was opened.
                var end = GameObject.Find("End Game").GetComponent<EndGameRenderer>();
                Assert.True(end.ExitButton.gameObject.activeSelf);
                UserInput.Tap("End Game/Root/Exit");
                Assert.True(EngineHost.RunUntil(() => SceneManager.GetActiveScene().name == StartScenes.HubScene && !AppNavigationStore.Instance.IsTransitioning, 900));
            });
        }

        // ---------------- rules ----------------

        [Fact]
        public void AMulticolourBubbleJoinsAGroupOfAnyColour()
        {
            var level = Level((0, 0, BubbleItemType.COLORED, 1), (1, 0, BubbleItemType.GOAL, 0), (2, -1, BubbleItemType.COLORED, 2),
                (3, -1, BubbleItemType.MULTICOLOR, 0));
            Play(level, () =>
            {
                var observer = new Observer();
                Open(new SurpriseProgress(0), observer);
                // Alone with one bubble of colour 2 it makes no group.
                Assert.Empty(Board.MatchGroup(Board.Map.Get(3, -1)));

                Fire(WorldOf(3, -1), ColorOf(2), observer);

                // Two of colour 2 with the multicolour one make three: they pop, beside the goal.
                Assert.Equal(3, observer.Last<BubbleAddResultEvent>().PopNum);
                Assert.True(Board.GoalFreed);
                Assert.NotNull(At(0, 0));
            });
        }

        class Item : IBubblezorItem
        {
            public BubbleItemType Type { get { return BubbleItemType.COLORED; } }
            public BubbleState State { get { return BubbleState.FIXED; } }
            public Hex Hex { get; set; }
            public void OnAdd(IBubblezorItem item) { }
            public void DoSpecial() { }
            public void Recycle(ExplosionType exp) { }
        }

        [Fact]
        public void HexNeighboursAreTheSixCellsAtDistanceOne()
        {
            UnityMain.Run(() =>
            {
                var hex = new Hex(3, -2);
                var neighbours = hex.Neighbors();
                Assert.Equal(6, neighbours.Select(n => n.ID).Distinct().Count());
                Assert.All(neighbours, n => Assert.Equal(1, Hex.Distance(hex, n)));
                Assert.All(neighbours, n => Assert.True(Hex.AreNeighbors(3, -2, n.q, n.r)));
                Assert.Equal(hex.ID, Hex.Neighbor(Hex.Neighbor(hex, 1), 4).ID);
                Assert.False(Hex.AreNeighbors(0, 0, 1, 1));
                Assert.False(Hex.AreNeighbors(0, 0, 0, 0));
                Assert.Equal(4, Hex.Distance(new Hex(0, 0), new Hex(4, -2)));
            });
        }

        [Fact]
        public void CoordinatesRoundTripThroughIdsAndBoardPositions()
        {
            UnityMain.Run(() =>
            {
                var flat = new HexLayout(HexLayout.Flat, new Vector2(0.5f, 0.5f) / (Mathf.Sqrt(3f) / 2f), new Vector2(1f, -2f));
                var pointy = new HexLayout(HexLayout.Pointy, new Vector2(0.7f, 0.7f), Vector2.zero);
                for (int q = -6; q <= 6; q++)
                {
                    for (int r = -6; r <= 6; r++)
                    {
                        var hex = new Hex(q, r);
                        var back = Hex.HashToHex(hex.ID);
                        Assert.Equal((q, r), (back.q, back.r));
                        Assert.Equal(hex.ID, HexLayout.PixelToHex(flat, HexLayout.HexToPixel(flat, hex)).ID);
                        Assert.Equal(hex.ID, HexLayout.PixelToHex(pointy, HexLayout.HexToPixel(pointy, hex)).ID);
                        // A point a little off the centre still rounds to its own cell.
                        Assert.Equal(hex.ID, HexLayout.PixelToHex(flat, (Vector2)HexLayout.HexToPixel(flat, hex) + new Vector2(0.3f, -0.3f)).ID);
                    }
                }
                // Flat cells of radius 0.5 touch: neighbours lie one bubble apart.
                Assert.Equal(1f, Vector3.Distance(HexLayout.HexToPixel(flat, new Hex(2, 1)), HexLayout.HexToPixel(flat, new Hex(3, 1))), 4);
            });
        }

        [Fact]
        public void TheSegmentedMapKeepsRowsAndFindsWhatLostItsHold()
        {
            UnityMain.Run(() =>
            {
                var map = new SegmentedHexMap(HexLayout.Flat, 4);
                foreach (var (q, r) in new[] { (0, 0), (1, 0), (2, -1), (3, -1), (5, -2), (6, -3) })
                {
                    var hex = new Hex(q, r);
                    hex.Item = new Item { Hex = hex };
                    map.Add(hex);
                }
                map.RefreshSegment();
                Assert.Equal(6, map.SegmentEnd);
                Assert.Equal(2, map.SegmentStart);
                Assert.Equal(new[] { 0L }, map.GetAnchors(10).Select(h => h.ID));
                // Column 4 is empty, so the cells past it hang on nothing.
                Assert.Equal(new[] { Hex.HexToHash(5, -2), Hex.HexToHash(6, -3) }, map.GetDisconnected().Select(h => h.ID).OrderBy(i => i));
                Assert.Equal(2, map.GetNeighbours(map.Get(1, 0)).Count);

                // Emptied last columns are trimmed from the end.
                Assert.True(map.Remove(map.Get(6, -3)));
                Assert.True(map.Remove(map.Get(5, -2)));
                Assert.False(map.Remove(new Hex(9, 9)));
                map.RefreshSegment();
                // Column 4 was never filed, so the trim stops there.
                Assert.Equal(4, map.SegmentEnd);
                Assert.Empty(map.GetDisconnected());
            });
        }
    }
}
