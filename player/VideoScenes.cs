/*
 * Builds the video service scene from code and registers it with EngineHost under SceneName. When
 * VideoServiceScene runs, it first adds every catalog video to MediaPlayerCtrl.Media, creates a
 * camera and an EventSystem, and makes the avatar frame prefab once. It then builds the whole
 * hierarchy under an inactive root and turns the root on at the end. Private serialized fields are
 * filled by name through Set, which passes name and value pairs on to StartScenes.Set. Cell and
 * tile templates are built under a hidden Prefabs holder and handed to the renderers that use
 * them.
 */
using PeldaNor;
using PeldaNor.Services.Video;
using PeldaNor.Utils;
using StoryPlayer.EnhancedUI.EnhancedScroller;
using Cynero.MK.Planet;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace PeldaNorPlayer
{
    /// <summary>
    /// What the video service's scene holds, built as Unity would load it: VideoStore with the
    /// category art, the player (MediaPlayerCtrl, watched-duration tracker, VideoRenderer) on its
    /// flat and sphere targets, the browser (category cells, channel rows, the channel and video
    /// carousels), the player UI (seek bar, controls, close), the star reward; and the avatar
    /// frame prefab the reward flies its star to.
    /// </summary>
    public static class VideoScenes
    {
        /// <summary>The scene of AppServiceType.VideoService in the app's service database.</summary>
        public const string SceneName = "VideoService";

        /// <summary>The video categories the category art is made for, as the catalog names them.</summary>
        public static readonly string[] Categories = { "Cartoons", "Music", "Animals", "Learning", "Stories", "Nature" };

        /// <summary>
        /// Only hands the builder to EngineHost; nothing is built until that delegate is invoked.
        /// </summary>
        public static void Register()
        {
            EngineHost.RegisterScene(SceneName, VideoServiceScene);
        }

        /// <summary>
        /// Walks the catalog tree depth first, so videos inside nested containers are listed too,
        /// at any depth.
        /// </summary>
        static void ListVideos(System.Collections.Generic.List<ICatalogItem> items)
        {
            foreach (var item in items)
            {
                var video = item as CatalogVideo;
                // Links that are already keys keep their value: if a link already maps to 5000, it
                // stays 5000, and a link that appears twice in the catalog is added once.
                if (video != null && !MediaPlayerCtrl.Media.ContainsKey(video.Link)) MediaPlayerCtrl.Media[video.Link] = 3000;
                // The recursive call goes into the container's own CatalogItems list, so a video
                // is reached however many containers deep it sits.
                if (item is CatalogContainer) ListVideos(((CatalogContainer)item).CatalogItems);
            }
        }

        static void VideoServiceScene()
        {
            // The device opens the catalog's videos (the player stand-in plays what the host lists), 3 s each.
            if (CatalogStore.Catalog != null) ListVideos(CatalogStore.Catalog.CatalogItems);
            // The MainCamera tag is what Camera.main looks for.
            new GameObject("Main Camera", typeof(Camera)) { tag = "MainCamera" };
            // This EventSystem is needed for UI clicks, and it is also passed later to
            // VideoScreenButtonRenderer as m_EventSystem.
            var eventSystem = new GameObject("EventSystem").AddComponent<EventSystem>();
            // The prefab is made only on the first build; its holder is kept with
            // DontDestroyOnLoad, so later builds of the scene reuse it.
            if (AssetSingleton<AvatarFrameRenderer>.Prefab == null)
                AssetSingleton<AvatarFrameRenderer>.Prefab = AvatarFramePrefab();

            var root = new GameObject("Video Service");
            // While the root is inactive, Awake and OnEnable of the components added below are
            // held back until the root is switched on at the end, after every field has been
            // wired.
            root.SetActive(false);
            var store = root.AddComponent<VideoStore>();
            // A new CategoriesScriptable is created on every build, with one entry per name in
            // Categories (six), each given a 256x256 RenderTexture with no depth buffer.
            store.VideoCategories = ScriptableObject.CreateInstance<CategoriesScriptable>();
            store.VideoCategories.VideoCategories = new System.Collections.Generic.List<VideoCategories>();
            foreach (var name in Categories)
                store.VideoCategories.VideoCategories.Add(new VideoCategories { Name = name, RenderTexture = new RenderTexture(256, 256, 0) });
            root.AddComponent<VideoAnalyticsTrackerRenderer>();
            Set(root.AddComponent<VideoBackgroundMusic>(), "m_AudioSource", root.AddComponent<AudioSource>());
            // Children of this inactive holder are never active in the hierarchy, so the templates
            // built under it do not run as live UI.
            var prefabs = Hidden(root.transform, "Prefabs").transform;

            // The player and its two surfaces.
            var playerGo = Child(root.transform, "Player");
            var video2D = Child(playerGo.transform, "Video 2D");
            var video3D = Child(playerGo.transform, "Video 3D");
            // The sphere target starts switched off, and only Video 2D is active under Player at
            // first.
            video3D.SetActive(false);
            var sphere = video3D.AddComponent<MeshRenderer>();
            sphere.sharedMaterials = new[] { new Material(Shader.Find("Unlit/Texture")) };
            var effects = playerGo.AddComponent<MasterEffectsController>();
            effects.Effects = new System.Collections.Generic.List<EffectController>();
            effects.AnimatorController = new System.Collections.Generic.List<AnimatorParameterController>();
            // A linear ramp: the value 0 at time 0 and 1 at time 1.
            effects.Curve = new AnimationCurve(new Keyframe(0, 0), new Keyframe(1, 1));
            var media = playerGo.AddComponent<MediaPlayerCtrl>();
            var tracker = playerGo.AddComponent<VideoWatchedDurationTracker>();
            var renderer = playerGo.AddComponent<VideoRenderer>();
            playerGo.AddComponent<GyroCameraVideo>();
            // GetComponent returns the GyroCameraVideo added on the line above. Its m_Target is
            // the transform of the 3D sphere surface.
            Set(playerGo.GetComponent<GyroCameraVideo>(), "m_Target", video3D.transform);

            var canvas = Child(root.transform, "Canvas");
            canvas.AddComponent<Canvas>();

            // Full-screen touch area over the video.
            var screen = Child(canvas.transform, "Screen Button");
            var toggle = screen.AddComponent<AnimatorBoolToggle>();
            // The toggle and VideoScreenButtonRenderer both get this same Animator, so both act on
            // the Player_ON parameter of one controller.
            Set(toggle, "_Animator", screen.AddComponent<Animator>());
            Set(toggle, "_Parameter", "Player_ON");
            Set(screen.AddComponent<VideoScreenButtonRenderer>(), "m_Toogle", toggle, "m_Animator", screen.GetComponent<Animator>(),
                "m_EventSystem", eventSystem, "m_RotateTransform", video3D.transform);

            // The browser: category cells, the channel rows of a category, and the carousels.
            var menu = Child(canvas.transform, "Main Menu");
            var categories = Child(menu.transform, "Categories");
            var channelRows = Child(menu.transform, "Channels");
            var back = Child(menu.transform, "Back");
            back.AddComponent<Button>();
            var channels = Carousel(canvas.transform, "Channel Carousel");
            var channelsRenderer = channels.AddComponent<VideoChannelsRenderer>();
            // The Carousel helper already added the EnhancedScroller and ScrollRect, so
            // GetComponent finds them here.
            channelsRenderer.Scroller = channels.GetComponent<EnhancedScroller>();
            channelsRenderer.CellPrefab = ChannelCellPrefab(prefabs);
            // This Animator is kept on the renderer and passed to VideoUIRenderer again as
            // m_ChannelsAnimator.
            channelsRenderer.ItemScrollerAnimator = channels.AddComponent<Animator>();
            var items = Carousel(canvas.transform, "Video Carousel");
            var itemsRenderer = items.AddComponent<VideoItemsRenderer>();
            itemsRenderer.Scroller = items.GetComponent<EnhancedScroller>();
            itemsRenderer.CellPrefab = ItemCellPrefab(prefabs);
            // Not stored here; VideoUIRenderer gets it later through GetComponent as
            // m_ItemsAnimator.
            items.AddComponent<Animator>();

            // The player UI: seek bar, controls and the close button.
            var playerUI = Child(canvas.transform, "Player UI");
            // The player UI starts hidden, so the browser is what shows first.
            playerUI.SetActive(false);
            playerUI.AddComponent<Animator>();
            var timeline = Child(playerUI.transform, "Timeline");
            var seekGo = Child(timeline.transform, "Seek Bar");
            var seekBar = seekGo.AddComponent<VideoSeekBarRenderer>();
            // The Slider is added before the Set call below so that GetComponent there finds it.
            StartScenes.SlideArea(seekGo.AddComponent<Slider>());
            // m_VideoRenderer points to the VideoRenderer before that renderer's own fields are
            // set further down. This works only because the root is still inactive.
            Set(seekBar, "m_Slider", seekGo.GetComponent<Slider>(), "m_CurrentTime", Child(seekGo.transform, "Time").AddComponent<Text>(),
                "m_CurrentTimeShadow", Child(seekGo.transform, "Time Shadow").AddComponent<Text>(), "m_VideoRenderer", renderer);
            var controlsGo = Child(playerUI.transform, "Controls");
            Set(controlsGo.AddComponent<VideoControlsRenderer>(), "m_PlayButton", Child(controlsGo.transform, "Play").AddComponent<Button>(),
                "m_NextButton", Child(controlsGo.transform, "Next").AddComponent<Button>(), "m_PreviousButton", Child(controlsGo.transform, "Previous").AddComponent<Button>(),
                "m_CloseButton", Child(controlsGo.transform, "Stop").AddComponent<Button>(), "m_VideoRenderer", renderer, "m_PlayAnimator", controlsGo.AddComponent<Animator>());
            var close = Child(canvas.transform, "Close");
            var exit = Child(canvas.transform, "Exit");
            // Field names are passed exactly as declared, including the underscore prefix of
            // _VideoRenderer, because Set finds fields by name.
            Set(canvas.AddComponent<VideoCloseRenderer>(), "m_ExitButton", exit.AddComponent<Button>(), "m_CloseButton", close.AddComponent<Button>(), "_VideoRenderer", renderer);

            var starSource = Child(canvas.transform, "Star Source");
            starSource.SetActive(false);
            // Every object made by Child has a RectTransform, so GetComponent here does not return
            // null.
            Set(canvas.AddComponent<VideoStarRewardRenderer>(), "m_StarSourceTransform", starSource.GetComponent<RectTransform>());

            // This wiring comes after the seek bar, both targets and the effects exist. The
            // RawImage for the flat surface is added on Video 2D here.
            Set(renderer, "m_MediaController", media, "m_VideoTracker", tracker, "m_SeekBarRenderer", seekBar, "m_ClearTexture", new Texture2D(2, 2),
                "m_Video2DTarget", video2D, "m_Video3DTarget", video3D, "m_MasterEffects", effects, "m_VideoMeshRenderer", sphere,
                "m_VideoRawImage", video2D.AddComponent<RawImage>());

            var ui = canvas.AddComponent<VideoUIRenderer>();
            // The listener can be added before VideoUIRenderer's fields are set, since
            // BackToCategories only runs when the button is clicked.
            back.GetComponent<Button>().onClick.AddListener(ui.BackToCategories);
            // The channel row, video tile and category templates are built inside this call, under
            // the hidden Prefabs holder.
            Set(ui, "m_ChannelsRenderer", channelsRenderer, "m_ItemsRenderer", itemsRenderer,
                "m_ChannelsAnimator", channelsRenderer.ItemScrollerAnimator, "m_ItemsAnimator", items.GetComponent<Animator>(),
                "m_Video2DAnimator", playerUI.GetComponent<Animator>(), "m_ChannelsContainer", channels, "m_ItemsContainer", items,
                "m_CloseButton", close, "m_VideoPlayerUI", playerUI, "m_TimelineContainer", timeline, "m_ControlsContainer", controlsGo,
                "m_Video2DTarget", video2D, "m_Video3DTarget", video3D, "_MainMenu", menu, "_MainMenuAnimator", menu.AddComponent<Animator>(),
                "_MainMenuBackButton", back, "_ChannelPrefab", ChannelRowPrefab(prefabs), "_VideoPrefab", VideoTilePrefab(prefabs),
                "_ChannelContainer", channelRows.transform, "_TransitionAnimator", channelRows.AddComponent<Animator>(),
                "_CategoriesPrefab", CategoryPrefab(prefabs), "_CategoriesParent", categories.transform);

            // Turning the root on runs Awake and OnEnable of all components under it, now that
            // every reference is set.
            root.SetActive(true);
        }

        // ---------------- prefabs ----------------

        static GameObject CategoryPrefab(Transform holder)
        {
            // This template has no script of its own, only a Button with an Art RawImage and a
            // Name TextMeshProUGUI as children.
            var go = Child(holder, "Category");
            go.AddComponent<Button>();
            Child(go.transform, "Art").AddComponent<RawImage>();
            Child(go.transform, "Name").AddComponent<TextMeshProUGUI>();
            return go;
        }

        static GameObject ChannelRowPrefab(Transform holder)
        {
            var go = Child(holder, "Channel Row");
            var row = go.AddComponent<NewVideoChannelCellRenderer>();
            // Content is a public field, so it is set directly. The other fields are set by name
            // through Set.
            row.Content = Child(go.transform, "Content").transform;
            Set(row, "_Icon", Child(go.transform, "Icon").AddComponent<RawImage>(), "_NewStamp", Child(go.transform, "New"),
                "m_Element", go.AddComponent<LayoutElement>());
            return go;
        }

        static GameObject VideoTilePrefab(Transform holder)
        {
            var go = Child(holder, "Video Tile");
            // Each call to Click makes a new clip, so every template gets its own AudioClip.
            Set(go.AddComponent<NewVideoItemCellRenderer>(), "m_Icon", Child(go.transform, "Icon").AddComponent<RawImage>(),
                "m_Button", go.AddComponent<Button>(), "_DownloadButton", Child(go.transform, "Download").AddComponent<Button>(),
                "_DownloadFilledStatus", Child(go.transform, "Download Ring").AddComponent<Image>(), "m_Animator", go.AddComponent<Animator>(),
                "m_ProgressSlider", Child(go.transform, "Progress").AddComponent<Image>(), "m_AudioSource", go.AddComponent<AudioSource>(),
                "m_AudioClip", Click());
            return go;
        }

        static VideoChannelCellRenderer ChannelCellPrefab(Transform holder)
        {
            var go = Child(holder, "Channel Cell");
            var toggle = go.AddComponent<AnimatorBoolToggle>();
            // The toggle and the cell share one Animator, so the Selected parameter that the
            // toggle drives is on the same Animator as the cell's m_Animator.
            Set(toggle, "_Animator", go.AddComponent<Animator>(), "_Parameter", "Selected");
            var cell = go.AddComponent<VideoChannelCellRenderer>();
            Set(cell, "m_Icon", Child(go.transform, "Icon").AddComponent<RawImage>(), "m_AnimatorBoolToggle", toggle,
                "m_Animator", go.GetComponent<Animator>(), "m_NewStamp", Child(go.transform, "New"), "m_AudioSource", go.AddComponent<AudioSource>(),
                "m_AudioClip", Click(), "m_Element", go.AddComponent<LayoutElement>());
            // Returns the component rather than its GameObject, because
            // VideoChannelsRenderer.CellPrefab takes a VideoChannelCellRenderer.
            return cell;
        }

        static VideoItemCellRenderer ItemCellPrefab(Transform holder)
        {
            var go = Child(holder, "Video Cell");
            var cell = go.AddComponent<VideoItemCellRenderer>();
            Set(cell, "m_Icon", Child(go.transform, "Icon").AddComponent<RawImage>(), "m_Button", go.AddComponent<Button>(),
                "m_Animator", go.AddComponent<Animator>(), "m_ProgressSlider", Child(go.transform, "Progress").AddComponent<Image>(),
                "m_AudioSource", go.AddComponent<AudioSource>(), "m_AudioClip", Click());
            return cell;
        }

        /// <summary>The avatar frame (the "avatarframeprefab" bundle's prefab): portrait, name, star count and the flying star.</summary>
        static GameObject AvatarFramePrefab()
        {
            // The holder is inactive and kept across scene loads, so the frame and star under it
            // stay in memory as templates without running.
            var holder = new GameObject("Avatar frame prefab");
            holder.SetActive(false);
            Object.DontDestroyOnLoad(holder);
            var go = Child(holder.transform, "Avatar Frame");
            var frame = go.AddComponent<AvatarFrameRenderer>();
            frame.FrameCanvas = go.AddComponent<Canvas>();
            // Stars, Portrait, Name, Star Count and Name Plate go under Root. Block and Recycle
            // Bin hang directly under the frame object.
            frame.RootTransform = Child(go.transform, "Root").GetComponent<RectTransform>();
            frame.StarHolder = Child(frame.RootTransform, "Stars").GetComponent<RectTransform>();
            frame.ImgPortrait = Child(frame.RootTransform, "Portrait").AddComponent<Image>();
            frame.TextName = Child(frame.RootTransform, "Name").AddComponent<Text>();
            frame.TextStarCount = Child(frame.RootTransform, "Star Count").AddComponent<Text>();
            frame.AvatarAnimator = go.AddComponent<Animator>();
            frame.NamePlate = Child(frame.RootTransform, "Name Plate");
            frame.BlockPanel = Child(go.transform, "Block");
            var recycler = go.AddComponent<Recycler>();
            recycler.RecycleBin = Child(go.transform, "Recycle Bin").transform;
            // The star is a sibling of the frame under the same holder, not a child of it. The
            // method returns only the frame.
            var star = Child(holder.transform, "Star");
            star.AddComponent<AudioSource>();
            frame.AvatarStarPrefab = star.AddComponent<AvatarStarTrail>();
            frame.AvatarStarPrefab.StarChild = Child(star.transform, "Star Image").transform;
            return go;
        }

        // ---------------- helpers ----------------

        static GameObject Carousel(Transform parent, string name)
        {
            var go = Child(parent, name);
            // Every carousel is 1200 by 300 units, whatever its parent's size.
            go.GetComponent<RectTransform>().sizeDelta = new Vector2(1200, 300);
            go.AddComponent<ScrollRect>();
            go.AddComponent<EnhancedScroller>();
            return go;
        }

        static AudioClip Click()
        {
            // 4410 samples at 44100 Hz in one channel make a 0.1 s clip. No sample data is written
            // to it, and the final false means it is not streamed.
            return AudioClip.Create("click", 4410, 1, 44100, false);
        }

        static GameObject Child(Transform parent, string name)
        {
            // Passing RectTransform makes every built object a UI rect. SetParent with false keeps
            // the local position, rotation and scale instead of keeping the world ones.
            var go = new GameObject(name, typeof(RectTransform));
            go.transform.SetParent(parent, false);
            return go;
        }

        static GameObject Hidden(Transform parent, string name)
        {
            var go = Child(parent, name);
            go.SetActive(false);
            return go;
        }

        /// <summary>Sets serialized fields, name then value, as the scene file does.</summary>
        static void Set(object target, params object[] fieldsAndValues)
        {
            // The arguments are read in pairs: Set(x, "a", 1, "b", 2) makes two StartScenes.Set
            // calls. With an odd count, the last i + 1 is out of range, and a name that is not a
            // string fails the cast.
            for (int i = 0; i < fieldsAndValues.Length; i += 2)
                StartScenes.Set(target, (string)fieldsAndValues[i], fieldsAndValues[i + 1]);
        }
    }
}
