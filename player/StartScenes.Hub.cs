/*
 * Builds the hub scene out of plain GameObjects. HubDependencies sets up the app's services, the
 * analytics store and the prefabs kept across scenes, each registered with AssetSingleton and
 * AssetBundle. HubSceneSetUp lays out the camera and its path, the islands scroller, the
 * navigator, the level-1 and level-2 layers, the Waka game, the mascot and the download area. Most
 * objects are made inactive, given their components and those components' references through Set,
 * and then activated. The islands scroller drives the camera path. Program waits for the
 * navigator's islands to exist and then calls FinishCameraIntro.
 */
using DG.Tweening;
using PeldaNor;
using PeldaNor.NewContent;
using StoryPlayer.EnhancedUI.EnhancedScroller;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace PeldaNorPlayer
{
    /// <summary>
    /// The hub scene: the navigator store, the islands on their scroller and camera path, the hub
    /// camera, the level-1 buttons and panels, the level-2 container layer, the Waka game and the
    /// app's extra panels; and the asset-bundle prefabs its panels load (parent gate, reason to
    /// register, app rater, Waka loader); the app's services and its bundled prefabs.
    /// </summary>
    public static partial class StartScenes
    {
        /// <summary>
        /// Sets both the number of island placeholders built in HubSceneSetUp and the width of the
        /// scroller's content: 20 places times 1000 gives content 20000 wide.
        /// </summary>
        public const int IslandPlaces = 20;

        /// <summary>The services the app opens (the QR and video services), and the analytics store.</summary>
        static void HubDependencies()
        {
            // The video service has an empty bundle name and opens VideoScenes' scene. The QR
            // entry comes from QRServiceInfo, which also calls EngineHost.RegisterScene, so
            // building this dictionary registers the QR scene as a side effect.
            var video = ScriptableObject.CreateInstance<AppServiceInfo>();
            Set(video, "_ServiceType", AppServiceType.VideoService);
            video._SceneName = VideoScenes.SceneName;
            video._BundleName = "";
            var services = ScriptableObject.CreateInstance<AppServiceDatabase>();
            Set(services, "_Database", new AppServiceDictionary { { AppServiceType.VideoService, video }, { AppServiceType.QRService, QRServiceInfo() } });
            // The manager receives the service database as soon as it is created, before any
            // content can ask it to open a service.
            Set(new GameObject("AppServiceManager").AddComponent<AppServiceManager>(), "_ServiceDB", services);

            var analytics = new GameObject("AnalyticsStore");
            // The analytics store and the GoogleAnalyticsV3 component it points to sit on the same
            // GameObject.
            analytics.AddComponent<AnalyticsStore>().googleAnalytics = analytics.AddComponent<GoogleAnalyticsV3>();

            // The avatar frame (with its star trail) and the screen lock, used in every scene: held
            // here, and in the app's own asset bundles (StreamingAssets) that AssetSingleton loads them
            // from by name once an Unload has let them go.
            var bundled = Hidden(null, "Bundled prefabs").transform;
            // Unity keeps an object marked DontDestroyOnLoad across scene loads, so these prefabs
            // outlive the hub scene and remain reachable from the scenes that contents open.
            Object.DontDestroyOnLoad(bundled.gameObject);
            // The avatar frame is built by AvatarFramePrefab and the screen lock by Bundled, both
            // under the kept holder.
            AssetSingleton<AvatarFrameRenderer>.Prefab = AvatarFramePrefab(bundled);
            AssetSingleton<ScreenlockHelper>.Prefab = Bundled<ScreenlockHelper>(bundled, "Screenlock");
            // The lower-case names are given after both prefabs exist and before RegisterPrefab is
            // called with them.
            AssetSingleton<AvatarFrameRenderer>.Prefab.name = "avatarframeprefab";
            AssetSingleton<ScreenlockHelper>.Prefab.name = "screenlock";
            AssetBundle.RegisterPrefab(AssetSingleton<AvatarFrameRenderer>.Prefab);
            AssetBundle.RegisterPrefab(AssetSingleton<ScreenlockHelper>.Prefab);
            // The parent gate and the reason to register, which contents ask for too (their bundles are named in lower case).
            AssetSingleton<ParentGate>.Prefab = Bundled<ParentGate>(bundled, "ParentGate");
            // The buttons hang under gate.Root. Bundled fills Root only when ParentGate has a
            // public field of that name, and this line needs it to be set.
            var gate = AssetSingleton<ParentGate>.Prefab.GetComponent<ParentGate>();
            // Through Wire, the Answer button calls the gate's Verify and Close calls its Cancel.
            Wire(Child(gate.Root.transform, "Answer").AddComponent<Button>(), gate, "Verify");
            Wire(Child(gate.Root.transform, "Close").AddComponent<Button>(), gate, "Cancel");
            AssetSingleton<ReasonRegisterFrame>.Prefab = Bundled<ReasonRegisterFrame>(bundled, "ReasonRegisterFrame");
            // The reason-to-register frame is built the same way: Bundled supplies its Root, the
            // Register button calls Register, and Close calls Cancel.
            var reason = AssetSingleton<ReasonRegisterFrame>.Prefab.GetComponent<ReasonRegisterFrame>();
            Wire(Child(reason.Root.transform, "Register").AddComponent<Button>(), reason, "Register");
            Wire(Child(reason.Root.transform, "Close").AddComponent<Button>(), reason, "Cancel");
            // Both panels are registered only after their buttons are in place under their roots.
            AssetBundle.RegisterPrefab(AssetSingleton<ParentGate>.Prefab);
            AssetBundle.RegisterPrefab(AssetSingleton<ReasonRegisterFrame>.Prefab);
        }

        /// <summary>
        /// Builds the hub in dependency order. The camera path, the canvas and the scroller come
        /// first because the navigator, the camera renderer, the islands renderer and the middle
        /// layer all take them as references.
        /// </summary>
        static void HubSceneSetUp()
        {
            // Holds the hub's templates (app rater, Waka loader, island and list cells). Unlike
            // the bundled holder, it is not marked DontDestroyOnLoad, so it belongs to the scene
            // that is active when this runs.
            var prefabs = Hidden(null, "Hub prefabs").transform;
            // The app rater and the Waka loader are reached through AssetSingleton like the
            // bundled prefabs, but they get no lower-case name and no RegisterPrefab call.
            AssetSingleton<AppRaterRenderer>.Prefab = AppRaterPrefab(prefabs);
            AssetSingleton<WakaLoader>.Prefab = WakaLoaderPrefab(prefabs);

            // Camera, islands scroller and the camera path the scroller drives.
            var camera = new GameObject("Main Camera", typeof(Camera));
            camera.tag = "MainCamera";
            // The Correction child's transform is handed to the camera renderer below as its
            // camera correction.
            var correction = Child(camera.transform, "Correction");
            // The camera path has its own root object; the scroller's listener, the camera
            // renderer and the islands renderer all share this one TweenUtils.
            var path = Child(null, "Camera Path").AddComponent<TweenUtils>();
            var canvas = new GameObject("Hub Canvas", typeof(Canvas));
            var scrollerGo = Child(canvas.transform, "Islands Scroller");
            scrollerGo.AddComponent<RectTransform>();
            var scroller = scrollerGo.AddComponent<ScrollRect>();
            scroller.content = Child(scroller.transform, "Content").AddComponent<RectTransform>();
            // Each island place gets 1000 units of width: 20 places make content 20000 wide and
            // 600 high, set against the 1920 by 1080 viewport given below.
            scroller.content.sizeDelta = new Vector2(IslandPlaces * 1000, 600);
            // ScrollRect.onValueChanged passes the normalized scroll position as a Vector2, so
            // scrolling the islands moves the camera along its path. The listener is attached
            // before any scrolling can happen.
            scroller.onValueChanged.AddListener(path.SetPathProgress);
            scroller.GetComponent<RectTransform>().sizeDelta = new Vector2(1920, 1080);
            // Scrolling is horizontal only, matching the wide content, so only the x of the
            // normalized position changes.
            scroller.horizontal = true;
            scroller.vertical = false;
            Set(scroller.gameObject.AddComponent<HubUIIslandsScroller>(), "_ScrollRect", scroller);

            var navigatorGo = new GameObject("HubNavigator");
            // Unity runs Awake and OnEnable when an object becomes active. Keeping the navigator
            // inactive until its scroller and web view container are set lets those methods see
            // them; most objects below follow the same pattern.
            navigatorGo.SetActive(false);
            // Program.ShowHub treats the hub as built once this store's Islands is non-null.
            var navigator = navigatorGo.AddComponent<HubNavigatorStore>();
            Set(navigator, "_IslandsScroller", scroller);
            Set(navigator, "_WebViewContainer", Child(canvas.transform, "WebView"));
            navigatorGo.SetActive(true);

            // FinishCameraIntro later finds a HubCameraRenderer by type; this is the one the hub
            // builds.
            var cameraRenderer = camera.AddComponent<HubCameraRenderer>();
            Set(cameraRenderer, "_MainCameraAnimator", camera.AddComponent<Animator>());
            Set(cameraRenderer, "_Scroller", scroller);
            Set(cameraRenderer, "_TweenUtils", path);
            Set(cameraRenderer, "_CameraCorrection", correction.transform);
            Set(cameraRenderer, "_Camera", camera.GetComponent<Camera>());

            var islands = new GameObject("Islands");
            // Kept inactive until its placeholders and database are set, for the same reason as
            // the navigator.
            islands.SetActive(false);
            var islandsRenderer = islands.AddComponent<HubIslandsRenderer>();
            // Twenty placeholders with indices 0 to 19, each made by IslandPlace at its own
            // position.
            var places = new IslandPlaceholder[IslandPlaces];
            for (int i = 0; i < places.Length; i++)
                places[i] = IslandPlace(islands.transform, i);
            var database = ScriptableObject.CreateInstance<IslandsDatabase>();
            database.ContentsDict = new IslandsContentDict();
            database.ContainersDict = new IslandsContainerDict();
            // A single island prefab is built, and every database entry below reuses it, so the
            // islands differ only by their localized name keys.
            database.DefaultIsland = new IslandResources { IslandPrefab = IslandPrefab(prefabs), ShowDefaultClouds = true };
            // The islands' names, by the content or container they open.
            foreach (var island in new[] { (ContentType.Surprisery, "SORPRESARIO_HP_TITLE"), (ContentType.DrawingsMagic, "HOME_BUTTON_SECTION_CREATOR"),
                (ContentType.StoryMaker, "HOME_BUTTON_SECTION_STORIES"), (ContentType.Planet, "HOME_BUTTON_SECTION_PLANET") })
                database.ContentsDict.Add(island.Item1, new IslandResources { IslandPrefab = database.DefaultIsland.IslandPrefab, LocalizedName = island.Item2, ShowDefaultClouds = true });
            // Containers are mapped the same way. Video and VideoCategory share one name key, so
            // both kinds show the videos title.
            foreach (var island in new[] { (CatalogContainerType.Video, "HOME_BUTTON_SECTION_VIDEOS"), (CatalogContainerType.VideoCategory, "HOME_BUTTON_SECTION_VIDEOS"),
                (CatalogContainerType.Game, "HOME_BUTTON_SECTION_PLAY_AND_LEARN") })
                database.ContainersDict.Add(island.Item1, new IslandResources { IslandPrefab = database.DefaultIsland.IslandPrefab, LocalizedName = island.Item2, ShowDefaultClouds = true });
            // The islands renderer shares the camera path and the scroller's content with the
            // scroller set up above.
            Set(islandsRenderer, "_CameraTween", path);
            Set(islandsRenderer, "_ScrollViewContent", scroller.content);
            Set(islandsRenderer, "_IslandPositions", places);
            Set(islandsRenderer, "_IslandsDatabase", database);
            // The view notifier is added next to the renderer before the Islands object is
            // activated.
            islands.AddComponent<HubIslandsViewNotifier>();
            islands.SetActive(true);

            // Level 1: the buttons over the islands and the panels in front of them.
            var level1 = Child(canvas.transform, "Level 1");
            var back = Child(level1.transform, "Back Layer");
            back.SetActive(false);
            var backLayer = back.AddComponent<HubUILevel1_BackLayerRenderer>();
            foreach (var button in new[] { "_AvatarPortaitButton", "_AvatarEditButton", "_NoInternetButton", "_NewContentButton",
                "_PlanetButton", "_DailySurpriseButton", "_SurpriseryButton", "_PrivacyPolicyButton", "_ParentGateButton", "_CloseWakkaButton" })
                Set(backLayer, button, Hidden(back.transform, button.Substring(1)).AddComponent<Button>());
            Set(backLayer, "_AvatarEditButtonAnimator", back.AddComponent<Animator>());
            // The portrait hangs under the AvatarPortaitButton object, found by the name the loop
            // above produced.
            var portrait = Child(back.transform.Find("AvatarPortaitButton"), "Portrait");
            portrait.SetActive(false);
            var portraitRenderer = portrait.AddComponent<HubUIAvatarPortraitRenderer>();
            Set(portraitRenderer, "_ImgPortrait", portrait.AddComponent<Image>());
            // Program prints the Text on Name and on Stars/Count under this renderer's object.
            // Renaming these children makes its Find return null there.
            Set(portraitRenderer, "_TextName", Child(portrait.transform, "Name").AddComponent<Text>());
            var stars = Child(portrait.transform, "Stars");
            stars.AddComponent<Image>();
            Set(portraitRenderer, "_StarCountView", stars);
            Set(portraitRenderer, "_StarCountText", Child(stars.transform, "Count").AddComponent<Text>());
            // Although the portrait is activated here, its components stay inactive until back is
            // activated too, because an inactive parent keeps its children inactive in the
            // hierarchy.
            portrait.SetActive(true);
            back.SetActive(true);

            var middle = Child(level1.transform, "Middle Layer");
            middle.SetActive(false);
            var middleLayer = middle.AddComponent<HubUILevel1_MiddleLayerRenderer>();
            Set(middleLayer, "_CycleLeftBtn", Child(middle.transform, "Previous").AddComponent<Button>());
            Set(middleLayer, "_CycleRightBtn", Child(middle.transform, "Next").AddComponent<Button>());
            Set(middleLayer, "_ScrollbarAnimator", middle.AddComponent<Animator>());
            Set(middleLayer, "_IslandScroller", scroller);
            // The island name renderer is likewise built inactive, filled and activated before it
            // is handed to the middle layer.
            var name = Child(middle.transform, "Island Name");
            name.SetActive(false);
            var nameRenderer = name.AddComponent<HubUIIslandNameRenderer>();
            Set(nameRenderer, "_Text", name.AddComponent<Text>());
            Set(nameRenderer, "_Animator", name.AddComponent<Animator>());
            name.SetActive(true);
            Set(middleLayer, "_NameRenderer", nameRenderer);
            Set(middleLayer, "_NewStampAnimator", Child(middle.transform, "New Stamp").AddComponent<Animator>());
            // The middle layer reads the same IslandsDatabase that the islands renderer uses.
            Set(middleLayer, "_IslandsDatabase", database);
            middle.SetActive(true);

            var front = Child(level1.transform, "Front Layer");
            front.SetActive(false);
            var frontLayer = front.AddComponent<HubUILevel1_FrontLayerRenderer>();
            // A tap on the block outside the open panel closes it (a tap on the avatar edit button goes on to it).
            var block = Hidden(front.transform, "Block").AddComponent<HubUIBlockPanelRenderer>();
            // The block panel's raycast helper is built on the canvas with a GraphicRaycaster and
            // the hub camera.
            var raycast = canvas.AddComponent<GraphicsRaycastHelper>();
            Set(raycast, "_Raycaster", canvas.AddComponent<GraphicRaycaster>());
            Set(raycast, "_Camera", camera.GetComponent<Camera>());
            // Found by the name given in the button loop above.
            Set(block, "_AvatarEditButtonTarget", back.transform.Find("AvatarEditButton").gameObject);
            Set(block, "_RaycastHelper", raycast);
            Set(block, "_BackLayerRenderer", backLayer);
            Set(frontLayer, "_BlockPanel", block.gameObject);
            // Each panel helper builds its panel under the front layer and its list-cell templates
            // under the prefabs holder.
            Set(frontLayer, "_AvatarEditPanel", AvatarEditPanel(front.transform, prefabs));
            Set(frontLayer, "_AvatarPickerPanel", AvatarPickerPanel(front.transform, prefabs));
            Set(frontLayer, "_NewContentScroller", NewContentPanel(front.transform, prefabs));
            front.SetActive(true);

            // Level 2: the items of the open container, with a close button.
            var level2 = Hidden(canvas.transform, "Level 2");
            // The level-2 layer renderer is a root object of its own; only the objects it points
            // to sit under the canvas's Level 2 container.
            var layer2 = new GameObject("Level 2 Layer");
            layer2.SetActive(false);
            var front2 = layer2.AddComponent<HubUILevel2_FrontLayerRenderer>();
            Set(front2, "_BlockPanel", Hidden(level2.transform, "Block"));
            Set(front2, "_ItemsScroller", ItemsScroller(level2.transform, prefabs));
            var close = Hidden(level2.transform, "Close");
            Set(front2, "_CloseContainerButton", close.AddComponent<Button>());
            layer2.SetActive(true);
            // The level-2 background image sits beside the Level 2 container on the canvas.
            var background = Child(canvas.transform, "Level 2 Background");
            background.SetActive(false);
            var backLayer2 = background.AddComponent<HubUILevel2_BackLayerRenderer>();
            var container = Child(background.transform, "Container");
            Set(backLayer2, "_BgImageContainer", container);
            Set(backLayer2, "_BgImage", container.AddComponent<RawImage>());
            background.SetActive(true);
            var manager = new GameObject("HubUIManager");
            manager.SetActive(false);
            var uiManager = manager.AddComponent<HubUIManager>();
            // The manager takes the level-1 containers as an array, here holding only the Level 1
            // object, and level 2 as a single object.
            Set(uiManager, "_HubLevel1Container", new[] { level1 });
            Set(uiManager, "_HubLevel2Container", level2);
            manager.SetActive(true);

            // A round of 30 s whose bubbles come every half second from 1.5 s on (about 40 scoring ones for a bar of 25).
            var wakaStore = new GameObject("WakaBubbleStore").AddComponent<WakaBubbleStore>();
            // These are the round length and bubble spacing that the comment above works from.
            wakaStore.MaxTime = 30;
            wakaStore.Step = 0.5f;
            var waka = new GameObject("Waka");
            waka.SetActive(false);
            var wakaRenderer = waka.AddComponent<HubWakaBubbleRenderer>();
            Set(wakaRenderer, "_BlockPanel", Hidden(canvas.transform, "Waka Block"));
            // The three events are set to empty UnityEvents while the object is inactive, so they
            // exist before the renderer is enabled.
            wakaRenderer.OnGameStartedEvent = new UnityEvent();
            wakaRenderer.OnGameEndedEvent = new UnityEvent();
            wakaRenderer.OnStarEarnedEvent = new UnityEvent();
            waka.SetActive(true);

            // The star meter: the power bar that the pops' stars fly to, the round's timer bar, and the star that flies on to the avatar.
            var meter = Child(canvas.transform, "Waka Stars");
            meter.SetActive(false);
            var wakaStars = meter.AddComponent<WakaStarsProgressRenderer>();
            var star = Child(meter.transform, "Star");
            Set(wakaStars, "_FillImage", Child(star.transform, "Fill").AddComponent<Image>());
            Set(wakaStars, "_TimerFillImage", Child(meter.transform, "Timer").AddComponent<Image>());
            Set(wakaStars, "_StarAnimator", star.AddComponent<Animator>());
            Set(wakaStars, "_FlyStarDestination", star.transform);
            Set(wakaStars, "_FlyStarCounterGameObject", Child(meter.transform, "Counter Star"));
            Set(wakaStars, "_FlyStarAvatarGameObject", Hidden(meter.transform, "Avatar Star"));
            Set(wakaStars, "_FlyStarCounterGameObjectCanvas", canvas.GetComponent<Canvas>());
            // The animator parameters are named by strings: Available and On for the game's state,
            // and Collected as the star's trigger.
            Set(wakaStars, "_GameAvailableParamName", "Available");
            Set(wakaStars, "_GameOnOffParamName", "On");
            Set(wakaStars, "_StarCollectedTrigger", "Collected");
            meter.SetActive(true);

            var mascotGo = new GameObject("Mascot");
            mascotGo.SetActive(false);
            var mascot = mascotGo.AddComponent<HubMascotRenderer>();
            var model = Child(mascotGo.transform, "Model");
            Set(mascot, "_Container", model);
            Set(mascot, "_MascotModel", model.transform);
            Set(mascot, "_Animator", model.AddComponent<Animator>());
            // The mascot's jump trigger is named Jump, and its sleep wait time is set to 30.
            Set(mascot, "_JumpTrigger", "Jump");
            Set(mascot, "_SleepWaitTime", 30f);
            Set(mascot, "_BoxCollider", mascotGo.AddComponent<BoxCollider>());
            Set(mascot, "_AudioSource", mascotGo.AddComponent<AudioSource>());
            Set(mascot, "_HubCamera", camera.GetComponent<Camera>());
            // A tap reaches the mascot through the dispatcher's event, whose only listener is
            // OnMascotClicked.
            var tap = new UnityEvent();
            tap.AddListener(mascot.OnMascotClicked);
            Set(mascotGo.AddComponent<TapEventDisptacher>(), "_OnTapEvent", tap);
            mascotGo.SetActive(true);

            // The extra panels renderer is added with no references set.
            new GameObject("Extra Panels").AddComponent<HubUIAppExtraPanelsRenderer>();

            var download = new GameObject("Download");
            download.SetActive(false);
            // The renderer's object is separate from its UI: the root, texts, cancel button,
            // animator and bar all sit under Download Area on the canvas.
            var downloadRenderer = download.AddComponent<DownloadRenderer>();
            var downloadRoot = Child(canvas.transform, "Download Area");
            Set(downloadRenderer, "_Root", downloadRoot);
            Set(downloadRenderer, "_ProgressText", Child(downloadRoot.transform, "Progress").AddComponent<Text>());
            Set(downloadRenderer, "_LoadingText", Child(downloadRoot.transform, "Fun Fact").AddComponent<Text>());
            Set(downloadRenderer, "_CancelButton", Child(downloadRoot.transform, "Cancel").AddComponent<Button>());
            Set(downloadRenderer, "_DownloadAreaAnimator", downloadRoot.AddComponent<Animator>());
            Set(downloadRenderer, "_ProgressBar", Child(downloadRoot.transform, "Bar").AddComponent<RectTransform>());
            download.SetActive(true);
        }

        /// <summary>
        /// The Camera_Intro state of the hub camera's animator reaches its end, as the engine
        /// reports it to the receivers on the animator's object.
        /// </summary>
        public static void FinishCameraIntro()
        {
            // FindObjectOfType returns null when no HubCameraRenderer is in the loaded scenes, and
            // the call then does nothing.
            var camera = Object.FindObjectOfType<HubCameraRenderer>();
            if (camera != null)
                camera.OnAnimatorStateFinished(new AnimatorStateInfo(Animator.StringToHash("Camera_Intro"), 0, 1f, 1f, 1f));
        }

        /// <summary>
        /// Builds one placeholder at x = index * 10, so place 0 sits at 0 and place 19 at 190. Each
        /// gets a scale tween, a Placeholder child with two tweens, and default and branded cloud
        /// transforms.
        /// </summary>
        static IslandPlaceholder IslandPlace(Transform parent, int index)
        {
            var go = Child(parent, "Island Place " + index);
            go.transform.localPosition = new Vector3(index * 10, 0, 0);
            Tween(go, 1);
            var place = go.AddComponent<IslandPlaceholder>();
            place.Placeholder = Child(go.transform, "Placeholder").transform;
            // The Placeholder gets two scale tweens, one with a single loop and one with loops -1,
            // which DOTween treats as endless.
            Tween(place.Placeholder.gameObject, 1);
            Tween(place.Placeholder.gameObject, -1);
            place.DefaultClouds = Child(go.transform, "Clouds").transform;
            place.BrandedClouds = Child(go.transform, "Branded Clouds").transform;
            return place;
        }

        /// <summary>
        /// Adds a DOTweenAnimation that scales to 1.1 and back (Yoyo) for the given loop count.
        /// autoPlay is off, so the tween waits until code plays it.
        /// </summary>
        static void Tween(GameObject go, int loops)
        {
            var tween = go.AddComponent<DOTweenAnimation>();
            tween.animationType = DOTweenAnimationType.Scale;
            tween.endValueV3 = Vector3.one * 1.1f;
            tween.loops = loops;
            tween.loopType = LoopType.Yoyo;
            tween.autoPlay = false;
        }

        /// <summary>
        /// Builds the single island template under the holder: image and logo sprite renderers, an
        /// animator, and a button wired to OnIslandClicked.
        /// </summary>
        static GameObject IslandPrefab(Transform holder)
        {
            var go = Child(holder, "Island");
            var island = go.AddComponent<HubIslandRenderer>();
            Set(island, "_ImageRenderer", Child(go.transform, "Image").AddComponent<SpriteRenderer>());
            Set(island, "_LogoRenderer", Child(go.transform, "Logo").AddComponent<SpriteRenderer>());
            Set(island, "_Animator", go.AddComponent<Animator>());
            var button = go.AddComponent<Button>();
            Wire(button, island, "OnIslandClicked");
            return go;
        }

        /// <summary>
        /// Builds the level-2 item list on an EnhancedScroller. Its cell template, with identifier
        /// Item, sits under prefabs rather than inside the list.
        /// </summary>
        static HubUIIslandItemsScroller ItemsScroller(Transform parent, Transform prefabs)
        {
            var go = Hidden(parent, "Items");
            // The list area is 1716 by 400.
            go.AddComponent<RectTransform>().sizeDelta = new Vector2(1716, 400);
            go.AddComponent<ScrollRect>();
            var scroller = go.AddComponent<EnhancedScroller>();
            var items = go.AddComponent<HubUIIslandItemsScroller>();
            go.AddComponent<OnBoardingSwipe>();
            var cell = Child(prefabs, "Catalog Item").AddComponent<HubUICatalogItemRenderer>();
            cell.cellIdentifier = "Item";
            Set(cell, "_Thumbnail", cell.gameObject.AddComponent<RawImage>());
            Set(cell, "_Button", cell.gameObject.AddComponent<Button>());
            Set(cell, "_Animator", cell.gameObject.AddComponent<Animator>());
            Set(cell, "_NewBorderAnimator", Child(cell.transform, "New Border").AddComponent<Animator>());
            // The download badge is a child of the cell, so Unity's copies of the template each
            // carry a badge of their own.
            var badge = Child(cell.transform, "Download").AddComponent<HubUICatalogItemDownloadRenderer>();
            Set(badge, "_DownloadAnimator", badge.gameObject.AddComponent<Animator>());
            Set(badge, "_DownloadButton", badge.gameObject.AddComponent<Button>());
            Set(badge, "_DownloadProgressImage", Child(badge.transform, "Progress").AddComponent<Image>());
            Set(cell, "_DownloadRenderer", badge);
            Set(items, "_Scroller", scroller);
            Set(items, "_Prefab", cell);
            return items;
        }

        /// <summary>The avatar editor: a scroller of the avatars, the star lock, age and gender.</summary>
        static HubUIAvatarEditPanel AvatarEditPanel(Transform parent, Transform prefabs)
        {
            // The edit panel's list cell template goes under prefabs with identifier Avatar, and
            // the scroller gets it as _CellPrefab.
            var go = Child(parent, "Avatar Edit");
            var panel = go.AddComponent<HubUIAvatarEditPanel>();
            var list = Child(go.transform, "Avatars");
            list.AddComponent<RectTransform>().sizeDelta = new Vector2(810, 270);
            list.AddComponent<ScrollRect>();
            list.AddComponent<EnhancedScroller>();
            var scroller = list.AddComponent<ChildAvatarScroller>();
            var cell = Child(prefabs, "Avatar Cell").AddComponent<AvatarListCell>();
            cell.cellIdentifier = "Avatar";
            cell.ImgPortrait = cell.gameObject.AddComponent<Image>();
            cell.AvatarAnimator = cell.gameObject.AddComponent<Animator>();
            cell.Button = cell.gameObject.AddComponent<Button>();
            Set(scroller, "_CellPrefab", cell);
            Set(scroller, "_ScrollerAnimator", list.AddComponent<Animator>());
            var age = Child(go.transform, "Age").AddComponent<HubUIAvatarAgeEditPanel>();
            age.OnToggleOn = new UnityEvent();
            foreach (var toggle in new[] { "_MaleTier1", "_FemaleTier1", "_MaleTier2", "_FemaleTier2", "_MaleTier3", "_FemaleTier3" })
                Set(age, toggle, Child(age.transform, toggle.Substring(1)).AddComponent<Toggle>());
            Set(panel, "_AvatarEditAnimator", go.AddComponent<Animator>());
            Set(panel, "_AvatarScroller", scroller);
            Set(panel, "_AgeEditPanel", age);
            Set(panel, "_StarsLockAnimator", Child(go.transform, "Stars Lock").AddComponent<Animator>());
            // Validate calls SaveAndClose and Lock calls OnLockClicked; each button is also handed
            // to the panel as a field.
            var validate = Child(go.transform, "Validate").AddComponent<Button>();
            Wire(validate, panel, "SaveAndClose");
            Set(panel, "_ValidationButton", validate);
            var unlock = Child(go.transform, "Lock").AddComponent<Button>();
            Wire(unlock, panel, "OnLockClicked");
            Set(panel, "_LockButton", unlock);
            Set(panel, "_ArrowAnimator", Child(go.transform, "Arrow").AddComponent<Animator>());
            return panel;
        }

        /// <summary>The avatar picker: a scroller of the user's other children, one cell each.</summary>
        static HubUIAvatarPickerPanel AvatarPickerPanel(Transform parent, Transform prefabs)
        {
            // Built with Hidden, whereas the edit panel is built with Child.
            var go = Hidden(parent, "Avatar Picker");
            var panel = go.AddComponent<HubUIAvatarPickerPanel>();
            var list = Child(go.transform, "Children");
            list.AddComponent<RectTransform>().sizeDelta = new Vector2(1000, 270);
            var scrollRect = list.AddComponent<ScrollRect>();
            // Each child cell wires its own button to OnClick; the template sits under prefabs
            // with identifier Child.
            var cell = Child(prefabs, "Child Cell").AddComponent<AvatarCell>();
            cell.cellIdentifier = "Child";
            cell.ImgPortrait = cell.gameObject.AddComponent<Image>();
            cell.TextName = Child(cell.transform, "Name").AddComponent<Text>();
            cell.AvatarAnimator = cell.gameObject.AddComponent<Animator>();
            Wire(cell.gameObject.AddComponent<Button>(), cell, "OnClick");
            var mapper = go.AddComponent<Scroll_mapping>();
            go.AddComponent<Animator>();
            Set(panel, "_Scroller", list.AddComponent<EnhancedScroller>());
            // With cells 250 wide in a list 1000 wide, four cells fit across at once.
            Set(panel, "_CellSize", 250f);
            Set(panel, "_CellPrefab", cell);
            Set(panel, "_ScrollerAnimator", list.AddComponent<Animator>());
            Set(panel, "_AvatarScrollRect", scrollRect);
            Set(panel, "_AvatarScrollMapper", mapper);
            return panel;
        }

        /// <summary>The child's portrait with the star counter, shown over the hub and contents.</summary>
        static GameObject AvatarFramePrefab(Transform holder)
        {
            var go = Child(holder, "AvatarFrame");
            // The frame's Recycler gets a hidden Recycle Bin child of the frame itself.
            go.AddComponent<Recycler>().RecycleBin = Hidden(go.transform, "Recycle Bin").transform;
            var frame = go.AddComponent<AvatarFrameRenderer>();
            frame.FrameCanvas = go.AddComponent<Canvas>();
            go.AddComponent<CanvasScaler>();
            frame.RootTransform = Child(go.transform, "Root").AddComponent<RectTransform>();
            frame.StarHolder = Child(frame.RootTransform, "Stars").AddComponent<RectTransform>();
            frame.ImgPortrait = Child(frame.RootTransform, "Portrait").AddComponent<Image>();
            frame.NamePlate = Child(frame.RootTransform, "Name Plate");
            frame.TextName = frame.NamePlate.AddComponent<Text>();
            frame.TextStarCount = frame.StarHolder.gameObject.AddComponent<Text>();
            frame.AvatarAnimator = frame.RootTransform.gameObject.AddComponent<Animator>();
            frame.BlockPanel = Hidden(go.transform, "Block");
            // The star trail is a sibling of the frame under the holder, not a child of it, and
            // the frame keeps it as AvatarStarPrefab.
            var star = Child(holder, "Star Trail").AddComponent<AvatarStarTrail>();
            star.gameObject.AddComponent<RectTransform>();
            star.StarChild = Child(star.transform, "Star").transform;
            star.gameObject.AddComponent<AudioSource>();
            frame.AvatarStarPrefab = star;
            return go;
        }

        /// <summary>The new-content list: a header and rows of items per island with new items.</summary>
        static HubUINewContentScrollerRenderer NewContentPanel(Transform parent, Transform prefabs)
        {
            var go = Child(parent, "New Content");
            // Inactive while built. The container is switched off at the end, before the panel is
            // activated, so the panel starts with its list hidden.
            go.SetActive(false);
            var panel = go.AddComponent<HubUINewContentScrollerRenderer>();
            var container = Child(go.transform, "Container");
            var list = Child(container.transform, "Scroller");
            list.AddComponent<RectTransform>().sizeDelta = new Vector2(1200, 600);
            list.AddComponent<ScrollRect>();
            var scroller = list.AddComponent<EnhancedScroller>();
            // Vertical scrolling, so headers and rows stack down the list.
            scroller.scrollDirection = EnhancedScroller.ScrollDirectionEnum.Vertical;
            var sample = Child(go.transform, "Item Sample").AddComponent<RectTransform>();
            sample.sizeDelta = new Vector2(200, 200);
            var header = Child(prefabs, "Header").AddComponent<HubUINewContentCellViewHeader>();
            header.cellIdentifier = "Header";
            Set(header, "_SectionText", Child(header.transform, "Text").AddComponent<Text>());
            Set(header, "_ShadowText", Child(header.transform, "Shadow").AddComponent<Text>());
            Set(header, "_BgImage", Child(header.transform, "Bg").AddComponent<RectTransform>());
            Set(header, "_FgImage", Child(header.transform, "Fg").AddComponent<RectTransform>());
            var row = Child(prefabs, "Row").AddComponent<HubUINewContentCellViewRow>();
            row.cellIdentifier = "Row";
            // Each row holds three item renderers, Item 0 to Item 2, each with a RawImage and a
            // Button.
            var items = new HubUINewContentItemRenderer[3];
            for (int i = 0; i < items.Length; i++)
            {
                items[i] = Child(row.transform, "Item " + i).AddComponent<HubUINewContentItemRenderer>();
                Set(items[i], "_ItemImageRenderer", items[i].gameObject.AddComponent<RawImage>());
                Set(items[i], "_Button", items[i].gameObject.AddComponent<Button>());
            }
            Set(row, "_ItemRenderers", items);
            Set(panel, "_Container", container);
            Set(panel, "_Scroller", scroller);
            Set(panel, "_Animator", go.AddComponent<Animator>());
            Set(panel, "_RowCellViewPrefab", row);
            Set(panel, "_HeaderCellViewPrefab", header);
            Set(panel, "_CloseButton", Child(go.transform, "Close").AddComponent<Button>());
            Set(panel, "_ScrollerContainer", list.GetComponent<RectTransform>());
            Set(panel, "_CellItemSample", sample);
            // The row's HorizontalLayoutGroup is added after the row is stored as a prefab. The
            // panel gets it as a sample, together with the 200 by 200 item sample.
            Set(panel, "_RowHorGroupSample", row.gameObject.AddComponent<HorizontalLayoutGroup>());
            container.SetActive(false);
            go.SetActive(true);
            return panel;
        }

        static GameObject WakaLoaderPrefab(Transform holder)
        {
            var go = Child(holder, "WakaLoader");
            var loader = go.AddComponent<WakaLoader>();
            // The loader's Root carries the game canvas. The bubbles area under it is 1920 by
            // 1080, the same size as the hub scroller's viewport.
            loader.Root = Child(go.transform, "Root");
            loader.GameCanvas = loader.Root.AddComponent<Canvas>();
            var area = Child(loader.Root.transform, "Bubbles");
            area.AddComponent<RectTransform>().sizeDelta = new Vector2(1920, 1080);
            area.AddComponent<Recycler>().RecycleBin = Hidden(area.transform, "Recycle Bin").transform;
            var spawner = area.AddComponent<WakaBubleRenderer>();
            // Each bubble template is built by Bubble under the holder, outside the loader, so the
            // spawner points at templates rather than at its own children.
            spawner.BubblePrefab = Bubble<WakaBubble>(holder, "Bubble");
            spawner.BubblePrefab.SurpriseImage = Child(spawner.BubblePrefab.transform, "Surprise").AddComponent<Image>();
            // The surprise bubble's sprite list has one entry: a sprite covering the whole of a
            // new 2x2 texture, with its pivot at the corner.
            spawner.BubblePrefab.SpriteList = new System.Collections.Generic.List<Sprite> { Sprite.Create(new Texture2D(2, 2), new Rect(0, 0, 2, 2), Vector2.zero) };
            spawner.AirBubblePrefab = Bubble<WakaAirBubble>(holder, "Air Bubble");
            // Air and vortex bubbles get an empty OnEffectActivated event; the star bubble gets
            // none here.
            spawner.AirBubblePrefab.OnEffectActivated = new UnityEvent();
            spawner.VortexBubblePrefab = Bubble<WakaVortexBubble>(holder, "Vortex Bubble");
            spawner.VortexBubblePrefab.OnEffectActivated = new UnityEvent();
            spawner.StarBubblePrefab = Bubble<WakaStarBubble>(holder, "Star Bubble");
            return go;
        }

        static GameObject AppRaterPrefab(Transform holder)
        {
            var go = Child(holder, "AppRater");
            var rater = go.AddComponent<AppRaterRenderer>();
            // The rater's root is hidden and carries the box animator; the Yes, No and Later
            // buttons sit under it.
            rater.root = Hidden(go.transform, "Root");
            rater.boxAnimator = rater.root.AddComponent<Animator>();
            rater.yesButton = Child(rater.root.transform, "Yes").AddComponent<Button>();
            rater.noButton = Child(rater.root.transform, "No").AddComponent<Button>();
            rater.remindMeLaterButton = Child(rater.root.transform, "Later").AddComponent<Button>();
            return go;
        }

        /// <summary>A Waka bubble: a button that pops it, with its animator and pop sound.</summary>
        static T Bubble<T>(Transform holder, string name) where T : BaseWakaBubble
        {
            // The constraint lets BubbleAnimator be set on any BaseWakaBubble type, and the
            // button's click calls Pop on that bubble.
            var go = Child(holder, name);
            go.AddComponent<RectTransform>();
            go.AddComponent<AudioSource>();
            var bubble = go.AddComponent<T>();
            bubble.BubbleAnimator = go.AddComponent<Animator>();
            Wire(go.AddComponent<Button>(), bubble, "Pop");
            return bubble;
        }

        /// <summary>An asset-bundle prefab holding one panel with its root object.</summary>
        static GameObject Bundled<T>(Transform holder, string name) where T : MonoBehaviour
        {
            var go = Child(holder, name);
            var panel = go.AddComponent<T>();
            // Type.GetField with only a name finds public fields, so a Root that is private or a
            // property is left unset. When one is found, it receives a Root child, on which
            // HubDependencies then hangs the panel's buttons.
            var root = panel.GetType().GetField("Root");
            if (root != null)
                root.SetValue(panel, Hidden(go.transform, "Root"));
            return go;
        }
    }
}
