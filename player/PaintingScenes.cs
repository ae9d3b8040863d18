using System.Reflection;
using PriteVik;
using UnityEngine;
using UnityEngine.EventSystems;

namespace PeldaNorPlayer
{
    /// <summary>The painting contents' entry scenes, built as Unity would load them.</summary>
    public static class PaintingScenes
    {
        public const string MagicScene = "DrawingsMagic";

        public static void Register()
        {
            EngineHost.RegisterScene(MagicScene, () => Magic());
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
            return container.transform;
        }

        public static void Set(object o, string field, object value)
        {
            o.GetType().GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(o, value);
        }
    }
}
