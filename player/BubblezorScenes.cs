/*
 * Builds the Bubblezor scene in code and registers the builder with EngineHost under SceneName.
 * BubblezorScene creates an inactive root and adds the store with its colours and bubble levels,
 * the object factory with its pooled bubble prefabs, and the board with LevelData's segments. It
 * then adds a camera rig holding the camera, walls, cannon and laser, followed by the canvas UI
 * and the sound, and activates the root last. DefaultLevel, the default LevelData, generates goal
 * and difficulty segments; the helpers build children, bubble prefabs, walls, lines and short
 * audio clips.
 */
using System;
using System.Collections.Generic;
using PeldaNor;
using UnityEngine;
using UnityEngine.UI;

namespace PeldaNorPlayer
{
    /// <summary>
    /// What the Bubblezor content's scene holds, built as Unity would load it: BubblezorStore with its
    /// colours and bubble levels, the ObjectFactory with its bubble prefabs and pool, the board
    /// (BoardManager with the level's segment asset), the camera rig that pans (PanObserver) with
    /// the cannon, its laser and the walls the shots bounce off, and the UI (star tank, bubbles
    /// left, progression, onboarding, end screen, sound).
    /// </summary>
    public static class BubblezorScenes
    {
        /// <summary>The scene of ContentType.Bubblezor in the content database.</summary>
        public const string SceneName = "Bubblezor";

        /// <summary>
        /// Bubbles and walls each have a layer of their own, and the cannon's layer mask combines
        /// the two.
        /// </summary>
        public const int BubbleLayer = 8;
        public const int BorderLayer = 9;

        /// <summary>
        /// Four colours; the store is given a copy of this list.
        /// </summary>
        public static readonly List<Color> Colors = new List<Color> { new Color(0.9f, 0.2f, 0.2f), new Color(0.2f, 0.8f, 0.3f), new Color(0.2f, 0.4f, 0.9f), new Color(0.95f, 0.85f, 0.2f) };

        /// <summary>The level's segment asset the scene's board is given.</summary>
        public static Func<HexSegmentData> LevelData = DefaultLevel;

        public static void Register()
        {
            EngineHost.RegisterScene(SceneName, BubblezorScene);
        }

