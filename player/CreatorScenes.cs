using System.Collections.Generic;
using AssetBundles;
using PeldaNor;
using PeldaNor.Creator;
using StoryPlayer.EnhancedUI.EnhancedScroller;
using UnityEngine;
using UnityEngine.UI;

namespace PeldaNorPlayer
{
    /// <summary>
    /// The Creator colouring book, as the DrawingsMagic content's scene holds it (the "Creator Bundle"
    /// of ContentManager.OpenCreator, the "Creator" item of the catalog): the store with its colours and
    /// gallery, the scene renderer that opens the bundles and the first drawing, the drawing page with
    /// its paper sheets, the colour wheel, mixer, rubber, next and previous buttons, the star lock and
    /// the gallery. The "creator_drawings" bundle's drawings and each drawing's thumbnail bundle are
    /// built here with blank placeholder art.
    /// </summary>
    public static class CreatorScenes
    {
        /// <summary>The gallery: drawing prefab names and their prices in stars.</summary>
        public static readonly string[] DrawingNames = { "creator_cat", "creator_dog", "creator_lion" };
        /// <summary>
        /// Index-aligned with DrawingNames: the first two drawings are free, creator_lion costs 5
        /// stars.
        /// </summary>
        public static readonly int[] DrawingStarsCost = { 0, 0, 5 };
        /// <summary>
        /// Each drawing prefab gets parts part0 to part2.
        /// </summary>
        public const int PartsPerDrawing = 3;

        /// <summary>Adds the Creator's objects to the scene being set up.</summary>
        public static void AddToScene()
        {
            var gallery = new Gallery { Drawings = new List<Drawing>() };
            for (int i = 0; i < DrawingNames.Length; i++)
                gallery.Drawings.Add(new Drawing { PrefabName = DrawingNames[i], StarsCost = DrawingStarsCost[i] });
            // Run by hand, as this gallery is built in code rather than deserialized.
            gallery.OnAfterDeserialize();

            var storeGO = new GameObject("CreatorStore");
            // Inactive until its fields are set, so its Awake sees them.
            storeGO.SetActive(false);
            var store = storeGO.AddComponent<CreatorStore>();
            store.Gallery = gallery;
            // No drawing is shown until the scene renderer loads the first one.
            store.CurrentDrawingIndex = -1;
            store.AvailableColors = new List<Color> { Color.red, Color.yellow, Color.blue, Color.green, new Color(1f, .5f, 0f), Color.magenta };
            var page = new GameObject("Creator Drawing Page");
            page.SetActive(false);
            var pageRenderer = page.AddComponent<DrawingPageRenderer>();
            pageRenderer.drawAudioSource = page.AddComponent<AudioSource>();
            pageRenderer.sheetRendererA = Sheet("Sheet A");
            pageRenderer.sheetRendererB = Sheet("Sheet B");
            store.DrawingPageRenderer = pageRenderer;
            // Activated before the page, so the store's Awake runs before the page renderer's.
            storeGO.SetActive(true);
            page.SetActive(true);

            // The bundles' assets, loaded beside the scene (away from the page) once the store is up.
            var bundles = new GameObject("creator_drawings");
            // Inactive, so the drawing prefabs' own components don't run.
            bundles.SetActive(false);
            bundles.transform.position = new Vector3(1000, 1000, 0);
            for (int i = 0; i < DrawingNames.Length; i++)
            {
                // Drawings go in bundle "creator_drawings" by prefab name; each thumbnail goes in
                // a bundle named after its drawing, as asset "thumbnail".
                AssetBundleManager.Register("creator_drawings", DrawingNames[i], DrawingPrefab(bundles, DrawingNames[i], i));
                AssetBundleManager.Register(DrawingNames[i], "thumbnail", Blank(64, 64));
            }

            var canvas = new GameObject("Creator", typeof(RectTransform), typeof(Canvas));
            // Inactive until every child below is built; activated at the end.
            canvas.SetActive(false);
            var prefabs = Child(canvas, "Prefabs");
            // Inactive holder: the cell templates neither show nor run.
            prefabs.SetActive(false);
            var sceneRenderer = canvas.AddComponent<CreatorSceneRenderer>();
            sceneRenderer.Root = canvas;
            sceneRenderer.AnimatorList = new List<Animator> { canvas.AddComponent<Animator>() };

            Colors(canvas, prefabs);
            var tools = Child(canvas, "Tools");
            var mixer = Add<ColorMixerRenderer>(tools, "Mixer");
            mixer.LeftPart = Add<Image>(mixer.gameObject, "Left");
            mixer.RightPart = Add<Image>(mixer.gameObject, "Right");
            Add<RubberButtonRenderer>(tools, "Rubber").gameObject.AddComponent<Image>();
            Cycle(canvas, "Next", DrawingCycleRenderer.Type.Next);
            Cycle(canvas, "Previous", DrawingCycleRenderer.Type.Previous);
            Lock(canvas, tools);
            Add<GalleryButtonRenderer>(canvas, "Gallery Button").gameObject.AddComponent<Image>();
            Gallery(canvas, prefabs);
            canvas.SetActive(true);
        }

