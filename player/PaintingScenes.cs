/*
 * Builds the entry scenes of the painting contents (magic paintings, free painting, photo painting
 * and the kids room) and registers each builder with EngineHost by scene name. Register also puts
 * the cat's 3D model prefab into an asset bundle and makes sure a webcam device is listed. Each
 * builder creates objects inactive, writes the components' private serialized fields by name
 * through Set, and activates them only afterwards, so Awake and OnEnable find their references in
 * place. Canvas, Group and PencilBox build the UI on DrawingsScenes' helpers, and IntroState feeds
 * an intro state's behaviour its progress.
 */
using System.Collections.Generic;
using System.Reflection;
using CalraTra;
using MeldeRia;
using PriteVik;
using RenleRo;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace PeldaNorPlayer
{
    /// <summary>The painting contents' entry scenes, built as Unity would load them.</summary>
    public static class PaintingScenes
    {
        public const string MagicScene = "DrawingsMagic", FreeScene = "DrawingsFree", PhotoScene = "DrawingsPhoto", KidsRoomScene = "KidsRoom";

        public static void Register()
        {
            // The lambdas discard each builder's returned object.
            EngineHost.RegisterScene(MagicScene, () => Magic());
            EngineHost.RegisterScene(FreeScene, () => Free());
            EngineHost.RegisterScene(PhotoScene, () => Photo());
            EngineHost.RegisterScene(KidsRoomScene, () => KidsRoom());
            // This runs once at registration, not on each scene load, so the cat prefab is
            // registered a single time.
            ModelPrefab();
            // The device the player stands in for has a back camera (it shows the host's `camera` image).
            if (WebCamTexture.devices.Length == 0) WebCamTexture.devices = new[] { new WebCamDevice { name = "Camera" } };
        }

        /// <summary>Creates the store as the scene holds it: fields set before it wakes.</summary>
        static T Store<T>(System.Action<T> setUp) where T : MonoBehaviour
        {
            var go = new GameObject(typeof(T).Name);
            go.SetActive(false);
            var store = go.AddComponent<T>();
            // setUp runs while the object is inactive, so the store's Awake, on the activation
            // below, already sees its settings.
            setUp(store);
            go.SetActive(true);
            return store;
        }

        static Texture2D Blank(int w, int h, Color c)
        {
            var t = new Texture2D(w, h);
            var px = new Color[w * h];
            // Every pixel gets the same colour and Apply uploads them; for example, Blank(16, 16,
            // white) fills 256 pixels.
            for (int k = 0; k < px.Length; k++) px[k] = c;
            t.SetPixels(px);
            t.Apply();
            return t;
        }

        /// <summary>The settings asset: brush, canvas, start colour and three pages (the last costs 5 stars), each with its page prefab.</summary>
        public static MPSettings MagicSettings()
        {
            var s = ScriptableObject.CreateInstance<MPSettings>();
            s.LineMaterial = new Material(Shader.Find("MK/Brush"));
            s.BucketFill = new Material(Shader.Find("MK/Bucket"));
            s.BrushTexture = Blank(8, 8, Color.white);
            s.PaintCanvasSize = new Vector2(256, 256);
            s.StartColor = Color.red;
            // One page prefab is shared by all three drawings.
            var page = PagePrefab();
            var cat = ScriptableObject.CreateInstance<MPModelInfo3D>();
            cat.PrefabName = "model_cat";
            // Only the cat page gets 3D model info, and its PrefabName matches the model_cat
            // object that ModelPrefab registers.
            s.Gallery.Drawings.Add(new MPDrawing { PrefabName = "page_cat", Prefab = page, ModelInfo3D = cat });
            s.Gallery.Drawings.Add(new MPDrawing { PrefabName = "page_dog", Prefab = page });
            s.Gallery.Drawings.Add(new MPDrawing { PrefabName = "page_owl", StarsCost = 5, Prefab = page });
            // The gallery was filled in code rather than deserialized, so its after-deserialize
            // step is run by hand here.
            s.Gallery.OnAfterDeserialize();
            return s;
        }

        /// <summary>A page prefab: a unit quad the pointer hits, its material and the painter.</summary>
        static GameObject PagePrefab()
        {
            var bundle = new GameObject("Bundle");
            bundle.SetActive(false);
            // The holder is inactive and kept across scene loads, so the page under it stays
            // asleep and survives scene changes.
            Object.DontDestroyOnLoad(bundle);
            var go = new GameObject("Page");
            go.transform.SetParent(bundle.transform);
            // Corners at plus or minus 0.5 make a one-unit quad, the height that the orthographic
            // camera from Canvas shows.
            var mesh = new Mesh { vertices = new[] { new Vector3(-0.5f, -0.5f), new Vector3(0.5f, -0.5f), new Vector3(0.5f, 0.5f), new Vector3(-0.5f, 0.5f) } };
            go.AddComponent<MeshFilter>().sharedMesh = mesh;
            go.AddComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("MK/Page"));
            go.AddComponent<MPPaintingRenderer>().AreasTexture = Blank(16, 16, Color.white);
            return go;
        }

        /// <summary>What the cat's 3D model prefab file of the Magic Paintings resources bundle holds, with no mesh or art.</summary>
        static void ModelPrefab()
        {
            var bundle = new GameObject("drawingsmagic_resources");
            bundle.SetActive(false);
            // An inactive holder kept across loads, as in PagePrefab, so the model does not wake
            // here.
            Object.DontDestroyOnLoad(bundle);
            // It is named model_cat, the name that the cat drawing's model info asks for.
            var model = DrawingsScenes.Add<MPModel3DRenderer>(bundle, "model_cat");
            model.Animator = model.gameObject.AddComponent<Animator>();
            model.CreatorScale = 2;
            Set(model, "_ModelRenderers", new Renderer[0]);
            Set(model, "_ModelName", "Cat3D");
            // the talking loop: the native microphone's recorder and the animal's voice
            var talking = model.gameObject.AddComponent<PriteVik.MPTalkingModel>();
            // The recorder and the voice source both sit on the model's own object.
            Set(talking, "_Recorder", model.gameObject.AddComponent<MicRecorder2>());
            Set(talking, "_VoiceSource", model.gameObject.AddComponent<AudioSource>());
            AssetBundle.RegisterPrefab(model.gameObject);
        }

        static MPPaperSheetRenderer Sheet(string name)
        {
            var go = new GameObject(name);
            go.SetActive(false);
            // The animator, deformer and mesh renderer all go on the sheet's own object and into
            // its private fields. The sheet stays inactive until something activates it.
            var sheet = go.AddComponent<MPPaperSheetRenderer>();
            Set(sheet, "_Animator", go.AddComponent<Animator>());
            Set(sheet, "_SpriteDeformer", go.AddComponent<Medvedya.SpriteDeformerTools.SpriteDeformerWithMaterialPropertyBlock>());
            Set(sheet, "_MeshRenderer", go.AddComponent<MeshRenderer>());
            return sheet;
        }

        /// <summary>
        /// The magic paintings scene: the store and the page renderer that loads the first page
        /// once the store is ready. Returns the drawing container.
        /// </summary>
        public static Transform Magic()
        {
            var storeGO = new GameObject("MPStore");
            storeGO.SetActive(false);
            // Settings are set while the store's object is inactive; it is activated near the end,
            // before the page renderer.
            storeGO.AddComponent<MPStore>().Settings = MagicSettings();
            var go = new GameObject("DrawingPage");
            go.SetActive(false);
            var page = go.AddComponent<MPDrawingPageRenderer>();
            var container = new GameObject("Container");
            var audio = go.AddComponent<AudioSource>();
            // One AudioSource serves all three sound fields here, and also the tap and background
            // sounds of the layers below.
            foreach (var f in new[] { "_BrushPaintAudio", "_BucketPaintAudio", "_AudioSource" }) Set(page, f, audio);
            Set(page, "_DrawingContainer", container);
            Set(page, "_Environment", new GameObject("Environment"));
            var sheetA = Sheet("SheetA");
            var sheetB = Sheet("SheetB");
            Set(page, "_SheetRendererA", sheetA);
            Set(page, "_SheetRendererB", sheetB);
            Set(page, "_CameraParentAnimator", go.AddComponent<Animator>());
            // This camera Animator is later read back from the page for the top layer, and from
            // the top layer for the middle layer, so all three share it. This line must therefore
            // come before those reads.
            Set(page, "_CameraAnimator", new GameObject("Camera").AddComponent<Animator>());
            Set(page, "_ObjectsToHideDuringTransition", new GameObject[0]);
            Set(page, "_SavedMessage", new GameObject("Saved").AddComponent<UnityEngine.UI.Text>());
            var canvas = Canvas();
            var layers = new GameObject("Layers");
            layers.SetActive(false);
            var top = layers.AddComponent<MPTopLayerRenderer>();
            var tools = Group(canvas, "Left", 120, 960, "NewSheet", "Rubber", "Bucket", "Brush", "ColorPicker", "3D");
            var replay = Group(canvas, "TopRight", 1280, 960, "Previous", "Play", "Next");
            // Field names are built from the button names; for example, "3D" gives _3DButton and
            // "ColorPicker" gives _ColorPickerButton.
            foreach (var b in new[] { "NewSheet", "Rubber", "Bucket", "Brush", "ColorPicker", "3D" }) Set(top, "_" + b + "Button", tools[b]);
            Set(top, "_PlayButton", replay["Play"]);
            Set(top, "_NextButton", replay["Next"]);
            Set(top, "_PrevButton", replay["Previous"]);
            Set(top, "_CloseBtn", DrawingsScenes.UI<Button>(canvas, "Close", 1800, 960));
            Set(top, "_ColorPickerImage", tools["ColorPicker"].GetComponent<Image>());
            // Found by the group names given to Group above, which become the child objects'
            // names.
            Set(top, "_TopRightButtonsContainer", canvas.transform.Find("TopRight"));
            Set(top, "_TapAudioSource", audio);
            Set(top, "_CameraAnimator", page.GetType().GetField("_CameraAnimator", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(page));
            Set(top, "_PageAAnimator", sheetA.GetComponent<Animator>());
            Set(top, "_PageBAnimator", sheetB.GetComponent<Animator>());
            // The left tools group also serves as the top section root.
            Set(top, "_TopSectionRoot", canvas.transform.Find("Left").gameObject);
            Set(top, "_LeftGroup", canvas.transform.Find("Left").GetComponent<GridLayoutGroup>());
            Set(top, "_RightGroup", canvas.transform.Find("TopRight").GetComponent<GridLayoutGroup>());
            var middle = layers.AddComponent<MPMiddleLayerRenderer>();
            var gallery = DrawingsScenes.Child(canvas, "Gallery");
            Set(middle, "_PreviousDrawingButton", DrawingsScenes.UI<Button>(gallery, "Previous", 120, 540));
            Set(middle, "_NextDrawingButton", DrawingsScenes.UI<Button>(gallery, "Next", 1800, 540));
            Set(middle, "_TapAudioSource", audio);
            Set(middle, "_MiddleLayerRoot", gallery);
            // Read back from the top layer, so it is the same Animator the page holds.
            Set(middle, "_CameraAnimator", top.GetType().GetField("_CameraAnimator", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(top));
            PencilBox<MPPencil>(layers.AddComponent<MPPencilSetRenderer>(), canvas);
            var view = layers.AddComponent<MPMagicDrawingModeRenderer>();
            var container3D = new GameObject("Container3D");
            Set(view, "_Container3D", container3D);
            Set(view, "_ModelSpawnPivot", DrawingsScenes.Child(container3D, "Pivot"));
            var buttons3D = Group(canvas, "View3D", 1410, 120, "Back", "Talk", "Run", "Jump");
            // Back, Talk, Run and Jump become _BackButton, _TalkButton, _RunButton and
            // _JumpButton.
            foreach (var b in buttons3D) Set(view, "_" + b.Key + "Button", b.Value);
            // Each animator lives on its own child of Container3D, named without the underscore,
            // for example CameraAnimator.
            foreach (var f in new[] { "_CameraAnimator", "_ActionButtonsAnimator", "_ListeningPopupAnimator", "_Close3DAnimalViewButtonAnimator" })
                Set(view, f, DrawingsScenes.Child(container3D, f.Substring(1)).AddComponent<Animator>());
            Set(view, "_BGAudioSource", audio);
            // Activation order is the store, then the page renderer, then the layers, so the store
            // has woken before the page that waits on it.
            storeGO.SetActive(true);
            go.SetActive(true);
            layers.SetActive(true);
            // The same content's Creator colouring book (ContentManager.OpenCreator's "Creator Bundle").
            CreatorScenes.AddToScene();
            return container.transform;
        }

        /// <summary>The free paint scene: store and the sheet's painting renderer.</summary>
        public static FPPaintingRenderer Free()
        {
            // The store wakes inside Store, before any of the sheet's objects are made.
            Store<FPStore>(s => s.Settings = new FPSettings { StartColor = Color.blue });
            var go = new GameObject("Sheet");
            go.SetActive(false);
            go.AddComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("MK/Sheet"));
            var sheet = go.AddComponent<FPPaintingRenderer>();
            Set(sheet, "_PenMaterial", new Material(Shader.Find("MK/Pen")));
            Set(sheet, "_BrushTexture", Blank(8, 8, Color.white));
            // The render texture is 256x256, the same as the canvas size set next.
            Set(sheet, "_RenderTexture", new RenderTexture(256, 256, 0));
            Set(sheet, "_PaintCanvasSize", new Vector2(256, 256));
            var canvas = Canvas();
            var layers = new GameObject("Layers");
            layers.SetActive(false);
            var top = layers.AddComponent<FPTopLayerRenderer>();
            var left = Group(canvas, "Left", 120, 960, "NewSheet", "ColorPicker", "Pencil", "Rubber");
            var middle = Group(canvas, "Middle", 700, 960, "Previous", "Play", "Next");
            // NewSheet, ColorPicker, Pencil and Rubber become _NewSheetButton, _ColorPickerButton,
            // _PencilButton and _RubberButton.
            foreach (var b in left) Set(top, "_" + b.Key + "Button", b.Value);
            Set(top, "_PlayButton", middle["Play"]);
            Set(top, "_NextButton", middle["Next"]);
            Set(top, "_PrevButton", middle["Previous"]);
            Set(top, "_CloseBtn", DrawingsScenes.UI<Button>(canvas, "Close", 1800, 960));
            // The right container has no buttons, only a grid, so that _RightGroup has one to
            // hold.
            var right = DrawingsScenes.Child(canvas, "Right");
            right.AddComponent<GridLayoutGroup>();
            Set(top, "_LeftContainer", canvas.transform.Find("Left").gameObject);
            Set(top, "_MiddleContainer", canvas.transform.Find("Middle").gameObject);
            Set(top, "_RightContainer", right);
            Set(top, "_ColorPickerImage", left["ColorPicker"].GetComponent<Image>());
            Set(top, "_TapAudioSource", layers.AddComponent<AudioSource>());
            Set(top, "_LeftGroup", canvas.transform.Find("Left").GetComponent<GridLayoutGroup>());
            Set(top, "_MiddleGroup", canvas.transform.Find("Middle").GetComponent<GridLayoutGroup>());
            Set(top, "_RightGroup", right.GetComponent<GridLayoutGroup>());
            PencilBox<FPPencil>(layers.AddComponent<FPPencilSetRenderer>(), canvas);
            // IntroState's object is active at once, so the free painting's notifier gets updates
            // while the scene runs.
            Intro(ScriptableObject.CreateInstance<FPIntroAnimNotifier>());
            // The sheet is activated before the layers; the store is already active.
            go.SetActive(true);
            layers.SetActive(true);
            return sheet;
        }

        /// <summary>The photo scene: store, camera screen, the painting canvas and the photography renderer joining them.</summary>
        public static PPPaintingRenderer Photo()
        {
            Store<PPStore>(s => s.Settings = new PPSettings { BrushTexture = Blank(8, 8, Color.white), PaintCanvasSize = new Vector2(256, 256), StartColor = Color.green });
            // The camera screen is active from the start; only the photography renderer and the
            // layers wait.
            var screen = new GameObject("CameraScreen").AddComponent<MeshRenderer>();
            screen.sharedMaterial = new Material(Shader.Find("MK/Camera"));
            var canvas = new GameObject("Canvas");
            canvas.AddComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("MK/Canvas"));
            // The painter sits on the active Canvas object, which is also the object passed to the
            // photography renderer as its drawing container.
            var painter = canvas.AddComponent<PPPaintingRenderer>();
            Set(painter, "_PenMaterial", new Material(Shader.Find("MK/Pen")));
            Set(painter, "_RenderTextureMergeMat", new Material(Shader.Find("MK/Merge")));
            Set(painter, "_RenderTexture", new RenderTexture(256, 256, 0));
            var go = new GameObject("Photography");
            go.SetActive(false);
            var photo = go.AddComponent<PPPhotographyRenderer>();
            Set(photo, "_CameraScreen", screen);
            Set(photo, "_PaintingRenderer", painter);
            Set(photo, "_BrushPaintAudio", go.AddComponent<AudioSource>());
            Set(photo, "_DrawingContainer", canvas);
            Set(photo, "_SavedMessage", new GameObject("Saved").AddComponent<UnityEngine.UI.Text>());
            var ui = Canvas();
            var layers = new GameObject("Layers");
            layers.SetActive(false);
            var top = layers.AddComponent<PPTopLayerRenderer>();
            // The six buttons sit at x = 120, 250 and so on up to 770, and Screenshot becomes
            // _ScreenshotButton, as in the other scenes.
            var left = Group(ui, "Left", 120, 960, "Screenshot", "SwapCamera", "Reset", "ColorPicker", "Pencil", "Rubber");
            var middle = Group(ui, "Middle", 1000, 960, "Previous", "Play", "Next");
            foreach (var b in left) Set(top, "_" + b.Key + "Button", b.Value);
            Set(top, "_PlayButton", middle["Play"]);
            Set(top, "_NextButton", middle["Next"]);
            Set(top, "_PrevButton", middle["Previous"]);
            Set(top, "_CloseBtn", DrawingsScenes.UI<Button>(ui, "Close", 1800, 960));
            Set(top, "_ColorPickerImage", left["ColorPicker"].GetComponent<Image>());
            Set(top, "_TapAudioSource", layers.AddComponent<AudioSource>());
            Set(top, "_CameraAnimator", layers.AddComponent<Animator>());
            Set(top, "_LeftGroup", ui.transform.Find("Left").GetComponent<GridLayoutGroup>());
            Set(top, "_MiddleGroup", ui.transform.Find("Middle").GetComponent<GridLayoutGroup>());
            // The right group is created here, empty, only to give _RightGroup a grid.
            Set(top, "_RightGroup", DrawingsScenes.Child(ui, "Right").AddComponent<GridLayoutGroup>());
            PencilBox<PPPencil>(layers.AddComponent<PPPencilSetRenderer>(), ui);
            Intro(ScriptableObject.CreateInstance<PPIntroAnimNotifier>());
            // The photography renderer wakes before the layers.
            go.SetActive(true);
            layers.SetActive(true);
            return painter;
        }

        /// <summary>
        /// The room: the store, a camera and three spots in Index order (photo wall, easel, free drawings wall), each with
        /// its camera view ten units apart and a collider in front of it, and the wall's drawing frames by their spots.
        /// </summary>
        public static Camera KidsRoom()
        {
            // The room's store needs no settings.
            Store<KidsRoom_Store>(s => { });
            var room = new GameObject("Room");
            var camera = DrawingsScenes.Add<Camera>(room, "Camera");
            camera.tag = "MainCamera";
            var go = DrawingsScenes.Child(room, "Navigation");
            go.SetActive(false);
            var nav = go.AddComponent<KidsRoom_CameraNavigation>();
            nav.NavMethod = KidsRoom_CameraNavigation.NavigationMethod.Free;
            nav.CameraGO = camera.gameObject;
            // A straight line from (0,0) to (1,1), with slope 1 at both keys.
            nav.Curve = new AnimationCurve(new Keyframe(0, 0, 1, 1), new Keyframe(1, 1, 1, 1));
            nav.AudioSource = go.AddComponent<AudioSource>();
            nav.Objects = new List<KidsRoom_Object>();
            // Spot k gets areas[k], so the area order matches each spot's Index.
            var areas = new[] { KidsRoom_Area.CameraDraw, KidsRoom_Area.MagicPaint, KidsRoom_Area.FreeDraw };
            for (int k = 0; k < 3; k++)
            {
                var spot = DrawingsScenes.Add<KidsRoom_Object>(room, "Spot" + k);
                // Spot k stands at x = 10k, one unit down and five units in front of its view at x
                // = 10k, z = 0. For example, spot 2 is at (20, -1, 5) and view 2 at (20, 0, 0).
                spot.transform.position = new Vector3(10 * k, -1, 5);
                spot.Collider = spot.gameObject.AddComponent<BoxCollider>();
                spot.KidsRoomArea = areas[k];
                spot.Index = k;
                spot.CameraView = DrawingsScenes.Child(room, "View" + k);
                spot.CameraView.transform.position = new Vector3(10 * k, 0, 0);
                nav.Objects.Add(spot);
            }
            var wall = DrawingsScenes.Add<KidsRoom_DrawingsLoader>(room, "Wall");
            wall.DrawingMaterial = new Material(Shader.Find("MK/Wall"));
            // The free frames at x 19 and 21 flank spot 2 at x 20, and the photo frame at x 0 is
            // by spot 0.
            wall.FreeDrawings = new List<KidsRoom_Drawing> { Frame(wall, "Free1", new Vector3(19, 1, 5)), Frame(wall, "Free2", new Vector3(21, 1, 5)) };
            wall.PhotoDrawings = new List<KidsRoom_Drawing> { Frame(wall, "Photo1", new Vector3(0, 1, 5)) };
            Set(DrawingsScenes.Add<KidsRoom_TopLayerRenderer>(room, "TopLayer"), "_CloseBtn", DrawingsScenes.UI<Button>(DrawingsScenes.Canvas(room), "Close", 1800, 960));
            // Navigation wakes only now, after its spot list is full.
            go.SetActive(true);
            return camera;
        }

        /// <summary>A drawing's frame on the wall, hidden until the loader puts a drawing in it.</summary>
        static KidsRoom_Drawing Frame(Component wall, string name, Vector3 position)
        {
            var frame = DrawingsScenes.Child(wall.gameObject, name);
            frame.SetActive(false);
            frame.transform.position = position;
            // The collider and mesh renderer sit on the frame itself, and the renderer goes into
            // the drawing's Renderer field.
            frame.AddComponent<BoxCollider>();
            var drawing = frame.AddComponent<KidsRoom_Drawing>();
            drawing.Renderer = frame.AddComponent<MeshRenderer>();
            return drawing;
        }

        public static void Set(object o, string field, object value)
        {
            // Looks only for non-public instance fields. Public fields and private fields of base
            // classes are not found; GetField then returns null and SetValue throws a
            // NullReferenceException.
            o.GetType().GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(o, value);
        }

        /// <summary>The UI canvas and an orthographic main camera whose view is one unit high (the sheet's quad).</summary>
        static GameObject Canvas()
        {
            var root = new GameObject("UI");
            // Each call makes a fresh UI root with its own main camera and canvas.
            DrawingsScenes.MainCamera(root).orthographicSize = 0.5f;
            return DrawingsScenes.Canvas(root);
        }

        /// <summary>A group of buttons: each in its own slot, the group a grid.</summary>
        static Dictionary<string, Button> Group(GameObject canvas, string name, float x, float y, params string[] buttons)
        {
            // The group needs a RectTransform to sit on the canvas and carry the grid layout.
            var group = new GameObject(name, typeof(RectTransform));
            group.transform.SetParent(canvas.transform, false);
            group.AddComponent<GridLayoutGroup>();
            var result = new Dictionary<string, Button>();
            for (int k = 0; k < buttons.Length; k++)
                result[buttons[k]] = DrawingsScenes.UI<Button>(DrawingsScenes.Child(group, buttons[k] + "Slot"), buttons[k], x + 130 * k, y);
            return result;
        }

        /// <summary>The colour pencil box: its container (hidden), the pencil prefab, the colours and the box's buttons.</summary>
        static void PencilBox<TPencil>(MonoBehaviour box, GameObject canvas) where TPencil : MonoBehaviour
        {
            // The box's container starts hidden. The pencil template sits under an inactive
            // Prefabs child of the box's own object, so it never wakes.
            var container = DrawingsScenes.Child(canvas, "PencilBox");
            container.SetActive(false);
            var prefabs = DrawingsScenes.Child(box.gameObject, "Prefabs");
            prefabs.SetActive(false);
            var pencil = DrawingsScenes.UI<Image>(prefabs, "Pencil", 0, 0);
            // The pencil component's _Image field points at the Image on its own object.
            Set(pencil.gameObject.AddComponent<TPencil>(), "_Image", pencil);
            var pencils = new GameObject("Pencils", typeof(RectTransform));
            pencils.transform.SetParent(container.transform, false);
            pencils.transform.position = new Vector3(960, 540, 0);
            Set(box, "_Container", container);
            Set(box, "_PencilPrefab", pencil.GetComponent<TPencil>());
            Set(box, "_ColorSet", new List<Color> { Color.red, Color.blue, Color.yellow, Color.green });
            Set(box, "_PencilContainer", pencils.transform);
            Set(box, "_CloseButton", DrawingsScenes.UI<Button>(container, "Close", 1800, 800));
            // Boxes whose type declares no _ScrollRect stop here; the rest also get an animator,
            // page buttons, a scroll rect and an opening sound.
            if (box.GetType().GetField("_ScrollRect", BindingFlags.NonPublic | BindingFlags.Instance) == null) return;
            Set(box, "_Animator", container.AddComponent<Animator>());
            Set(box, "_NextButton", DrawingsScenes.UI<Button>(container, "Next", 1800, 540));
            Set(box, "_PrevButton", DrawingsScenes.UI<Button>(container, "Previous", 120, 540));
            Set(box, "_ScrollRect", container.AddComponent<ScrollRect>());
            // 44100 mono samples at 44100 Hz make one second of sound.
            Set(box, "_OpenBoxClip", AudioClip.Create("OpenBox", 44100, 1, 44100, false));
        }

        /// <summary>The intro's animator, its state holding the content's notifier.</summary>
        static void Intro(StateMachineBehaviour notifier)
        {
            // The intro object is active at once, with an Animator that IntroState hands to its
            // behaviour.
            var intro = new GameObject("Intro").AddComponent<IntroState>();
            intro.gameObject.AddComponent<Animator>();
            intro.Behaviour = notifier;
        }
    }

    /// <summary>
    /// The engine's part for an intro animation's state: it plays the state for its clip's length and hands its
    /// behaviour the state's progress each frame, as the animator does.
    /// </summary>
    public class IntroState : MonoBehaviour
    {
        /// <summary>
        /// This must be set before the first Update, which calls it.
        /// </summary>
        public StateMachineBehaviour Behaviour;
        /// <summary>
        /// The clip length in seconds.
        /// </summary>
        public float Length = 1f;
        float _Time;

        /// <summary>
        /// True once the time passes Length plus 0.1 s; for example, after 1.1 s for the default
        /// length of 1.
        /// </summary>
        public bool Done { get { return _Time > Length + 0.1f; } }

        void Update()
        {
            _Time += Time.deltaTime;
            // Updates continue until 0.1 s past the end, so the progress passed, _Time / Length,
            // runs a little past 1 (to 1.1 with Length 1). After that the behaviour gets no calls.
            if (_Time <= Length + 0.1f)
                Behaviour.OnStateUpdate(GetComponent<Animator>(), new AnimatorStateInfo(0, 0, _Time / Length, Length, 1f), 0);
        }
    }
}