        static void BubblezorScene()
        {
            var root = new GameObject("Bubblezor");
            // The root stays inactive while it is built, so the Awake and OnEnable of the added
            // components wait until all their fields are set.
            root.SetActive(false);

            var store = root.AddComponent<BubblezorStore>();
            store.ColorList = new List<Color>(Colors);
            // Each entry pairs a bubble type with Level and Chance values, for example COLORED at
            // 0 with 10 and COLORED_BOMB at 3 with 2.
            store.BubbleLevelList = new List<BubbleLevel> { Level(BubbleItemType.COLORED, 0, 10), Level(BubbleItemType.COLORED_BOMB, 3, 2),
                Level(BubbleItemType.MULTICOLOR, 5, 1), Level(BubbleItemType.MORPH, 8, 1) };
            store.OnBoardingList = new List<BubbleOnboardingLevel>();

            // The pool and the prefabs it makes.
            var factoryGo = Child(root.transform, "Object Factory");
            var recycler = factoryGo.AddComponent<PeldaNor.Recycler>();
            // The recycle bin is a child of the factory's object.
            recycler.RecycleBin = Child(factoryGo.transform, "Recycle Bin").transform;
            var factory = factoryGo.AddComponent<ObjectFactory>();
            var prefabs = Child(root.transform, "Prefabs");
            // Because the holder is inactive, the template bubbles under it are neither drawn nor
            // updated.
            prefabs.SetActive(false);
            factory.CBPrefab = Bubble<ColoredBubble>(prefabs.transform, "Colored");
            factory.CBStarPrefab = Bubble<ColoredStarBubble>(prefabs.transform, "Star");
            factory.CBBombPrefab = Bubble<ColoredBombBubble>(prefabs.transform, "Bomb");
            factory.BarrierPrefab = Bubble<BarrierBubble>(prefabs.transform, "Barrier");
            factory.MBPrefab = Bubble<MulticolorBubble>(prefabs.transform, "Multicolor");
            factory.MHPrefab = Bubble<MorphBubble>(prefabs.transform, "Morph");
            factory.MHPrefab.MorphColor = Color.white;
            factory.GLPrefab = Bubble<GoalBubble>(prefabs.transform, "Goal");
            // Only the goal prefab gets an extra child renderer, named Surprise.
            factory.GLPrefab.SurpriseRenderer = Child(factory.GLPrefab.transform, "Surprise").AddComponent<SpriteRenderer>();
            factory.GLHPrefab = Bubble<GoalHolderBubble>(prefabs.transform, "Goal Holder");
            factory.StarTrailPrefab = Child(prefabs.transform, "Star Trail").AddComponent<StarTrailHandler>();

            // The board.
            var boardGo = Child(root.transform, "Board");
            var board = boardGo.AddComponent<BoardManager>();
            // LevelData runs once per build, so replacing the delegate changes the segments of
            // every later load.
            board.SegmentData = LevelData();
            board.BoardRoot = boardGo.transform;

            // The rig the view pans with: camera, cannon, walls.
            var rig = Child(root.transform, "Camera Rig");
            var pan = rig.AddComponent<PanObserver>();
            pan.Color1List = new List<SpriteRenderer>();
            pan.Color2List = new List<SpriteRenderer>();
            pan.Color4List = new List<SpriteRenderer>();
            pan.Color5List = new List<SpriteRenderer>();
            pan.Color6List = new List<SpriteRenderer>();
            pan.Color7List = new List<SpriteRenderer>();
            // Only the background goes into a colour list; the other five lists stay empty.
            pan.Color1List.Add(Child(rig.transform, "Background").AddComponent<SpriteRenderer>());
            var cameraGo = Child(rig.transform, "Main Camera");
            cameraGo.tag = "MainCamera";
            // Centred at (4, 2.5) with orthographic size 6, the camera sees y from -3.5 to 8.5,
            // which takes in both walls at -3 and 8.
            cameraGo.transform.localPosition = new Vector3(4f, 2.5f, -10f);
            var camera = cameraGo.AddComponent<Camera>();
            camera.orthographic = true;
            camera.orthographicSize = 6f;
            Wall(rig.transform, "Top Wall", 8f);
            Wall(rig.transform, "Bottom Wall", -3f);

            var cannonRoot = Child(rig.transform, "Cannon");
            // The cannon sits at x 10, 6 units to the right of the camera's centre.
            cannonRoot.transform.localPosition = new Vector3(10f, 0.5f, 0f);
            cannonRoot.AddComponent<AudioSource>();
            var cannon = cannonRoot.AddComponent<CannonRenderer>();
            cannon.RecoilAnimator = cannonRoot.AddComponent<Animator>();
            cannon.CannonSupport = Child(cannonRoot.transform, "Support").transform;
            cannon.Cannon = Child(cannonRoot.transform, "Barrel").transform;
            cannon.CannonAnimator = cannon.Cannon.gameObject.AddComponent<Animator>();
            // Both pivots sit on the barrel's axis, so a shot from either leaves along the aim.
            cannon.PivotOne = Child(cannon.Cannon, "Pivot One").transform;
            // Pivot One is 1 unit back along the barrel and Pivot Two is 0.4 back, so the two lie
            // 0.6 apart.
            cannon.PivotOne.localPosition = new Vector3(-1f, 0f, 0f);
            cannon.PivotTwo = Child(cannon.Cannon, "Pivot Two").transform;
            cannon.PivotTwo.localPosition = new Vector3(-0.4f, 0f, 0f);
            cannon.CannonBallsAnimator = Child(cannonRoot.transform, "Cannon Balls").AddComponent<Animator>();
            cannon.CannonBallsAnimator.Play("Standby");
            cannon.BoardManager = board;
            // (1 << 8) | (1 << 9) = 256 + 512 = 768, so the mask holds exactly the bubble and
            // border layers.
            cannon.EnabledLayers = (1 << BubbleLayer) | (1 << BorderLayer);
            cannon.OnFireAudio = Clip("fire");
            cannon.OnReloadAudio = Clip("reload");
            var laserGo = Child(cannonRoot.transform, "Laser");
            var laser = laserGo.AddComponent<LaserHandler>();
            laser.SegmentOne = Line(laserGo.transform, "Segment One");
            laser.SegmentTwo = Line(laserGo.transform, "Segment Two");
            laser.ScrollSpeed = 2f;
            cannon.CannonLaser = laser;

            // The board is built once the view can follow its first pan.
            boardGo.AddComponent<BoardRenderer>().Board = board;

            // The UI.
            var canvas = Child(root.transform, "Canvas");
            canvas.AddComponent<Canvas>();
            var back = Ui(canvas.transform, "Back Button");
            // The back button closes the content through the board's renderer.
            back.AddComponent<Button>().onClick.AddListener(boardGo.GetComponent<BoardRenderer>().Close);
            // Off to the side of the view, where a touch never aims.
            back.transform.position = new Vector3(500f, 500f, 0f);
            cannon.RTBackButton = back.GetComponent<RectTransform>();

            var tank = Ui(canvas.transform, "Star Tank").AddComponent<StarTankRenderer>();
            var tankGo = Ui(tank.transform, "Tank");
            tank.StarTank = tankGo.GetComponent<RectTransform>();
            tank.ImageBar = Ui(tankGo.transform, "Bar").AddComponent<Image>();
            tank.AnimatorList = new List<Animator>();
            // Three star animators, Star 1 to Star 3, are listed in order, and each is played in
            // Tank_star_Off from the start.
            for (int i = 0; i < 3; i++)
            {
                var star = Ui(tankGo.transform, "Star " + (i + 1)).AddComponent<Animator>();
                star.Play("Tank_star_Off");
                tank.AnimatorList.Add(star);
            }

            var bubblesLeft = Ui(canvas.transform, "Bubbles Left");
            var ui = bubblesLeft.AddComponent<BubbleUIRenderer>();
            // Root is the renderer's own object, so the whole widget is its root.
            ui.Root = bubblesLeft;
            ui.BubblesLeft = Ui(bubblesLeft.transform, "Text").AddComponent<Text>();

            var progression = Ui(canvas.transform, "Progression");
            var progress = progression.AddComponent<ProgressionRenderer>();
            progress.Root = Ui(progression.transform, "Root");
            progress.ProgressImage = Ui(progress.Root.transform, "Fill").AddComponent<Image>();
            progress.SurpriseGoal = Ui(progress.Root.transform, "Goal").AddComponent<Image>();

            var onboarding = Ui(canvas.transform, "Onboarding");
            var onb = onboarding.AddComponent<OnBoardingRenderer>();
            onb.Root = Ui(onboarding.transform, "Root");
            onb.m_Image = Ui(onb.Root.transform, "Picture").AddComponent<Image>();
            onb.BAnimator = onboarding.AddComponent<Animator>();

            var endGo = Ui(canvas.transform, "End Game");
            var end = endGo.AddComponent<EndGameRenderer>();
            end.Root = Ui(endGo.transform, "Root");
            end.SupriseImage = Ui(end.Root.transform, "Surprise").AddComponent<Image>();
            end.VicAnimator = endGo.AddComponent<Animator>();
            end.ExitButton = Ui(end.Root.transform, "Exit").AddComponent<Button>();
            // The exit button calls the end screen's own Close, while the back button uses the
            // board renderer's Close.
            end.ExitButton.onClick.AddListener(end.Close);
            end.StarRects = new List<RectTransform>();
            // Three star slots, the same count as the tank's stars.
            for (int i = 0; i < 3; i++)
                end.StarRects.Add(Ui(end.Root.transform, "Star " + (i + 1)).GetComponent<RectTransform>());

            var soundGo = Child(root.transform, "Sound");
            var sound = soundGo.AddComponent<SoundObserver>();
            sound.BackgroundMusicSource = soundGo.AddComponent<AudioSource>();
            sound.SecondarySource = Child(soundGo.transform, "Secondary").AddComponent<AudioSource>();
            // Music plays at 0.6 volume and the end sound at full volume.
            sound.BackMusic = ClipSetting("bubblezor music", 0.6f);
            sound.EndGameSound = ClipSetting("bubblezor end", 1f);

            // From this point the components' Awake and OnEnable run, followed by Start.
            root.SetActive(true);
        }

