using System.Collections.Generic;
using FlyAngry;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace PeldaNorPlayer
{
    /// <summary>
    /// What the FlyAngry content's scenes hold, built as Unity would load them. The start menu: the
    /// main camera, the configuration store with the QR list of the bird cards, the collection
    /// (four birds, a locked one opens the unlock popup), the unlock popup, the QR screen behind
    /// the load screen, the campaign map (blocks of three level pins over the campaign's levels),
    /// and the toy hint, whose first close reads the navigation store and so registers it with its
    /// dispatcher. The game scene: the round store, the camera and the level's chunks. The unlock
    /// scene: the reveal of the bird in the navigation store's payload.
    /// </summary>
    public static class FlyAngryScenes
    {
        public static void Register()
        {
            EngineHost.RegisterScene(GameScene.MainMenuSceneName, () => StartMenu());
            EngineHost.RegisterScene(GameScene.GameSceneName, () => Game());
            EngineHost.RegisterScene(GameScene.FlierUnlockSceneName, () => FlierUnlock());
            EngineHost.RegisterScene(GameScene.EndGameSceneName, () => EndGame());
        }

        /// <summary>The QR codes printed on the bird cards (ContentDatabase.json lists the same).</summary>
        public static BirdQRCodeDictionary QRCodes()
        {
            return new BirdQRCodeDictionary { { "AB-RED", FlierType.Red }, { "AB-YELLOW", FlierType.Yellow }, { "AB-BLUE", FlierType.Blue } };
        }

        static readonly FlierType[] Birds = { FlierType.Hatchling, FlierType.Red, FlierType.Yellow, FlierType.Blue };

        public static StartMenuRenderer StartMenu()
        {
            var cam = new GameObject("Main Camera");
            cam.tag = "MainCamera";
            cam.AddComponent<Camera>();
            var listing = Listing();

            if (!FlyAngryConfigurationStore.InstanceExists)
            {
                var storeGo = new GameObject("FlyAngryConfigurationStore");
                storeGo.SetActive(false);
                storeGo.AddComponent<FlyAngryConfigurationStore>().QRList = QRCodes();
                storeGo.SetActive(true);
            }

            var go = new GameObject("StartMenu");
            go.SetActive(false);
            var menu = go.AddComponent<StartMenuRenderer>();
            menu.Root = Child(go, "Root");
            menu.GameCanvas = Child(go, "Canvas").AddComponent<Canvas>();
            menu.BirdContainer = Child(menu.Root, "Birds").transform;
            menu.UnlockMenu = UnlockPopup(go);
            foreach (var type in Birds)
            {
                var bird = Child(menu.BirdContainer.gameObject, type.ToString()).AddComponent<FlierCollectionControl>();
                bird.FlierType = type;
                bird.LockedObject = Child(bird.gameObject, "Lock");
                Button(bird.gameObject, bird.OpenUnlock);
            }
            Button(Child(menu.Root, "Play"), menu.OpenModeSelection);
            Button(Child(menu.Root, "QR"), menu.OpenQR);
            Button(Child(menu.Root, "Close"), menu.CloseGame);
            menu.LoadScreen = Child(go, "LoadScreen");
            menu.LoadScreen.SetActive(false);
            QRScreen(menu.LoadScreen);
            menu.LocalizationHub = ScriptableObject.CreateInstance<LocalizationHub>();
            menu.LocalizationHub.LocalizationData["EN"] = new FlyAngry.LocalizationData { { "PLAY", "Play" } };
            menu.LocalizationHub.LocalizationData["PT"] = new FlyAngry.LocalizationData { { "PLAY", "Jogar" } };

            Campaign(listing);
            ToyHint();
            go.SetActive(true);
            return menu;
        }

        /// <summary>The star unlock popup (in the start menu and in the team area prefab): the preview spot, the texts, and its three buttons.</summary>
        static StarBirdUnlockControl UnlockPopup(GameObject parent)
        {
            var go = Child(parent, "UnlockMenu");
            go.SetActive(false);
            go.AddComponent<AudioSource>();
            var popup = go.AddComponent<StarBirdUnlockControl>();
            var panel = Child(go, "Popup");
            popup.FlierContainer = Child(panel, "Flier").transform;
            popup.TotalStarsText = Child(panel, "TotalStars").AddComponent<Text>();
            popup.BirdCostText = Child(panel, "Cost").AddComponent<Text>();
            popup.QRTip = Child(panel, "QRTip").AddComponent<Text>();
            popup.StarTip = Child(panel, "StarTip").AddComponent<Text>();
            var unlock = Child(panel, "Unlock");
            popup.UnlockButtonRT = unlock.AddComponent<RectTransform>();
            Button(unlock, popup, "UnlockBird");
            Button(Child(panel, "QR"), popup, "OpenQR");
            Button(Child(panel, "Close"), popup, "Close");
            Gather(panel);
            return popup;
        }

        /// <summary>The camera reader, shown by the load screen: the scanner, its crosshair and the error box.</summary>
        static QRCodeRenderer QRScreen(GameObject parent)
        {
            var go = Child(parent, "QR");
            var screen = go.AddComponent<QRCodeRenderer>();
            screen.Root = Child(go, "Root");
            screen.QRCanvas = Child(go, "Canvas").AddComponent<Canvas>();
            screen.ScreenspaceCamera = Child(go, "Camera").AddComponent<Camera>();
            screen.LiveScanner = Child(go, "Scanner").AddComponent<MobileQRScanner>();
            screen.CrossairAnimator = Child(go, "Crosshair").AddComponent<Animator>();
            screen.ErrorBox = Child(screen.Root, "Error");
            screen.ErrorBox.SetActive(false);
            screen.ErrorBoxText = Child(screen.ErrorBox, "Text").AddComponent<Text>();
            Button(Child(screen.ErrorBox, "OK"), screen.CloseErrorBox);
            screen.BlockPanel = Child(go, "Block");
            screen.CloseButton = Child(screen.Root, "Close");
            Button(screen.CloseButton, screen.Close);
            screen.QRList = QRCodes();
            return screen;
        }

        /// <summary>The campaign map: the scroller over a block prefab of three pins, the back button and the loading screen.</summary>
        static void Campaign(PrefabListing listing)
        {
            var go = new GameObject("Campaign");
            go.SetActive(false);
            var campaign = go.AddComponent<CampaignMenuRenderer>();
            campaign.Root = Child(go, "Root");
            Button(Child(campaign.Root, "Back"), campaign.ProcessBackButton);
            campaign.LoadingScreen = Child(go, "Loading");

            var prefabs = Child(go, "Prefabs");
            prefabs.SetActive(false);
            var pin = Child(prefabs, "Pin");
            pin.AddComponent<AudioSource>();
            var levelPin = pin.AddComponent<CampaignMapLevelPin>();
            levelPin.UnlockedPin = Child(pin, "Unlocked");
            levelPin.LockedPin = Child(pin, "Locked");
            Child(levelPin.LockedPin, "Lock");
            levelPin.UnlockedLevelText = Child(levelPin.UnlockedPin, "Level").AddComponent<TMPro.TextMeshPro>();
            levelPin.LockedLevelText = Child(levelPin.LockedPin, "Level").AddComponent<TMPro.TextMeshPro>();
            levelPin.StarList = new List<GameObject>();
            for (int i = 0; i < 3; i++) levelPin.StarList.Add(Child(levelPin.UnlockedPin, "Star" + i));
            var block = Child(prefabs, "Block").AddComponent<CampaignMapBlock>();
            block.PinPrefab = levelPin;
            block.LevelRootList = new List<Transform>();
            block.PropRootList = new List<Transform>();
            for (int i = 0; i < 3; i++)
            {
                block.LevelRootList.Add(Child(block.gameObject, "Level" + i).transform);
                block.PropRootList.Add(Child(block.gameObject, "Prop" + i).transform);
            }

            var scroller = Child(go, "Map").AddComponent<CampaignMapScroller>();
            scroller.NumBlocks = 2;
            scroller.BlockPrefab = block;
            scroller.PrefabListing = listing;
            scroller.LevelList = Levels(listing);
            scroller.MapScrollRect = Child(campaign.Root, "MapScroll").AddComponent<MapScrollRect>();
            scroller.MapScrollRect.content = Child(scroller.MapScrollRect.gameObject, "Content").AddComponent<RectTransform>();
            scroller.MapScrollRect.onValueChanged.AddListener(scroller.OnDrag);
            campaign.MapScroller = scroller;
            go.SetActive(true);
        }

        /// <summary>The toy hint popup over the menu; it closes itself as it starts.</summary>
        static void ToyHint()
        {
            var go = new GameObject("ToyHint");
            go.SetActive(false);
            go.AddComponent<AudioSource>();
            var hint = go.AddComponent<ToyHintHelper>();
            hint.CanvasOwner = go.AddComponent<Canvas>();
            hint.Root = Child(go, "Root");
            hint.HintRT = Child(hint.Root, "Hint").AddComponent<RectTransform>();
            hint.QRText = Child(hint.Root, "QRText").AddComponent<Text>();
            hint.ToyText = Child(hint.Root, "ToyText").AddComponent<Text>();
            hint.ToyFx = Child(go, "ToyFx");
            Button(Child(hint.Root, "QR"), hint.OpenQR);
            Gather(hint.Root);
            go.SetActive(true);
        }

        static readonly Dictionary<FlierType, System.Type> BirdClasses = new Dictionary<FlierType, System.Type>
        {
            { FlierType.Hatchling, typeof(HatchlingBird) }, { FlierType.Red, typeof(RedBird) }, { FlierType.Yellow, typeof(YellowBird) },
            { FlierType.Blue, typeof(BlueBird) }, { FlierType.BigRed, typeof(BigRedBird) }, { FlierType.Pink, typeof(PinkBird) },
            { FlierType.Orange, typeof(OrangeBird) }, { FlierType.White, typeof(WhiteBird) }, { FlierType.PigAviator, typeof(PigAviator) }
        };

        /// <summary>The prefab list asset: a preview and a game bird (its parts filled in, its collider and flight settings) per type, the pig fighter, the wall, the egg basket.</summary>
        static PrefabListing Listing()
        {
            var prefabs = new GameObject("Prefabs");
            prefabs.SetActive(false);
            var listing = ScriptableObject.CreateInstance<PrefabListing>();
            foreach (FlierType type in System.Enum.GetValues(typeof(FlierType)))
            {
                var preview = Child(prefabs, type + "Preview");
                preview.AddComponent<MockFlier>().ModelAnimator = preview.AddComponent<Animator>();
                listing.UIBirdList[type] = preview;
            }
            foreach (var bird in BirdClasses)
            {
                var flier = Child(prefabs, bird.Key + "Bird");
                flier.tag = "Bird";
                flier.AddComponent<SphereCollider>().radius = 1;
                flier.AddComponent<Rigidbody>().isKinematic = true;
                var movement = flier.AddComponent<MovementHandler>();
                movement.UseGravity = true;
                movement.isKinematic = true;
                movement.CollisionLayer = 1 << SolidLayer;
                movement.MaxVelocity = new Vector3(50, 50, 100);
                movement.MaxHeight = 100;
                movement.HorizonalMovementLimited = true;
                var wired = IxraDorScenes.Wire((BaseFlier)flier.AddComponent(bird.Value));
                wired.BreakLayers = 1 << BreakLayer;
                listing.BirdList[bird.Key] = wired.gameObject;
            }
            listing.PList[SpawnType.FighterPig] = Child(prefabs, "FighterPig");
            listing.PList[SpawnType.FighterPig].AddComponent<FighterPig>();
            // A wall across the way (the bird crashes into it) and a basket of eggs that flees the bird until caught.
            var barrier = Child(prefabs, "Barrier");
            barrier.AddComponent<Barrier>().AnimationControl = barrier.AddComponent<Animator>();
            Solid(Child(barrier, "Wall"), new Vector3(0, 20, 0), new Vector3(60, 40, 4));
            listing.PList[SpawnType.Barrier] = barrier;
            var basket = Child(prefabs, "EggBasket");
            var catchZone = basket.AddComponent<SphereCollider>();
            catchZone.isTrigger = true;
            catchZone.radius = 50;
            var eggs = basket.AddComponent<EggBasket>();
            eggs.ActivationDistance = 300;
            eggs.InOutSpeed = 600;
            eggs.SpeedDecayPercentage = 0.1f;
            listing.PList[SpawnType.EggBasket] = basket;
            return listing;
        }

        /// <summary>
        /// The campaign: six levels of 6000 units with two checkpoints, built from one chunk
        /// catalogue (a start chunk, pathways of three lengths each with two pig spawn points and
        /// an egg basket's, most with a wall's, a checkpoint with its gate, and an end chunk with
        /// its landing trigger), every chunk on solid ground and the way through boost rings; the
        /// first is always open.
        /// </summary>
        static CampaignLevelList Levels(PrefabListing listing)
        {
            var root = new GameObject("Chunks");
            root.SetActive(false);
            Object.DontDestroyOnLoad(root);
            var catalogue = Catalogue(Child(root, "Chunks"));

            var list = ScriptableObject.CreateInstance<CampaignLevelList>();
            for (int id = 1; id <= 6; id++)
            {
                var lp = ScriptableObject.CreateInstance<LevelParameters>();
                lp.LevelID = id;
                lp.AlwaysUnlocked = id == 1;
                lp.LevelLength = 6000;
                lp.CheckPointCount = 2;
                lp.ChunkList = catalogue;
                lp.SpawnParameters = ScriptableObject.CreateInstance<LevelSpawnParameters>();
                list.LevelDictionary[id] = lp;
            }
            return list;
        }

        /// <summary>The chunk catalogue; each pathway and checkpoint chunk holds a boost ring across the way.</summary>
        static ChunkList Catalogue(GameObject prefabs)
        {
            var chunks = ScriptableObject.CreateInstance<ChunkList>();
            GameObject Add<T>(ChunkType type, LengthType length, string name) where T : BaseChunk
            {
                var go = Child(prefabs, name);
                go.AddComponent<T>().LengthType = length;
                if (!chunks.TypeDictionary.ContainsKey(type))
                    chunks.TypeDictionary[type] = new ChunkTypeList { LengthDictionary = new LengthTypeDictionary() };
                var lengths = chunks.TypeDictionary[type].LengthDictionary;
                if (!lengths.ContainsKey(length))
                    lengths[length] = new LengthTypeList { PrefabList = new List<GameObject>() };
                lengths[length].PrefabList.Add(go);
                return go;
            }
            var start = Add<StartChunk>(ChunkType.Start, LengthType.Double, "Start");
            start.GetComponent<StartChunk>().SlingshotAnchor = Child(start, "Anchor").transform;
            foreach (LengthType l in new[] { LengthType.Single, LengthType.Double, LengthType.Triple })
                for (int i = 0; i < 3; i++)
                {
                    var chunk = Add<PathwayChunk>(ChunkType.Pathway, l, "Path" + l + i);
                    var root = Child(chunk, "Spawns");
                    chunk.GetComponent<PathwayChunk>().SpawnRoot = root.transform;
                    for (int j = 0; j < 2; j++)
                        Point(root, "Point" + j, SpawnType.FighterPig, new Vector3(j * 50, 0, 100));
                    Point(root, "Eggs", SpawnType.EggBasket, new Vector3(0, 120, 150));
                    if (i > 0) Point(root, "Wall", SpawnType.Barrier, new Vector3(0, -GroundDepth, 225));
                }
            var checkpoint = Add<CheckpointChunk>(ChunkType.Checkpoint, LengthType.Double, "Checkpoint").GetComponent<CheckpointChunk>();
            checkpoint.SlingshotAnchor = Child(checkpoint.gameObject, "Anchor").transform;
            checkpoint.Sparks = Child(checkpoint.gameObject, "Sparks").AddComponent<ParticleSystem>();
            var gate = checkpoint.gameObject.AddComponent<CapsuleCollider>();
            gate.center = new Vector3(0, 20, 250);
            gate.radius = 60;
            gate.height = 2 * GroundDepth + 100;
            var end = Add<EndChunk>(ChunkType.End, LengthType.Double, "End").GetComponent<EndChunk>();
            end.LandingAnchor = Child(end.gameObject, "Landing").transform;
            end.LandingAnchor.localPosition = new Vector3(0, -GroundDepth, 250);
            var landing = end.GetComponent<BoxCollider>();
            landing.center = new Vector3(0, 0, 250);
            landing.size = new Vector3(300, 2 * GroundDepth, 500);
            foreach (Transform chunk in prefabs.transform)
            {
                var length = chunk.GetComponent<BaseChunk>().Length;
                Solid(Child(chunk.gameObject, "Ground"), new Vector3(0, -GroundDepth - 5, length / 2f), new Vector3(300, 10, length));
                if (!(chunk.GetComponent<BaseChunk>() is StartChunk) && !(chunk.GetComponent<BaseChunk>() is EndChunk))
                {
                    var ring = Child(chunk.gameObject, "Ring");
                    ring.transform.localPosition = new Vector3(0, GroundDepth / 2, 50);
                    ring.AddComponent<AudioSource>();
                    Child(ring, "Hoop");
                    var hoop = ring.AddComponent<BoxCollider>();
                    hoop.isTrigger = true;
                    hoop.size = new Vector3(300, 3 * GroundDepth, 10);
                    ring.AddComponent<OnboardingWaypoint>().Boost = true;
                }
            }
            return chunks;
        }

        /// <summary>The layers of the level's solid parts (ground and walls: a bird crashes there) and of what a bird breaks through.</summary>
        const int SolidLayer = 8, BreakLayer = 9;

        /// <summary>How far below the slingshot the ground lies.</summary>
        const float GroundDepth = 100;

        static void Solid(GameObject go, Vector3 center, Vector3 size)
        {
            go.layer = SolidLayer;
            var box = go.AddComponent<BoxCollider>();
            box.center = center;
            box.size = size;
        }

        static void Point(GameObject root, string name, SpawnType type, Vector3 position)
        {
            var sp = Child(root, name).AddComponent<BaseSpawnPoint>();
            sp.SpawnType = type;
            sp.Weight = 1;
            sp.IgnoreBounds = true;
            sp.transform.localPosition = position;
        }

        /// <summary>
        /// The game scene: the round store (with its audio source, the prefab list and the
        /// portrait list, a team area prefab of three sling slots and a special one that holds the
        /// team selection screen, the slingshot prefab), the camera that follows the bird (its
        /// checkpoint flag, its slow-motion tint), the UI camera, the HUD and the chunk manager that
        /// builds the started level.
        /// </summary>
        public static FlyAngryStore Game()
        {
            var prefabs = new GameObject("Prefabs");
            prefabs.SetActive(false);
            var area = Child(prefabs, "TeamArea");
            var team = area.AddComponent<TeamArea>();
            team.SlingshotPosition = Child(area, "Slingshot").transform;
            team.SelectionCamPos = Child(area, "CamPos").transform;
            team.StartBase = Child(area, "Base");
            team.SlingSpawnRoot = Child(area, "Slots").transform;
            for (int i = 0; i < 4; i++)
                Child(team.SlingSpawnRoot.gameObject, "Slot" + i).AddComponent<SlingSpawnpoint>().IsSpecial = i == 3;
            TeamSelection(area);

            var go = new GameObject("FlyAngryStore");
            go.SetActive(false);
            go.AddComponent<AudioSource>();
            var store = go.AddComponent<FlyAngryStore>();
            var cam = new GameObject("Main Camera");
            cam.tag = "MainCamera";
            cam.AddComponent<Camera>();
            cam.AddComponent<SmoothFollow>().MaxSpeed = 200;
            store.CamHandler = cam.AddComponent<CameraHandler>();
            store.CamHandler.FadeImage = new GameObject("Fade").AddComponent<Image>();
            store.CamHandler.CheckpointFlagPS = Child(cam, "CheckpointFlag").AddComponent<ParticleSystem>();
            store.CamHandler.SlomoCorrection = cam.AddComponent<UnityStandardAssets.ImageEffects.ColorCorrectionLookup>();
            store.UICamera = new GameObject("UICamera").AddComponent<Camera>();
            store.TeamAreaPrefab = team;
            store.SlingshotPrefab = Slingshot(prefabs);
            store.PrefabListing = Listing();
            store.FlierPortraitDB = ScriptableObject.CreateInstance<FlierPortraitDB>();
            foreach (FlierType type in System.Enum.GetValues(typeof(FlierType)))
                store.FlierPortraitDB.FList[type] = new FlierPortraitData();
            go.SetActive(true);
            Hud(store);
            Result(store);

            var level = FlyAngryConfigurationStore.Instance.LevelParameters;
            var chunks = new GameObject("Chunks");
            chunks.SetActive(false);
            var manager = chunks.AddComponent<ChunkManager>();
            manager.ChunkList = level != null ? level.ChunkList : null;
            manager.ViewMinLength = 1500;
            chunks.SetActive(true);
            return store;
        }

        /// <summary>
        /// The HUD: the drag surface (its bridge hands each drag to the current bird), the top bar
        /// (the team's slots, the power bar with its power button, the back button), the path
        /// view's progress handle, the checkpoint text, the bonus icon, the power overlay, the
        /// starting blocker, the power tip and the toy bonus box (the fill-bar bonuses, their
        /// icons shown).
        /// </summary>
        static UIRenderer Hud(FlyAngryStore store)
        {
            var go = new GameObject("UI");
            go.SetActive(false);
            go.AddComponent<Canvas>();
            var ui = go.AddComponent<UIRenderer>();
            var surface = Child(go, "DragSurface");
            surface.AddComponent<Image>().color = Color.clear;
            var bridge = surface.AddComponent<DragBridge>();
            bridge.OnDragEvent = new MyVvector2Event();
            bridge.OnDragEvent.AddListener(delta => { if (store.CurrentBird != null) store.CurrentBird.OnDrag(delta); });
            bridge.OnDragEnd = new UnityEvent();
            bridge.OnDragEnd.AddListener(() => { if (store.CurrentBird != null) store.CurrentBird.OnDragEnd(); });
            ui.Root = Child(go, "Root");
            ui.Top = Child(ui.Root, "Top");
            ui.SlotControl = Child(ui.Top, "Slots").AddComponent<GameSlotControl>();
            ui.SlotControl.PortraitDB = store.FlierPortraitDB;
            ui.SlotControl.GrayScaleMat = new Material((Shader)null);
            for (int i = 0; i < 4; i++)
                Child(Child(ui.SlotControl.gameObject, "Slot" + i), "Portrait").AddComponent<Image>();
            var bar = Child(ui.Top, "PowerBar");
            ui.PowerBar = bar.AddComponent<PowerBarControler>();
            ui.PowerBar.PowerbarAnimator = ui.PowerbarAnimator = bar.AddComponent<Animator>();
            ui.PowerBar.MainBarImage = Child(bar, "Main").AddComponent<Image>();
            ui.PowerBar.TargetBarImage = Child(bar, "Target").AddComponent<Image>();
            ui.PowerBar.MainBarImage.fillAmount = ui.PowerBar.TargetBarImage.fillAmount = 0;
            ui.BoostFwdCDImage = Child(bar, "Cooldown").AddComponent<Image>();
            ui.CDAnimator = ui.BoostFwdCDImage.gameObject.AddComponent<Animator>();
            ui.PowerBar.PowerButton = Child(bar, "Power");
            ui.PowerBar.PowerButton.SetActive(false);
            Button(ui.PowerBar.PowerButton, ui, "UsePower");
            Button(Child(ui.Top, "Back"), ui, "GoBack");
            ui.PathView = Child(ui.Root, "PathView");
            ui.ProgressHandleImage = Child(ui.PathView, "Handle").AddComponent<Image>();
            ui.CheckpointText = Child(ui.Root, "Checkpoint").AddComponent<Text>();
            ui.BonusImage = Child(ui.Root, "Bonus").AddComponent<Image>();
            ui.OverlayControl = Child(go, "Overlay").AddComponent<PowerOverlayControl>();
            ui.OverlayControl.gameObject.AddComponent<Image>();
            ui.RedPowerColor = Color.red;
            ui.ChuckPowerColor = Color.yellow;
            ui.TerrencePowerColor = new Color(0.5f, 0, 0);
            ui.StartingBlocker = Child(go, "Blocker");

            var tip = Child(go, "PowerTip");
            ui.PowerOnboarding = tip.AddComponent<PowerOnboardingControl>();
            var popup = Child(tip, "Popup");
            ui.PowerOnboarding.OnboardingMessage = Child(popup, "Message").AddComponent<Text>();
            ui.PowerOnboarding.OnboardingImage = Child(popup, "Image").AddComponent<Image>();
            ui.PowerOnboarding.ImageList = new PowerOnboardingControl.BirdPrefabDictionary();
            foreach (FlierType type in System.Enum.GetValues(typeof(FlierType)))
                ui.PowerOnboarding.ImageList[type] = new PowerOnboardingControl.OnboardingBirdPowerInfo();
            Button(Child(popup, "Close"), ui.PowerOnboarding, "Close");
            Gather(popup);

            var box = Child(go, "ToyBonus");
            box.AddComponent<AudioSource>();
            var bonus = ui.ToyBonusHandler = box.AddComponent<ToyBonusHandler>();
            bonus.Root = Child(box, "Root");
            bonus.BonuInfoText = Child(bonus.Root, "Info").AddComponent<TMPro.TextMeshPro>();
            Button(Child(bonus.Root, "Close"), bonus, "Close");
            bonus.BoxAnimator = Child(box, "Box").AddComponent<Animator>();
            bonus.BonusImageRenderer = Child(bonus.BoxAnimator.gameObject, "Bonus").AddComponent<SkinnedMeshRenderer>();
            bonus.BonusImageRenderer.materials = new[] { new Material((Shader)null) };
            bonus.BonusListing = ScriptableObject.CreateInstance<BonusListing>();
            ui.ValidUIBonus = new List<ToyBonusType> { ToyBonusType.FillBar50, ToyBonusType.FillBar75, ToyBonusType.FillBar100 };
            foreach (var type in ui.ValidUIBonus)
                bonus.BonusListing.ToyInfoList[type] = new ToyBonusInfo { Weight = 1, Image = new Texture2D(2, 2) };
            go.SetActive(true);
            return ui;
        }

        /// <summary>
        /// The result overlay: its canvas (the background, the loading image and the view), the
        /// spot the bird is shown on, the star animator and three stars, the path bar with its
        /// checkpoint prefab, the next level's label, and its buttons: play next, replay, menu.
        /// </summary>
        static GameResultRenderer Result(FlyAngryStore store)
        {
            var go = new GameObject("Result");
            go.SetActive(false);
            var result = go.AddComponent<GameResultRenderer>();
            result.ResultCanvas = Child(go, "Canvas").AddComponent<Canvas>();
            var canvas = result.ResultCanvas.gameObject;
            result.BackgroundImage = Child(canvas, "Background");
            result.BackgroundImage.AddComponent<Image>();
            result.LoadingImage = Child(canvas, "Loading");
            result.LoadingImage.AddComponent<Image>();
            result.ResultView = Child(canvas, "View");
            result.FlierAnchor = Child(result.ResultView, "Flier").transform;
            var stars = Child(result.ResultView, "Stars");
            result.StarAnimator = stars.AddComponent<Animator>();
            result.StarList = new List<Image>();
            for (int i = 0; i < 3; i++) result.StarList.Add(Child(stars, "Star" + i).AddComponent<Image>());
            result.GrayScaleMat = new Material((Shader)null);
            var path = Child(result.ResultView, "Path");
            var map = result.ResultPath = path.AddComponent<ResultMap>();
            map.BarScroll = path.AddComponent<Scrollbar>();
            var fill = Child(path, "Fill");
            fill.AddComponent<RectTransform>();
            map.FillBar = fill.AddComponent<Image>();
            map.ProgressHandleImage = Child(path, "Handle").AddComponent<Image>();
            map.CheckpointPrefab = Child(path, "CheckpointPrefab");
            map.CheckpointPrefab.SetActive(false);
            map.CheckpointPrefab.AddComponent<RectTransform>();
            map.CheckpointPrefab.AddComponent<Image>();
            result.LevelList = Levels(store.PrefabListing);
            result.PlayNextButton = Child(result.ResultView, "PlayNext");
            result.NextLevelTx = Child(result.PlayNextButton, "Level").AddComponent<Text>();
            Button(result.PlayNextButton, result, "PlayNext");
            Button(Child(result.ResultView, "Replay"), result, "Replay");
            Button(Child(result.ResultView, "Menu"), result, "Back");
            go.SetActive(true);
            return result;
        }

        /// <summary>
        /// The team selection screen inside the team area: a portrait per bird type (in the enum's
        /// order), the title and play bars, the unlock popup and the toy.
        /// </summary>
        static void TeamSelection(GameObject area)
        {
            var go = Child(area, "TeamSelection");
            go.SetActive(false);
            var selection = go.AddComponent<TeamSelectionRenderer>();
            selection.Root = Child(go, "Root");
            selection.Root.AddComponent<Canvas>();
            var bars = Child(selection.Root, "Bars");
            selection.TopBarRT = Child(bars, "TopBar").AddComponent<RectTransform>();
            var title = Child(bars, "Title");
            selection.PickTeamText = Child(title, "Text").AddComponent<Text>();
            selection.TitleBarRoot = Gather(title);
            var play = Child(bars, "Play");
            selection.PlayButtonRT = play.AddComponent<RectTransform>();
            Button(play, selection, "StartGame");
            Gather(play);
            selection.PortraitRoot = Child(selection.Root, "Portraits").AddComponent<RectTransform>();
            foreach (FlierType type in System.Enum.GetValues(typeof(FlierType)))
            {
                var portrait = Child(selection.PortraitRoot.gameObject, type.ToString());
                portrait.AddComponent<RectTransform>();
                var control = portrait.AddComponent<FlierPortraitControl>();
                control.PortraitHolder = portrait.AddComponent<Image>();
                control.LabelTex = Child(portrait, "Count").AddComponent<Text>();
            }
            selection.UnlockControl = UnlockPopup(go);
            var toy = Child(go, "Toy");
            var keyKey = toy.AddComponent<KeyKeyToyControl>();
            keyKey.ToyImage = toy.AddComponent<Image>();
            keyKey.CDText = Child(toy, "Cooldown").AddComponent<TMPro.TextMeshProUGUI>();
            keyKey.OnBoardingRoot = Child(toy, "OnBoarding");
            keyKey.OnBoardingText = Child(keyKey.OnBoardingRoot, "Text").AddComponent<Text>();
            Gather(keyKey.OnBoardingRoot);
            keyKey.ToyAnimator = Child(toy, "Model").AddComponent<Animator>();
            keyKey.ToyRenderer = keyKey.ToyAnimator.gameObject.AddComponent<MeshRenderer>();
            keyKey.ToyRenderer.materials = new[] { new Material((Shader)null), new Material((Shader)null) };
            selection.KKToyControl = keyKey;
            go.SetActive(true);
        }

        /// <summary>The slingshot prefab: its chair and hooks, the two bands and the drag surface.</summary>
        static GameObject Slingshot(GameObject prefabs)
        {
            var go = Child(prefabs, "SlingshotPrefab");
            go.AddComponent<AudioSource>();
            var sling = go.AddComponent<SlingshotRenderer>();
            sling.SlingChairPosition = Child(go, "ChairRest").transform;
            sling.SlingChairPosition.localPosition = new Vector3(0, 2, 0);
            sling.SlingChair = Child(go, "Chair").transform;
            sling.SlingChair.localPosition = sling.SlingChairPosition.localPosition;
            sling.LeftChairHook = Child(sling.SlingChair.gameObject, "LeftHook").transform;
            sling.RightChairHook = Child(sling.SlingChair.gameObject, "RightHook").transform;
            sling.LeftSlingHook = Child(go, "LeftPost").transform;
            sling.RightSlingHook = Child(go, "RightPost").transform;
            sling.LeftLimitPoint = Child(go, "LeftLimit").transform;
            sling.RightLimitPoint = Child(go, "RightLimit").transform;
            sling.CamStartPos = Child(go, "CamStart").transform;
            sling.CamStartPos.localPosition = new Vector3(0, 4, -8);
            sling.LeftLine = Child(go, "LeftBand").AddComponent<LineRenderer>();
            sling.RightLine = Child(go, "RightBand").AddComponent<LineRenderer>();
            sling.SpawnRoot = Child(go, "Spawn").transform;
            sling.SDrag = Child(go, "Drag").AddComponent<SlingshotDrag>();
            return go;
        }

        /// <summary>The unlock scene: the reveal's spawn spot, puff, block panel and its continue button.</summary>
        public static FlierUnlockRenderer FlierUnlock()
        {
            var cam = new GameObject("Main Camera");
            cam.tag = "MainCamera";
            cam.AddComponent<Camera>();
            var go = new GameObject("FlierUnlock");
            go.SetActive(false);
            var reveal = go.AddComponent<FlierUnlockRenderer>();
            reveal.SpawnRoot = Child(go, "Spawn").transform;
            reveal.BlockPanel = Child(go, "Block").AddComponent<Image>();
            reveal.SpawnPuff = Child(go, "Puff").AddComponent<ParticleSystem>();
            reveal.PList = Listing();
            reveal.ContinueButton = Child(go, "Continue");
            Button(reveal.ContinueButton, reveal.Close);
            go.SetActive(true);
            return reveal;
        }

        /// <summary>The end game scene (after the last level): the birds that celebrate, the block panel and the continue button, hidden until the panel has faded.</summary>
        public static EndGameRenderer EndGame()
        {
            var cam = new GameObject("Main Camera");
            cam.tag = "MainCamera";
            cam.AddComponent<Camera>();
            var go = new GameObject("EndGame");
            go.SetActive(false);
            var end = go.AddComponent<EndGameRenderer>();
            end.AnimatorList = new List<Animator>();
            var birds = Child(go, "Birds");
            foreach (var type in Birds)
                end.AnimatorList.Add(Child(birds, type.ToString()).AddComponent<Animator>());
            end.BlockPanel = Child(go, "Block").AddComponent<Image>();
            end.ContinueButton = Child(go, "Continue");
            end.ContinueButton.SetActive(false);
            Button(end.ContinueButton, end.Close);
            go.SetActive(true);
            return end;
        }

        /// <summary>A popup's animator with the parts it scales, as its inspector button gathers them.</summary>
        static PopupAnimator Gather(GameObject go)
        {
            var popup = go.AddComponent<PopupAnimator>();
            typeof(PopupAnimator).GetMethod("GetComponents", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).Invoke(popup, null);
            return popup;
        }

        /// <summary>A button in a prefab: its listener persistent, as the prefab file stores it.</summary>
        static void Button(GameObject go, MonoBehaviour target, string method)
        {
            var call = go.AddComponent<PersistentCall>();
            call.Button = go.AddComponent<Button>();
            call.Target = target;
            call.Method = method;
            go.AddComponent<Image>();
        }

        static void Button(GameObject go, UnityAction onClick)
        {
            go.AddComponent<Image>();
            go.AddComponent<Button>().onClick.AddListener(onClick);
        }

        static GameObject Child(GameObject parent, string name)
        {
            var go = new GameObject(name);
            go.transform.SetParent(parent.transform, false);
            return go;
        }
    }
}