        /// <summary>A drawing as its bundle holds it: the paintable sheet and its numbered parts.</summary>
        static GameObject DrawingPrefab(GameObject holder, string name, int index)
        {
            var drawing = new GameObject(name);
            drawing.transform.SetParent(holder.transform, false);
            var sheet = new GameObject("Sheet");
            sheet.transform.SetParent(drawing.transform, false);
            // A unit square centred on the origin.
            sheet.AddComponent<MeshFilter>().sharedMesh = new Mesh { vertices = new[] { new Vector3(-.5f, -.5f), new Vector3(.5f, -.5f), new Vector3(.5f, .5f), new Vector3(-.5f, .5f) } };
            sheet.AddComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Creator/Drawing"));
            var painter = sheet.AddComponent<FreeDrawingRenderer>();
            painter.lineMaterial = new Material(Shader.Find("Creator/Line"));
            // The brush texture is 8 by 8; parts are 16 by 16 and thumbnails 64 by 64.
            painter.painterBrushTexture = Blank(8, 8).texture;
            for (int i = 0; i < PartsPerDrawing; i++)
            {
                var part = new GameObject("part" + i);
                part.transform.SetParent(drawing.transform, false);
                // Parts sit at x -1, 0 and 1.
                part.transform.localPosition = new Vector3(i - 1, 0, 0);
                part.AddComponent<SpriteRenderer>().sprite = Blank(16, 16);
                part.AddComponent<BoxCollider2D>();
                var partRenderer = part.AddComponent<DrawingPartRenderer>();
                // DrawingIndex follows the DrawingNames order; DrawingPartIndex matches the part's
                // name.
                partRenderer.DrawingIndex = index;
                partRenderer.DrawingPartIndex = i;
            }
            return drawing;
        }

        static PaperSheetRenderer Sheet(string name)
        {
            var go = new GameObject(name);
            go.SetActive(false);
            var sheet = go.AddComponent<PaperSheetRenderer>();
            sheet.Animator = go.AddComponent<Animator>();
            sheet.MeshRenderer = go.AddComponent<MeshRenderer>();
            sheet.SpriteDeformer = go.AddComponent<Medvedya.SpriteDeformerTools.SpriteDeformerWithMaterialPropertyBlock>();
            sheet.CameraShot = go.AddComponent<Camera>().gameObject.AddComponent<CameraShot>();
            return sheet;
        }

        /// <summary>The colour wheel: a scroller of the store's colours.</summary>
        static void Colors(GameObject canvas, GameObject prefabs)
        {
            var list = Child(canvas, "Colors");
            list.GetComponent<RectTransform>().sizeDelta = new Vector2(1200, 150);
            list.AddComponent<ScrollRect>();
            var colors = list.AddComponent<ColorCollectionRenderer>();
            colors.scroller = list.AddComponent<EnhancedScroller>();
            colors.CenterPointTransform = Child(list, "Center").transform;
            colors.spinningAudioSource = list.AddComponent<AudioSource>();
            var pick = Add<ColorPickRenderer>(prefabs, "Color");
            // The identifier the scroller recycles this cell prefab by.
            pick.cellIdentifier = "Color";
            pick.gameObject.AddComponent<LayoutElement>().preferredWidth = 120;
            pick.InnerChildTransform = Child(pick.gameObject, "Inner").GetComponent<RectTransform>();
            // Keys (0, 0) and (1, 0) make a flat curve, so no cell moves vertically with distance.
            pick.VerticalDisplacementWithHorizontalDistance = new AnimationCurve(new Keyframe(0, 0), new Keyframe(1, 0));
            pick.ColorImage = pick.InnerChildTransform.gameObject.AddComponent<Image>();
            pick.Button = pick.gameObject.AddComponent<Button>();
            pick.SpinningClickAudioSource = pick.gameObject.AddComponent<AudioSource>();
            colors.colorPickPrefab = pick;
        }