        // ---------------- the level's segments ----------------

        /// <summary>
        /// Segments of 8 x 7 cells: one goal segment and two of each difficulty. Colours come in
        /// two-by-two blocks; medium ones add barriers and a star, hard ones random colours, a bomb
        /// and a star.
        /// </summary>
        public static HexSegmentData DefaultLevel()
        {
            // Each call makes a new asset, so each scene build gets its own data.
            var data = ScriptableObject.CreateInstance<HexSegmentData>();
            data.SegmentWidth = 8;
            data.SegmentHeight = 7;
            // The goal segment is easy and all COLORED except for a GOAL at column 2, row 2, with
            // colour shift 0.
            data.SegmentGoalList = new List<HexSegmentLayout>
            {
                Segment(data, SegmentDifficulty.EASY, true, (q, r) => q == 2 && r == 2 ? BubbleItemType.GOAL : BubbleItemType.COLORED, 0)
            };
            data.SegmentList = new List<HexSegmentLayout>();
            // Shifts 0 and 1 give two segments per difficulty whose colours are one step apart;
            // the list runs easy, medium, hard, easy, medium, hard.
            for (int shift = 0; shift < 2; shift++)
            {
                data.SegmentList.Add(Segment(data, SegmentDifficulty.EASY, false, (q, r) => BubbleItemType.COLORED, shift));
                // Medium: a star at column 5, row 0 and barriers at columns 3 and 6 of row 1.
                data.SegmentList.Add(Segment(data, SegmentDifficulty.MEDIUM, false, (q, r) =>
                    q == 5 && r == 0 ? BubbleItemType.COLORED_STAR : (q == 3 || q == 6) && r == 1 ? BubbleItemType.BARRIER : BubbleItemType.COLORED, shift));
                // Hard: a bomb at column 4, row 1, a star at column 6, row 0 and a barrier at
                // column 2, row 2.
                data.SegmentList.Add(Segment(data, SegmentDifficulty.HARD, false, (q, r) =>
                    q == 4 && r == 1 ? BubbleItemType.COLORED_BOMB : q == 6 && r == 0 ? BubbleItemType.COLORED_STAR : q == 2 && r == 2 ? BubbleItemType.BARRIER : BubbleItemType.COLORED, shift));
            }
            return data;
        }

