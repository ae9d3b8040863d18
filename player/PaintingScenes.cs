using System.Collections.Generic;
using System.Reflection;
using CalraTra;
using MeldeRia;
using PriteVik;
using RenleRo;
using UnityEngine;
using UnityEngine.EventSystems;

namespace PeldaNorPlayer
{
    /// <summary>The painting contents' entry scenes, built as Unity would load them.</summary>
    public static class PaintingScenes
    {
        public const string MagicScene = "DrawingsMagic", FreeScene = "DrawingsFree", PhotoScene = "DrawingsPhoto", KidsRoomScene = "KidsRoom";

        public static void Register()
        {
            EngineHost.RegisterScene(MagicScene, () => Magic());
            EngineHost.RegisterScene(FreeScene, () => Free());
            EngineHost.RegisterScene(PhotoScene, () => Photo());
            EngineHost.RegisterScene(KidsRoomScene, () => KidsRoom());
        }

        /// <summary>Creates the store as the scene holds it: fields set before it wakes.</summary>
        static T Store<T>(System.Action<T> setUp) where T : MonoBehaviour
        {
            var go = new GameObject(typeof(T).Name);
            go.SetActive(false);
            var store = go.AddComponent<T>();
            setUp(store);
            go.SetActive(true);
            return store;
        }

        static Texture2D Blank(int w, int h, Color c)
        {
            var t = new Texture2D(w, h);
            var px = new Color[w * h];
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
            var page = PagePrefab();
            s.Gallery.Drawings.Add(new MPDrawing { PrefabName = "page_cat", Prefab = page });
            s.Gallery.Drawings.Add(new MPDrawing { PrefabName = "page_dog", Prefab = page });
            s.Gallery.Drawings.Add(new MPDrawing { PrefabName = "page_owl", StarsCost = 5, Prefab = page });
            s.Gallery.OnAfterDeserialize();
            return s;
        }

        /// <summary>A page prefab: a unit quad the pointer hits, its material and the painter.</summary>
        static GameObject PagePrefab()
        {
            var bundle = new GameObject("Bundle");
            bundle.SetActive(false);
            Object.DontDestroyOnLoad(bundle);
            var go = new GameObject("Page");
            go.transform.SetParent(bundle.transform);
            var mesh = new Mesh { vertices = new[] { new Vector3(-0.5f, -0.5f), new Vector3(0.5f, -0.5f), new Vector3(0.5f, 0.5f), new Vector3(-0.5f, 0.5f) } };
            go.AddComponent<MeshFilter>().sharedMesh = mesh;
            go.AddComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("MK/Page"));
            go.AddComponent<MPPaintingRenderer>().AreasTexture = Blank(16, 16, Color.white);
            return go;
        }

        static MPPaperSheetRenderer Sheet(string name)
        {
            var go = new GameObject(name);
            go.SetActive(false);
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
            new GameObject("EventSystem").AddComponent<EventSystem>();
            var storeGO = new GameObject("MPStore");
            storeGO.SetActive(false);
            storeGO.AddComponent<MPStore>().Settings = MagicSettings();
            var go = new GameObject("DrawingPage");
            go.SetActive(false);
            var page = go.AddComponent<MPDrawingPageRenderer>();
            var container = new GameObject("Container");
            var audio = go.AddComponent<AudioSource>();
            foreach (var f in new[] { "_BrushPaintAudio", "_BucketPaintAudio", "_AudioSource" }) Set(page, f, audio);
            Set(page, "_DrawingContainer", container);
            Set(page, "_Environment", new GameObject("Environment"));
            Set(page, "_SheetRendererA", Sheet("SheetA"));
            Set(page, "_SheetRendererB", Sheet("SheetB"));
            Set(page, "_CameraParentAnimator", go.AddComponent<Animator>());
            Set(page, "_CameraAnimator", new GameObject("Camera").AddComponent<Animator>());
            Set(page, "_ObjectsToHideDuringTransition", new GameObject[0]);
            Set(page, "_SavedMessage", new GameObject("Saved").AddComponent<UnityEngine.UI.Text>());
            storeGO.SetActive(true);
            go.SetActive(true);
            // The same content's Creator colouring book (ContentManager.OpenCreator's "Creator Bundle").
            CreatorScenes.AddTo();
            return container.transform;
        }

        /// <summary>The free paint scene: store and the sheet's painting renderer.</summary>
        public static FPPaintingRenderer Free()
        {
            Store<FPStore>(s => s.Settings = new FPSettings { StartColor = Color.blue });
            var go = new GameObject("Sheet");
            go.SetActive(false);
            go.AddComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("MK/Sheet"));
            var sheet = go.AddComponent<FPPaintingRenderer>();
            Set(sheet, "_PenMaterial", new Material(Shader.Find("MK/Pen")));
            Set(sheet, "_BrushTexture", Blank(8, 8, Color.white));
            Set(sheet, "_RenderTexture", new RenderTexture(256, 256, 0));
            Set(sheet, "_PaintCanvasSize", new Vector2(256, 256));
            go.SetActive(true);
            return sheet;
        }

        /// <summary>The photo scene: store, camera screen, the painting canvas and the photography renderer joining them.</summary>
        public static PPPaintingRenderer Photo()
        {
            Store<PPStore>(s => s.Settings = new PPSettings { BrushTexture = Blank(8, 8, Color.white), PaintCanvasSize = new Vector2(256, 256), StartColor = Color.green });
            new GameObject("EventSystem").AddComponent<EventSystem>();
            var screen = new GameObject("CameraScreen").AddComponent<MeshRenderer>();
            screen.sharedMaterial = new Material(Shader.Find("MK/Camera"));
            var canvas = new GameObject("Canvas");
            canvas.AddComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("MK/Canvas"));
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
            go.SetActive(true);
            return painter;
        }

        /// <summary>The room: the store, a camera and three spots in Index order, each with its camera view ten units apart.</summary>
        public static Camera KidsRoom()
        {
            Store<KidsRoom_Store>(s => { });
            var camera = new GameObject("Camera").AddComponent<Camera>();
            var go = new GameObject("Navigation");
            go.SetActive(false);
            var nav = go.AddComponent<KidsRoom_CameraNavigation>();
            nav.NavMethod = KidsRoom_CameraNavigation.NavigationMethod.Swipe;
            nav.CameraGO = camera.gameObject;
            nav.Curve = new AnimationCurve(new Keyframe(0, 0, 1, 1), new Keyframe(1, 1, 1, 1));
            nav.AudioSource = go.AddComponent<AudioSource>();
            nav.Objects = new List<KidsRoom_Object>();
            var areas = new[] { KidsRoom_Area.CameraDraw, KidsRoom_Area.MagicPaint, KidsRoom_Area.FreeDraw };
            for (int k = 0; k < 3; k++)
            {
                var spot = new GameObject("Spot" + k).AddComponent<KidsRoom_Object>();
                spot.KidsRoomArea = areas[k];
                spot.Index = k;
                spot.CameraView = new GameObject("View" + k);
                spot.CameraView.transform.position = new Vector3(10 * k, 0, 0);
                nav.Objects.Add(spot);
            }
            go.SetActive(true);
            return camera;
        }

        public static void Set(object o, string field, object value)
        {
            o.GetType().GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(o, value);
        }
    }
}