        static void Cycle(GameObject canvas, string name, DrawingCycleRenderer.Type type)
        {
            var go = Child(canvas, name);
            go.AddComponent<Image>();
            go.AddComponent<Button>();
            var cycle = go.AddComponent<DrawingCycleRenderer>();
            cycle.CycleType = type;
            cycle.Animator = go.AddComponent<Animator>();
        }

        /// <summary>The star lock over a drawing that costs stars: the stars it needs and the button that pays them.</summary>
        static void Lock(GameObject canvas, GameObject tools)
        {
            var go = Child(canvas, "Lock");
            var drawingLock = go.AddComponent<DrawingLockRenderer>();
            drawingLock.root = Child(go, "Root");
            drawingLock.starAnimator = drawingLock.root.AddComponent<Animator>();
            drawingLock.starsNeededText = Add<Text>(drawingLock.root, "Stars Needed");
            drawingLock.fillImage = Add<Image>(drawingLock.root, "Fill");
            drawingLock.lockButton = Add<Button>(drawingLock.root, "Button");
            drawingLock.lockButton.targetGraphic = drawingLock.lockButton.gameObject.AddComponent<Image>();
            drawingLock.drawingButtonsRoot = tools.GetComponent<RectTransform>();
            drawingLock.StarList = new List<GameObject>();
            // Five star images, Star 0 to Star 4.
            for (int i = 0; i < 5; i++)
                drawingLock.StarList.Add(Add<Image>(drawingLock.root, "Star " + i).gameObject);
            drawingLock.BlockPanel = Child(go, "Block Panel");
        }

        /// <summary>The gallery: a scroller of the drawings' thumbnails with their prices.</summary>
        static void Gallery(GameObject canvas, GameObject prefabs)
        {
            var go = Child(canvas, "Gallery");
            var gallery = go.AddComponent<GalleryRenderer>();
            var root = Child(go, "Root");
            // The gallery starts hidden.
            root.SetActive(false);
            gallery.GalleryRoot = root.GetComponent<RectTransform>();
            gallery.GalleryAnimator = root.AddComponent<Animator>();
            var list = Child(root, "Drawings");
            list.GetComponent<RectTransform>().sizeDelta = new Vector2(1600, 400);
            list.AddComponent<ScrollRect>();
            gallery.scroller = list.AddComponent<EnhancedScroller>();
            var cell = Add<GalleryDrawingRenderer>(prefabs, "Item");
            cell.cellIdentifier = "Item";
            cell.gameObject.AddComponent<LayoutElement>().preferredWidth = 300;
            cell.ThumbnailRenderer = cell.gameObject.AddComponent<Image>();
            cell.StarsRootTransform = Child(cell.gameObject, "Stars").transform;
            cell.StarsRequiredText = Add<Text>(cell.StarsRootTransform.gameObject, "Count");
            gallery.ItemPrefab = cell;
        }

        static Sprite Blank(int w, int h)
        {
            // A w by h texture with the pivot at its centre.
            return Sprite.Create(new Texture2D(w, h), new Rect(0, 0, w, h), new Vector2(.5f, .5f));
        }

        static GameObject Child(GameObject parent, string name)
        {
            // Always with a RectTransform, so the sizeDelta and GetComponent<RectTransform> calls
            // above find one.
            var go = new GameObject(name, typeof(RectTransform));
            go.transform.SetParent(parent.transform, false);
            return go;
        }

        static T Add<T>(GameObject parent, string name) where T : Component
        {
            return Child(parent, name).AddComponent<T>();
        }
    }
}