        /// <summary>A full rectangle of cells, in the column-by-column order of the segment editor.</summary>
        static HexSegmentLayout Segment(HexSegmentData data, SegmentDifficulty difficulty, bool goal, Func<int, int, BubbleItemType> type, int shift)
        {
            var layout = ScriptableObject.CreateInstance<HexSegmentLayout>();
            layout.Difficulty = difficulty;
            layout.HasGoal = goal;
            layout.ConnectableIndexes = new List<int>();
            layout.CellList = new List<HexSegmentCell>();
            for (int q = 0; q < data.SegmentWidth; q++)
            {
                // qq is half the column, rounded down. Offsetting the axial r by it gives a
                // rectangle: row = r + qq runs from 0 to SegmentHeight - 1, plus row -1 in odd
                // columns.
                int qq = q >> 1;
                // For example, column 3 has qq 1 and r from -2 to 5, so rows -1 to 6 and 8 cells;
                // column 2 has r from -1 to 5, so rows 0 to 6 and 7 cells. An 8 by 7 segment
                // therefore holds 60 cells.
                for (int r = -qq - (q % 2); r < data.SegmentHeight - qq; r++)
                {
                    int row = r + qq;
                    // The type callback gets the row rather than the axial r, so the patterns
                    // above read as column and row.
                    var cellType = type(q, row);
                    // Columns pair up by qq and rows by row >> 1, giving two-by-two blocks with
                    // IDs 1 to 4. The added 4 and second % 4 keep row -1, where row >> 1 is -1, in
                    // range. For example, column 3, row -1, shift 0 gives 1 + 0 = 1, and column 2,
                    // row 2 gives 1 + 2 = 3. Every hard cell gets 0.
                    int color = difficulty == SegmentDifficulty.HARD ? 0 : 1 + (((qq + (row >> 1) + shift) % 4) + 4) % 4;
                    // Cells keep the axial q and r, which are hashed into the ID; only the type
                    // callback saw the row.
                    layout.CellList.Add(new HexSegmentCell { ID = Hex.HexToHash(q, r), Q = q, R = r, Restriction = cellType, RestrictionColorID = color });
                }
            }
            return layout;
        }

