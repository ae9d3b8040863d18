/*
 * Builds the story player's scene in code and registers that builder with EngineHost under
 * SceneName. StoryPlayerScene makes a camera and an EventSystem, then an inactive scene object
 * with two child roots. BuildPlayer fills the catalog-story root with the player and returns the
 * content renderer that the host takes. CustomizableStoryScenes fills the other root. The scene
 * component gets both roots before the scene object is switched on, so everything under it wakes
 * with its links already set.
 */
using System;
using PeldaNor;
using PeldaNor.StoryPlayer;
using StoryPlayer;
using StoryPlayer.CreateYourOwnStory;
using UnityEngine;
using UnityEngine.UI;

namespace PeldaNorPlayer
{
    /// <summary>
    /// What the story player's scene holds, built as Unity would load it: StoryPlayerScene with its
    /// two roots; the catalog-story root holds the host (StoryPlayerPeldaNorContentRenderer) and the
    /// player's loaders, stores and renderers with their inspector links; the font cache has one
    /// entry per font.
    /// </summary>
    public static class StoryPlayerScenes
    {
        /// <summary>The entry scene of ContentType.StoryPlayer in the content database.</summary>
        public const string SceneName = "StoryPlayer";

        public static void Register()
        {
            EngineHost.RegisterScene(SceneName, StoryPlayerScene);
        }

        static void StoryPlayerScene()
        {
            // Orthographic size 5 is half the view's height in world units, so the camera sees 10
            // units from bottom to top; at z = -10 it looks at objects placed at z = 0.
            var camera = new GameObject("Main Camera", typeof(Camera)) { tag = "MainCamera" };
            camera.GetComponent<Camera>().orthographic = true;
            camera.GetComponent<Camera>().orthographicSize = 5;
            camera.transform.position = new Vector3(0, 0, -10);
            // UI pointer events, such as a Button's click, are routed through an EventSystem in
            // the scene.
            new GameObject("EventSystem").AddComponent<UnityEngine.EventSystems.EventSystem>();

            var scene = new GameObject("StoryPlayerScene");
            scene.SetActive(false);
            var sceneComponent = scene.AddComponent<PeldaNor.StoryPlayerScene>();

            // A RectTransform root lets the UI children created under it lay out against it.
            var storyRoot = new GameObject("Story", typeof(RectTransform));
            storyRoot.transform.SetParent(scene.transform, false);
            var host = storyRoot.AddComponent<StoryPlayerPeldaNorContentRenderer>();
            // The host and the player it drives sit on the same root object.
            host.StoryPlayerContentRenderer = BuildPlayer(storyRoot);

            var customizableRoot = new GameObject("Customizable Story", typeof(RectTransform));
            customizableRoot.transform.SetParent(scene.transform, false);
            // The customizable-story side gets its own sibling root, which CustomizableStoryScenes
            // fills.
            CustomizableStoryScenes.BuildStoryMakerHost(customizableRoot);

            sceneComponent.NonCustomizableStoryRoot = storyRoot;
            sceneComponent.CustomizableStoryRoot = customizableRoot;
            scene.SetActive(true);
        }

        /// <summary>
        /// Adds the player's objects under root (which should be inactive, so that they wake with
        /// their links set) and returns its content renderer.
        /// </summary>
        public static StoryPlayerContentRenderer BuildPlayer(GameObject root)
        {
            root.AddComponent<StoryNavigationStore>();
            // A single font cache is shared by the persistent-resources loader, the page loader
            // and the preloader, with one entry per value of StoryFontType, each holding a Font
            // named after that value.
            var fonts = ScriptableObject.CreateInstance<StorySharedFontCache>();
            foreach (StoryFontType type in Enum.GetValues(typeof(StoryFontType)))
                fonts.Entries.Add(new StorySharedFontCacheEntry { FontType = type, FontAsset = new Font(type.ToString()) });

            // The same bundle manager instance goes to the resource fetcher here and to the page
            // unloader below.
            var bundles = root.AddComponent<StoryPlayerAssetBundleManager>();
            var fetcher = root.AddComponent<StoryPlayerResourceFetcher>();
            fetcher.StoryPlayerAssetBundleManager = bundles;
            var persistent = root.AddComponent<StoryPersistentResourcesLoader>();
            persistent.SharedFontCache = fonts;
            persistent.ResourceFetcher = fetcher;
            var pageLoader = root.AddComponent<StoryPageLoader>();
            pageLoader.SharedFontCache = fonts;
            root.AddComponent<StoryPagePreloader>().SharedFontCache = fonts;
            root.AddComponent<StoryProgressNotifier>();

            // The loading screen starts fully shown: the first page renders once it is.
            var loading = Child(root, "Loading");
            loading.AddComponent<CanvasGroup>().alpha = 1;
            var loadingRenderer = loading.AddComponent<StoryPageLoadingRenderer>();
            // Child gives every node a RectTransform, so the loading container is the loading
            // object's own rectangle.
            loadingRenderer.LoadingContainer = loading.GetComponent<RectTransform>();
            loadingRenderer.BackgroundImage = loading.AddComponent<Image>();
            loadingRenderer.LoadingActivityImageRenderer = Child(loading, "Activity").AddComponent<StoryImageResourceRenderer>();
            loadingRenderer.LoadingBackgroundImageRenderer = Child(loading, "Background").AddComponent<StoryImageResourceRenderer>();
            loadingRenderer.LoadingTextRenderer = Child(loading, "Text").AddComponent<StoryTextRenderer>();

            var renderer = root.AddComponent<StoryRenderer>();
            renderer.LoadingRenderer = loadingRenderer;
            renderer.PageRendererContainer = Child(root, "Pages").GetComponent<RectTransform>();
            renderer.BackgroundMusicPlayer = Child(root, "Music").AddComponent<StoryAudioResourcePlayer>();
            renderer.GameReferenceContainer = root.AddComponent<StoryGameReferenceContainer>();
            // The game prefabs are added into the reference container, with root.transform passed
            // along.
            StoryGamePrefabs.AddTo(renderer.GameReferenceContainer, root.transform);

            // The unloader is linked to the renderer, the page loader and the bundle manager
            // created above, not to new instances.
            var unloader = root.AddComponent<StoryPageUnloader>();
            unloader.StoryRenderer = renderer;
            unloader.PageLoader = pageLoader;
            unloader.StoryPlayerAssetBundleManager = bundles;

            // The content renderer and its default delegate sit on the root itself; this is the
            // object the caller assigns to the host.
            var content = root.AddComponent<StoryPlayerContentRenderer>();
            content.DefaultDelegate = root.AddComponent<StoryPlayerDefaultDelegate>();
            return content;
        }

        /// <summary>
        /// SetParent with worldPositionStays false keeps the new node's local position, rotation
        /// and scale at their defaults instead of adjusting them to hold a world position.
        /// </summary>
        static GameObject Child(GameObject parent, string name)
        {
            var go = new GameObject(name, typeof(RectTransform));
            go.transform.SetParent(parent.transform, false);
            return go;
        }
    }
}
