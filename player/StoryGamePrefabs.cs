using System;
using System.Reflection;
using StoryPlayer;
using StoryPlayer.Arkanoid;
using StoryPlayer.BucketGame;
using StoryPlayer.DrawingActivity;
using StoryPlayer.JigsawPuzzle;
using StoryPlayer.MemoryGame;
using StoryPlayer.OnBoarding;
using StoryPlayer.SlidePuzzle;
using StoryPlayer.WhacGame;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace PeldaNorPlayer
{
    /// <summary>
    /// The game prefabs of the story player's StoryGameReferenceContainer, one per game type, as the
    /// prefab files hold them: the game's asset and store on the root with the canvas and audio source
    /// they link, and the renderers the game's jobs run through. They hold no art: the story page's
    /// game description hands the game its sprites and sounds.
    /// </summary>
    public static class StoryGamePrefabs
    {
        /// <summary>Builds the prefabs under an inactive holder below parent and lists them in container.</summary>
        public static void AddTo(StoryGameReferenceContainer container, Transform parent)
        {
            var holder = new GameObject("Game Prefabs");
            // The holder is made inactive before anything is added under it. Components added to
            // an inactive hierarchy get no Awake or OnEnable, so the templates never run their own
            // set-up here.
            holder.SetActive(false);
            holder.transform.SetParent(parent, false);
            var h = holder.transform;
            container.Games = new[]
            {
                Reference(StoryGameType.Quizz, Quiz(Game<QuizGameAsset, QuizGameStore>(h, "Quiz Game"))),
                Reference(StoryGameType.Memory, Memory(Game<MemGameAsset, MemGameStore>(h, "Memory Game"))),
                Reference(StoryGameType.Bucket, Bucket(Game<BucketGameAsset, BucketGameStore>(h, "Bucket Game"))),
                Reference(StoryGameType.Arkanoid, Arkanoid(Game<ArkanoidGameAsset, ArkanoidStore>(h, "Arkanoid Game"))),
                Reference(StoryGameType.JigsawPuzzle, Jigsaw(Game<JigsawPuzzleGameAsset, JigsawPuzzleStore>(h, "Jigsaw Puzzle Game"))),
                Reference(StoryGameType.SlidePuzzle, SlidePuzzle(Game<SlidePuzzleGameAsset, SlidePuzzleStore>(h, "Slide Puzzle Game"))),
                Reference(StoryGameType.DrawingActivity, DrawingActivity(Game<DAGameAsset, DAStore>(h, "Drawing Activity Game"))),
                Reference(StoryGameType.Whac, Whac(Game<WhacGameAsset, WhacGameStore>(h, "Whac Game"))),
            };
        }

        static StoryGameReferenceContainer.GameReference Reference(StoryGameType type, GameObject prefab)
        {
            return new StoryGameReferenceContainer.GameReference { GameType = type, Prefab = prefab };
        }

        /// <summary>
        /// The root: asset and store, a canvas and an audio source; the store's canvas, audio and
        /// event fields are set as the prefab file holds them.
        /// </summary>
        static GameObject Game<TAsset, TStore>(Transform holder, string name) where TAsset : Component where TStore : Component
        {
            var root = new GameObject(name, typeof(RectTransform));
            root.transform.SetParent(holder, false);
            root.AddComponent<AudioSource>();
            root.AddComponent<Canvas>();
            var store = root.AddComponent<TStore>();
            var asset = root.AddComponent<TAsset>();
            // This has to come after the Canvas and AudioSource are added, since Fill looks them
            // up on the root and would otherwise store null.
            Fill(store, root);
            // The asset reaches its store through its "Store" field.
            StartScenes.Set(asset, "Store", store);
            return root;
        }

        /// <summary>Serialized fields a prefab file never leaves empty: events, and the root's canvas and audio source.</summary>
        static void Fill(Component component, GameObject root)
        {
            // This walks up from the concrete type, one class at a time, and stops before
            // MonoBehaviour. Private fields of base classes are reached, and DeclaredOnly keeps
            // each field from being seen twice. The null check ends the walk for a type that does
            // not derive from MonoBehaviour.
            for (var t = component.GetType(); t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    // Only serialized fields (public or [SerializeField]) are touched, and any
                    // field already holding a value is kept. So assignments made before Fill are
                    // never overwritten.
                    if (!(f.IsPublic || f.IsDefined(typeof(SerializeField), false)) || f.GetValue(component) != null)
                        continue;
                    // The field's declared type is created, so it must be concrete with a
                    // parameterless constructor, or CreateInstance throws.
                    if (typeof(UnityEventBase).IsAssignableFrom(f.FieldType))
                        f.SetValue(component, Activator.CreateInstance(f.FieldType));
                    else if (f.FieldType == typeof(Canvas))
                        f.SetValue(component, root.GetComponent<Canvas>());
                    else if (f.FieldType == typeof(AudioSource))
                        f.SetValue(component, root.GetComponent<AudioSource>());
                }
            }
        }

        /// <summary>The hint hand (OnBoardingControl) and the game's hint renderer.</summary>
        static GameObject WithOnBoarding<T>(GameObject root) where T : Component
        {
            HintControl(root);
            Child(root.transform, "Hint").AddComponent<T>();
            return root;
        }

        static void HintControl(GameObject root)
        {
            var hint = Child(root.transform, "OnBoarding");
            hint.AddComponent<Canvas>();
            var control = hint.AddComponent<OnBoardingControl>();
            control.OnBoardingCanvas = hint.GetComponent<Canvas>();
            control.RootAnimator = hint.AddComponent<Animator>();
            control.Root = Child(hint.transform, "Root");
            // The hand sits under Root, which sits under the OnBoarding child.
            control.HandContainer = Child(control.Root.transform, "Hand");
        }

        /// <summary>The top bar whose size the store sets from the parameters.</summary>
        static GameObject Arkanoid(GameObject root)
        {
            var bar = Child(root.transform, "Top Bar");
            bar.AddComponent<BoxCollider2D>();
            root.GetComponent<ArkanoidStore>().TopBarImg = bar.AddComponent<Image>();

            var table = Child(root.transform, "Table").AddComponent<ArkanoidTableRenderer>();
            var block = Child(root.transform, "Block");
            // Templates start inactive, and copies made with Instantiate keep that state.
            block.SetActive(false);
            block.AddComponent<SpriteRenderer>();
            block.AddComponent<BoxCollider2D>();
            block.AddComponent<ArkanoidBlock>().FrontLayer = Child(block.transform, "Front").AddComponent<SpriteRenderer>();
            var power = Child(root.transform, "Power Up");
            power.SetActive(false);
            var powerUp = power.AddComponent<ArkanoidPowerUp>();
            StartScenes.Set(powerUp, "m_FrontLayer", power.AddComponent<SpriteRenderer>());
            StartScenes.Set(powerUp, "m_BackLayer", Child(power.transform, "Back").AddComponent<SpriteRenderer>());
            StartScenes.Set(powerUp, "m_Collider", power.AddComponent<BoxCollider2D>());
            // DefaultArt comes before Fill; Fill does not touch sprites, so the order between them
            // is free. Fill gives the power-up the game root's canvas and audio source and creates
            // its events.
            DefaultArt(powerUp);
            Fill(powerUp, root);
            StartScenes.Set(table, "m_BlockPrefab", block.GetComponent<ArkanoidBlock>());
            StartScenes.Set(table, "m_PowerUpPrefab", powerUp);
            // Lines further down find this object by the name "Recycle Bin" among the root's
            // direct children. It must be created first and keep this exact name, or Find returns
            // null.
            StartScenes.Set(table, "m_RecycleBin", Child(root.transform, "Recycle Bin").transform);
            StartScenes.Set(table, "m_BlockDestroyedEffect", Effect(root.transform, "Block Destroyed"));
            StartScenes.Set(table, "m_PowerCollectedEffect", Effect(root.transform, "Power Collected"));

            // The ball and the shot the paddle's pools copy.
            var ball = Child(root.transform, "Ball");
            ball.SetActive(false);
            ball.AddComponent<SpriteRenderer>();
            // A bounciness of 1 and no friction mean the ball leaves each bounce at the speed it
            // arrived, with nothing slowing it along a wall.
            ball.AddComponent<CircleCollider2D>().sharedMaterial = new PhysicsMaterial2D("Ball") { bounciness = 1f, friction = 0f };
            // With no gravity, the ball moves only by the velocity it is given.
            ball.AddComponent<Rigidbody2D>().gravityScale = 0f;
            var ballComponent = ball.AddComponent<ArkanoidBall>();
            foreach (var f in new[] { "m_BallTrailEffect", "m_BallStandartHit", "m_BallLostEffect" })
                StartScenes.Set(ballComponent, f, Effect(ball.transform, f.Substring(2)));
            var shot = Child(root.transform, "Projectile");
            shot.SetActive(false);
            shot.AddComponent<BoxCollider2D>();
            var projectile = shot.AddComponent<ArkanoidProjectile>();
            StartScenes.Set(projectile, "m_ProjectileHitEffect", Effect(shot.transform, "Hit"));
            StartScenes.Set(projectile, "m_MainLayer", shot.AddComponent<SpriteRenderer>());

            // The walls the ball bounces off at the edges of the games' camera (orthographic, size 5, 16:9), and the trigger
            // below the screen where a ball is lost.
            foreach (var (name, place, size) in new[] { ("Left Wall", new Vector2(-9.39f, 0), new Vector2(1, 12)), ("Right Wall", new Vector2(9.39f, 0), new Vector2(1, 12)),
                ("Top Wall", new Vector2(0, 5.5f), new Vector2(20, 1)), ("Bottom", new Vector2(0, -5.5f), new Vector2(20, 1)) })
            {
                var wall = Child(root.transform, name);
                wall.transform.localPosition = place;
                wall.AddComponent<BoxCollider2D>().size = size;
                // Only the bottom is a trigger, so a ball passes into it instead of bouncing back.
                wall.GetComponent<BoxCollider2D>().isTrigger = name == "Bottom";
            }

            // The paddle, moved by drags anywhere on the play area.
            var paddle = Child(root.transform, "Paddle");
            paddle.AddComponent<SpriteRenderer>();
            paddle.AddComponent<BoxCollider2D>();
            var paddleRenderer = paddle.AddComponent<ArkanoidPaddleRenderer>();
            StartScenes.Set(paddleRenderer, "m_BallPrefab", ballComponent);
            StartScenes.Set(paddleRenderer, "m_ProjectilePrefab", projectile);
            StartScenes.Set(paddleRenderer, "m_RecycleBin", root.transform.Find("Recycle Bin"));
            StartScenes.Set(paddleRenderer, "m_PaddleHitEffect", Effect(paddle.transform, "Hit"));
            StartScenes.Set(paddleRenderer, "m_PaddleTrailEffect", Effect(paddle.transform, "Trail"));
            DragArea(root, paddleRenderer);

            // The lives and the score.
            var lives = Child(root.transform, "Lives").AddComponent<ArkanoidLifeRenderer>();
            var life = Child(root.transform, "Life");
            life.SetActive(false);
            life.AddComponent<Image>();
            StartScenes.Set(lives, "m_HealthPrefab", life.AddComponent<ArkanoidLifeImage>());
            StartScenes.Set(lives, "m_RecycleBin", root.transform.Find("Recycle Bin"));
            // Find returns the "Score" child made earlier on the same line.
            Child(root.transform, "Score").AddComponent<ArkanoidScoreRenderer>().ScoreText = Child(root.transform.Find("Score"), "Text").AddComponent<Text>();
            return WithOnBoarding<ArkanoidOnBoarding>(root);
        }

        /// <summary>A clear area over the play field whose drags the bridge hands to the paddle.</summary>
        static void DragArea(GameObject root, MonoBehaviour paddle)
        {
            var area = Child(root.transform, "Drag Area");
            // The clear colour hides the image, but it stays a raycast target, so it still
            // receives the drags.
            area.AddComponent<Image>().color = Color.clear;
            var bridge = area.AddComponent<DragForwardBridge>();
            // This is set here because Fill is not run on the bridge, and PersistentDragCall.Awake
            // adds its listener to this event.
            bridge.OnDragEvent = new MyVvector2Event();
            var call = area.AddComponent<PersistentDragCall>();
            call.Bridge = bridge;
            call.Target = paddle;
        }

        /// <summary>The items panel of the bucket hint, which the store fills with the good and bad items.</summary>
        static GameObject Bucket(GameObject root)
        {
            // The bucket game sets up only the hand. Its hint renderer is BucketOnBoarding, which
            // is handed to the store rather than put on a "Hint" child.
            HintControl(root);
            var hint = Child(root.transform, "Bucket Hint");
            var onBoarding = hint.AddComponent<BucketOnBoarding>();
            StartScenes.Set(onBoarding, "m_ItemsPanel", Child(hint.transform, "Items").GetComponent<RectTransform>());
            onBoarding.m_GoodGroup = Child(hint.transform, "Good").GetComponent<RectTransform>();
            onBoarding.m_BadGroup = Child(hint.transform, "Bad").GetComponent<RectTransform>();
            onBoarding.m_Correct = Child(hint.transform, "Correct").AddComponent<Image>();
            onBoarding.m_Wrong = Child(hint.transform, "Wrong").AddComponent<Image>();
            onBoarding.m_Recycler = Child(hint.transform, "Recycler").transform;
            onBoarding.m_ItemPrefab = Child(hint.transform, "Item").AddComponent<Image>();
            StartScenes.Set(root.GetComponent<BucketGameStore>(), "m_OnBoarding", onBoarding);

            var paddle = Child(root.transform, "Paddle");
            paddle.AddComponent<AudioSource>();
            // As a trigger, the paddle reports the items it touches but does not stop them.
            paddle.AddComponent<BoxCollider2D>().isTrigger = true;
            var paddleRenderer = paddle.AddComponent<BucketGamePaddleRenderer>();
            paddleRenderer.PaddleSpriteRenderer = paddle.AddComponent<SpriteRenderer>();
            DragArea(root, paddleRenderer);

            // the falling item the spawner's pool copies
            var item = Child(root.transform, "Drop Item");
            item.SetActive(false);
            item.AddComponent<SpriteRenderer>();
            item.AddComponent<BoxCollider2D>();
            item.AddComponent<Rigidbody2D>().isKinematic = true;
            var drop = item.AddComponent<BucketDropItem>();
            // Fill is never run on the drop item, so its event is created here.
            drop.OnItemDestroyed = new UnityEvent();
            StartScenes.Set(drop, "m_OptionalLayer", Child(item.transform, "Layer").AddComponent<SpriteRenderer>());
            StartScenes.Set(drop, "m_GoodPS", Child(item.transform, "Good").AddComponent<ParticleSystem>());
            StartScenes.Set(drop, "m_BadPS", Child(item.transform, "Bad").AddComponent<ParticleSystem>());

            var spawner = Child(root.transform, "Spawner");
            spawner.AddComponent<AudioSource>();
            var spawnRenderer = spawner.AddComponent<BucketGameSpawnRenderer>();
            spawnRenderer.ItemPrefab = drop;

            // the power that falls now and then, picked up by the paddle
            var power = Child(root.transform, "Power Up");
            power.SetActive(false);
            power.AddComponent<BoxCollider2D>();
            power.AddComponent<Rigidbody2D>().isKinematic = true;
            var powerItem = power.AddComponent<BucketPowerItem>();
            StartScenes.Set(powerItem, "m_FrontLayer", power.AddComponent<SpriteRenderer>());
            StartScenes.Set(powerItem, "m_BackLayer", Child(power.transform, "Back").AddComponent<SpriteRenderer>());
            DefaultArt(powerItem);
            Fill(powerItem, root);
            spawnRenderer.PowerPrefab = powerItem;
            return root;
        }

        /// <summary>The tool bar the store sizes.</summary>
        static GameObject DrawingActivity(GameObject root)
        {
            // The store hands the canvas the main camera: it draws through the camera, zoomed with the page.
            root.GetComponent<Canvas>().renderMode = RenderMode.ScreenSpaceCamera;
            var store = root.GetComponent<DAStore>();
            store.ToolsGroup = Child(root.transform, "Tools").AddComponent<HorizontalLayoutGroup>();
            store.ToolsGroup.transform.localPosition = new Vector3(820, 470, 0);
            store.BucketToolElement = Child(store.ToolsGroup.transform, "Bucket").AddComponent<LayoutElement>();
            store.RubberToolElement = Child(store.ToolsGroup.transform, "Rubber").AddComponent<LayoutElement>();
            foreach (var element in new[] { store.BucketToolElement, store.RubberToolElement })
            {
                var tool = element.gameObject.AddComponent<DAToolButtonRenderer>();
                // There are only two elements, so anything that is not the bucket element is the
                // rubber.
                tool.Tool = element == store.BucketToolElement ? DAStore.Tool.Bucket : DAStore.Tool.Rubber;
                tool.ButtonShadow = element.gameObject.AddComponent<Image>();
                tool.ButtonImage = Child(element.transform, "Icon").AddComponent<Image>();
            }

            // The page: the picture the pointer fills (no raycast target, so a press on it is not a press on the UI).
            var container = Child(root.transform, "Page Container");
            // 1440 × 810 is 16:9, the same shape as the 1920 × 1080 screen at three quarters of
            // its size.
            container.GetComponent<RectTransform>().sizeDelta = new Vector2(1440, 810);
            var picture = Child(container.transform, "Page").AddComponent<RawImage>();
            picture.raycastTarget = false;
            picture.gameObject.AddComponent<AspectRatioFitter>();
            var page = container.AddComponent<DAPageRenderer>();
            StartScenes.Set(page, "m_Image", picture);
            StartScenes.Set(page, "m_PageContainer", container.GetComponent<RectTransform>());
            StartScenes.Set(page, "m_AudioSource", container.AddComponent<AudioSource>());

            // The palette: a scroller of colour swatches.
            var list = Child(root.transform, "Palette");
            list.GetComponent<RectTransform>().sizeDelta = new Vector2(1200, 150);
            list.transform.localPosition = new Vector3(0, -470, 0);
            list.AddComponent<ScrollRect>();
            var palette = list.AddComponent<DAPaletteRenderer>();
            palette.Scroller = list.AddComponent<StoryPlayer.EnhancedUI.EnhancedScroller.EnhancedScroller>();
            palette.CenterPointTransform = Child(list.transform, "Center").transform;
            palette.SpinningAudioSource = list.AddComponent<AudioSource>();
            var swatch = Child(Child(root.transform, "Swatch Prefab").transform, "Color");
            // The "Swatch Prefab" parent is hidden, not the swatch. The template stays out of
            // sight, while the swatch itself keeps activeSelf true, and Instantiate copies that
            // state.
            swatch.transform.parent.gameObject.SetActive(false);
            // A palette 1200 wide shows ten swatches of 120.
            swatch.AddComponent<LayoutElement>().preferredWidth = 120;
            var pick = swatch.AddComponent<DAColorPickRenderer>();
            pick.cellIdentifier = "Color";
            pick.InnerChildTransform = Child(swatch.transform, "Inner").GetComponent<RectTransform>();
            // The curve is 0 at both 0 and 1, so it gives 0 for any input in that range.
            pick.VerticalDisplacementWithHorizontalDistance = new AnimationCurve(new Keyframe(0, 0), new Keyframe(1, 0));
            pick.ColorImage = pick.InnerChildTransform.gameObject.AddComponent<Image>();
            pick.Button = swatch.AddComponent<Button>();
            pick.SpinningClickAudioSource = swatch.AddComponent<AudioSource>();
            palette.ColorPickPrefab = pick;

            var mixer = Child(root.transform, "Mixer").AddComponent<DAColorMixerRenderer>();
            mixer.transform.localPosition = new Vector3(-820, -470, 0);
            mixer.LeftPart = Child(mixer.transform, "Left").AddComponent<Image>();
            mixer.RightPart = Child(mixer.transform, "Right").AddComponent<Image>();
            return WithOnBoarding<DrawingActivityOnBoarding>(root);
        }

        /// <summary>The question panel, the answer panel and the answer button the renderer pools.</summary>
        static GameObject Quiz(GameObject root)
        {
            var panel = Child(root.transform, "Panel");
            panel.AddComponent<AudioSource>();
            var renderer = panel.AddComponent<QuizGameRenderer>();
            StartScenes.Set(renderer, "m_BackgroundImage", panel.AddComponent<Image>());
            var question = Child(panel.transform, "Question");
            StartScenes.Set(renderer, "m_QuestionElement", question.AddComponent<LayoutElement>());
            StartScenes.Set(renderer, "m_DescPanelImage", question.AddComponent<Image>());
            StartScenes.Set(renderer, "m_QuizTitle", Child(question.transform, "Title").AddComponent<StoryPlayerUIText>());
            StartScenes.Set(renderer, "m_QuizDescription", Child(question.transform, "Description").AddComponent<StoryPlayerUIText>());
            var answers = Child(panel.transform, "Answers");
            answers.AddComponent<HorizontalLayoutGroup>();
            StartScenes.Set(renderer, "m_AnswerElement", answers.AddComponent<LayoutElement>());
            StartScenes.Set(renderer, "m_AnswerPanel", answers.transform);
            StartScenes.Set(renderer, "m_BlockPanel", Child(panel.transform, "Blocker"));
            StartScenes.Set(renderer, "m_Recycler", Child(panel.transform, "Recycler").transform);

            var answer = Child(panel.transform, "Answer");
            answer.SetActive(false);
            answer.AddComponent<AudioSource>();
            answer.AddComponent<LayoutElement>();
            answer.AddComponent<PopInAnimation>();
            var control = answer.AddComponent<QuizAnswerControl>();
            control.BackImage = answer.AddComponent<Image>();
            control.AnswerText = Child(answer.transform, "Text").AddComponent<StoryPlayerUIText>();
            var button = answer.AddComponent<Button>();
            var call = answer.AddComponent<PersistentCall>();
            call.Button = button;
            call.Target = control;
            // The method is named as text, so it has to keep matching a method on
            // QuizAnswerControl.
            call.Method = "OnClick";
            StartScenes.Set(renderer, "m_ItemPrefab", control);
            return root;
        }

        /// <summary>The card board with its card, power-up and effects.</summary>
        static GameObject Memory(GameObject root)
        {
            root.AddComponent<CanvasScaler>().referenceResolution = new Vector2(1920, 1080);
            var board = Child(root.transform, "Board");
            board.AddComponent<AudioSource>();
            var renderer = board.AddComponent<MemBoardRenderer>();
            var grid = Child(board.transform, "Grid");
            StartScenes.Set(renderer, "m_Root", grid.transform);
            var layout = grid.AddComponent<GridLayoutGroup>();
            layout.constraint = GridLayoutGroup.Constraint.FixedRowCount; // the board sets the row count
            StartScenes.Set(renderer, "m_Grid", layout);
            StartScenes.Set(renderer, "m_Blocker", Child(board.transform, "Blocker"));
            StartScenes.Set(renderer, "m_Recycler", Child(board.transform, "Recycler").transform);
            StartScenes.Set(renderer, "m_RecyclerPowers", Child(board.transform, "Recycler Powers").transform);
            // Each effect's child carries the full field name, prefix included.
            foreach (var effect in new[] { "m_HintEffect", "m_VictoryEffect", "m_TrailEffect", "m_PairEffect", "m_PowerCollectedEffect" })
                StartScenes.Set(renderer, effect, Effect(board.transform, effect));

            var card = Child(board.transform, "Card");
            card.SetActive(false);
            var memCard = card.AddComponent<MemCard>();
            foreach (var image in new[] { "m_BackLayerImage", "m_MemImage", "m_BackImage", "m_FrontLayerImage" })
                StartScenes.Set(memCard, image, Child(card.transform, image).AddComponent<Image>());
            StartScenes.Set(memCard, "m_WrongEffectPrefab", Effect(card.transform, "Wrong"));
            StartScenes.Set(memCard, "m_CorrectEffectPrefab", Effect(card.transform, "Correct"));
            StartScenes.Set(renderer, "m_ItemPrefab", memCard);

            var power = Child(board.transform, "Power Up");
            power.SetActive(false);
            var powerUp = power.AddComponent<MemGamePowerUp>();
            StartScenes.Set(powerUp, "m_MainSpriteRenderer", power.AddComponent<SpriteRenderer>());
            StartScenes.Set(powerUp, "m_BackSpriteRenderer", Child(power.transform, "Back").AddComponent<SpriteRenderer>());
            StartScenes.Set(powerUp, "m_BoxCollider", power.AddComponent<BoxCollider2D>());
            DefaultArt(powerUp);
            Fill(powerUp, root);
            StartScenes.Set(renderer, "m_PowerUpPrefab", powerUp);
            return WithOnBoarding<MemoryGameOnBoarding>(root);
        }

        /// <summary>A power-up's own picture and glow, shown when the story's game names none.</summary>
        static void DefaultArt(Component powerUp)
        {
            // The sprite covers the whole 64 × 64 texture and pivots at its centre. Each call
            // makes a new texture, so power-ups never share one.
            var sprite = Sprite.Create(new Texture2D(64, 64), new Rect(0, 0, 64, 64), new Vector2(.5f, .5f));
            StartScenes.Set(powerUp, "m_MainSprite", sprite);
            // The same sprite serves as the main picture and the only back sprite.
            StartScenes.Set(powerUp, "m_BackSprites", new System.Collections.Generic.List<Sprite> { sprite });
        }

        static ParticleSystem Effect(Transform parent, string name)
        {
            var effect = Child(parent, name);
            effect.SetActive(false);
            return effect.AddComponent<ParticleSystem>();
        }

        /// <summary>The board with its piece (a quad mesh the board cuts out with the connector masks) and background.</summary>
        static GameObject Jigsaw(GameObject root)
        {
            var board = Child(root.transform, "Board");
            var renderer = board.AddComponent<JigsawPuzzleBoardRenderer>();
            StartScenes.Set(renderer, "m_AudioSource", board.AddComponent<AudioSource>());
            var piece = Quad(root.transform, "Piece");
            var pieceRenderer = piece.AddComponent<JigsawPuzzlePieceRenderer>();
            pieceRenderer.PieceRenderer = piece.GetComponent<MeshRenderer>();
            pieceRenderer.PieceMeshFilter = piece.GetComponent<MeshFilter>();
            pieceRenderer.PieceCollider = piece.AddComponent<BoxCollider>();
            StartScenes.Set(renderer, "m_PiecePrefab", pieceRenderer);
            StartScenes.Set(renderer, "m_BackgroundPrefab", Quad(root.transform, "Background"));
            StartScenes.Set(renderer, "m_Recycler", Child(root.transform, "Recycler").transform);
            StartScenes.Set(renderer, "m_PieceMaterial", new Material(Shader.Find("Puzzle/Piece")));
            foreach (var mask in new[] { "m_Connector", "m_InvertedConnector", "m_Mask" })
                StartScenes.Set(renderer, mask, new Texture2D(4, 4));
            foreach (var effect in new[] { "m_PlacePieceParticleSystem", "m_SmokeParticleSystem", "m_PickPieceParticleSystem" })
                StartScenes.Set(renderer, effect, Effect(board.transform, effect));
            return WithOnBoarding<JigsawPuzzleOnBoarding>(root);
        }

        static GameObject Quad(Transform parent, string name)
        {
            var quad = Child(parent, name);
            quad.SetActive(false);
            var mesh = new Mesh();
            // Vertices are listed bottom-left, top-right, bottom-right, top-left, and the triangle
            // indices below rely on that order.
            mesh.vertices = new[] { new Vector3(-0.5f, -0.5f, 0), new Vector3(0.5f, 0.5f, 0), new Vector3(0.5f, -0.5f, 0), new Vector3(-0.5f, 0.5f, 0) };
            mesh.uv = new[] { new Vector2(0, 0), new Vector2(1, 1), new Vector2(1, 0), new Vector2(0, 1) };
            // Both triangles wind clockwise as seen from -z: (-.5,-.5)→(.5,.5)→(.5,-.5) and
            // (.5,.5)→(-.5,-.5)→(-.5,.5). A camera looking down +z sees their front faces. Each UV
            // is its vertex plus 0.5, so a texture spans the 1×1 quad exactly.
            mesh.triangles = new[] { 0, 1, 2, 1, 0, 3 };
            quad.AddComponent<MeshFilter>().sharedMesh = mesh;
            // Shader.Find only finds shaders that are part of the build, so this name must stay
            // exact.
            quad.AddComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Unlit/Transparent"));
            return quad;
        }

        /// <summary>The board with its piece and the input that reports drags.</summary>
        static GameObject SlidePuzzle(GameObject root)
        {
            var board = Child(root.transform, "Board").AddComponent<SlidePuzzleBoardRenderer>();
            var piece = Child(root.transform, "Piece");
            piece.SetActive(false);
            piece.AddComponent<BoxCollider>();
            StartScenes.Set(board, "m_PiecePrefab", piece.AddComponent<SlidePuzzlePieceRenderer>());
            StartScenes.Set(board, "m_Recycler", Child(root.transform, "Recycler").transform);
            // This is an empty array, not null: the board is given no fireworks.
            StartScenes.Set(board, "m_Fireworks", new ParticleSystem[0]);
            Child(root.transform, "Input").AddComponent<SlidePuzzleInputManager>();
            return WithOnBoarding<SlidePuzzleOnBoarding>(root);
        }

        /// <summary>Three holes and the board that pops items out of them.</summary>
        static GameObject Whac(GameObject root)
        {
            var board = Child(root.transform, "Board").AddComponent<WhacBoardRenderer>();
            for (var i = 0; i < 3; i++)
            {
                var hole = Child(board.transform, "Hole " + i).AddComponent<WhacHoleRenderer>();
                hole.gameObject.AddComponent<Image>();
                hole.BackLayerImage = Child(hole.transform, "Back").AddComponent<Image>();
                hole.ItemImage = Child(hole.transform, "Item").AddComponent<Image>();
                // Each hole's item starts hidden.
                hole.ItemImage.gameObject.SetActive(false);
                // Holes is added to here and never created in this file, so the board must already
                // hold a list. The holes are named "Hole 0" to "Hole 2".
                board.Holes.Add(hole);
            }
            return WithOnBoarding<WhacGameOnBoarding>(root);
        }

        static GameObject Child(Transform parent, string name)
        {
            // Every child gets a RectTransform, which is why GetComponent<RectTransform> on a
            // child made here is never null.
            var go = new GameObject(name, typeof(RectTransform));
            // Passing false keeps the child's local position, rotation and scale at their defaults
            // instead of keeping its world ones.
            go.transform.SetParent(parent, false);
            return go;
        }
    }

    /// <summary>
    /// A drag bridge's persistent listener, as the prefab file stores it: on load it hands each drag
    /// delta to its target's OnDrag.
    /// </summary>
    public class PersistentDragCall : MonoBehaviour
    {
        public DragForwardBridge Bridge;
        public MonoBehaviour Target;

        void Awake()
        {
            // Listeners are added at run time in Awake, which runs only when a copy becomes
            // active. The bridge's OnDragEvent must already be non-null. SendMessage reaches every
            // OnDrag on the target's GameObject, not just Target's, and by default it logs an
            // error when there is none.
            Bridge.OnDragEvent.AddListener(delta => Target.SendMessage("OnDrag", delta));
        }
    }
}