        static BubbleLevel Level(BubbleItemType type, int level, int chance)
        {
            var l = ScriptableObject.CreateInstance<BubbleLevel>();
            l.Type = type;
            l.Level = level;
            l.Chance = chance;
            return l;
        }

        // ---------------- prefabs and helpers ----------------

        /// <summary>A bubble prefab: sprite, animator, sound and a round collider on the bubble layer.</summary>
        static T Bubble<T>(Transform holder, string name) where T : BaseBubblezorItem
        {
            var go = Child(holder, name);
            // Bubble prefabs sit on BubbleLayer with a collider of radius 0.5, 1 unit across,
            // which puts them within the cannon's mask.
            go.layer = BubbleLayer;
            go.AddComponent<SpriteRenderer>();
            go.AddComponent<Animator>();
            go.AddComponent<AudioSource>();
            go.AddComponent<CircleCollider2D>().radius = 0.5f;
            var bubble = go.AddComponent<T>();
            // Clip names follow the prefab name, for example "Bomb pop" and "Bomb special".
            bubble.OnDestroyAudio = Clip(name + " pop");
            bubble.OnSpecialAudio = Clip(name + " special");
            return bubble;
        }

        static void Wall(Transform parent, string name, float y)
        {
            var go = Child(parent, name);
            // Walls are 80 by 1, tagged Border and placed on BorderLayer, so they also fall within
            // the cannon's mask.
            go.tag = "Border";
            go.layer = BorderLayer;
            go.transform.localPosition = new Vector3(0f, y, 0f);
            go.AddComponent<BoxCollider2D>().size = new Vector2(80f, 1f);
        }

        static LineRenderer Line(Transform parent, string name)
        {
            var line = Child(parent, name).AddComponent<LineRenderer>();
            // Each line gets a new material of its own, built from the Sprites/Default shader.
            line.material = new Material(Shader.Find("Sprites/Default"));
            return line;
        }

        static AudioClipSetting ClipSetting(string name, float volume)
        {
            var setting = ScriptableObject.CreateInstance<AudioClipSetting>();
            setting.Clip = Clip(name);
            setting.Volume = volume;
            return setting;
        }

        static AudioClip Clip(string name)
        {
            // 4410 samples at 44100 Hz on one channel, not streamed: a 0.1 s clip for each name.
            return AudioClip.Create(name, 4410, 1, 44100, false);
        }

        static GameObject Child(Transform parent, string name)
        {
            var go = new GameObject(name);
            // Passing false keeps the child's local transform, so it starts at the parent's
            // origin.
            go.transform.SetParent(parent, false);
            return go;
        }

        static GameObject Ui(Transform parent, string name)
        {
            // The object has a RectTransform from the start, since UI children under the canvas
            // are laid out by it.
            var go = new GameObject(name, typeof(RectTransform));
            go.transform.SetParent(parent, false);
            return go;
        }
    }
}
