/*
 * Runs the drawing scenes end to end inside a Unity run. Helpers build outlines as point arrays,
 * draw them into textures, and replay them as pointer strokes, one point per engine frame. A Host
 * wires the external-interface bridge so tests can see analytics, closes and saves, and a Recorder
 * observer collects store events. ADScene and PDScene wrap the two scene types: each builds its
 * host, activates the scene and registers the recorder before any input. Tests then step frames
 * through EngineHost and check named GameObjects, stroke colours, store events and host records;
 * tests that need OpenCV are skipped off x64.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using DorraFen;
using FluxUnity;
using MKExternal;
using PeldaNor;
using QuariRio;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
    public class DrawingsTests
    {
        /// <summary>
        /// A test that calls OpenCV: the served runtime (OpenCvSharp4.official.runtime.linux-x64) has
        /// native code for x64 only, so on another processor the test is skipped, saying so.
        /// </summary>
        public sealed class OpenCvFactAttribute : FactAttribute
        {
            /// <summary>
            /// xUnit builds the attribute when it discovers the test, so the check runs then;
            /// setting Skip makes the runner report the test as skipped with this text.
            /// </summary>
            public OpenCvFactAttribute()
            {
                var cpu = System.Runtime.InteropServices.RuntimeInformation.ProcessArchitecture;
                // ProcessArchitecture is the running process's; on Arm64, for example, the message
                // ends "linux-arm64".
                if (cpu != System.Runtime.InteropServices.Architecture.X64)
                    Skip = "OpenCV: the served OpenCvSharp4 runtime has no native build for linux-" + cpu.ToString().ToLowerInvariant();
            }
        }

        /// <summary>
        /// The sheets are given these colours for good, near and bad matches and for the finished
        /// figure; tests compare each stroke's startColor against them.
        /// </summary>
        static readonly Color Good = Color.green, Near = Color.yellow, Bad = Color.red, Final = Color.black;

        #region Pictures
        /// <summary>Points round a regular polygon, the first vertex at the given angle; with many sides a circle.</summary>
        static Vector2[] Polygon(Vector2 c, float r, int sides, float degrees = 90f)
        {
            // Vertex i sits at degrees + 360·i/sides, turning counter-clockwise. With sides 3 and
            // the default 90 the angles are 90, 210 and 330, so the triangle has a point at the
            // top (y up); the hexagon test passes 0 to put a vertex on the right.
            return Enumerable.Range(0, sides).Select(i => c + r * Dir(degrees + 360f * i / sides)).ToArray();
        }

        static Vector2[] Star(Vector2 c, float rOut, float rIn)
        {
            // Ten points 36° apart from the top, even indices on the outer radius and odd on the
            // inner, so five tips.
            return Enumerable.Range(0, 10).Select(i => c + (i % 2 == 0 ? rOut : rIn) * Dir(90f + 36f * i)).ToArray();
        }

        static Vector2[] Box(Vector2 c, float w, float h)
        {
            // w and h are full width and height, halved about c; the corners run bottom-left,
            // bottom-right, top-right, top-left with y up.
            return new[] { c + new Vector2(-w, -h) / 2, c + new Vector2(w, -h) / 2, c + new Vector2(w, h) / 2, c + new Vector2(-w, h) / 2 };
        }

        /// <summary>
        /// Mathf.Cos and Sin take radians, hence Deg2Rad.
        /// </summary>
        static Vector2 Dir(float degrees) { return new Vector2(Mathf.Cos(degrees * Mathf.Deg2Rad), Mathf.Sin(degrees * Mathf.Deg2Rad)); }

        /// <summary>The closed outline walked as a pointer would: the corners and points between them, back to the start.</summary>
        static List<Vector2> Walk(Vector2[] outline, int perEdge = 4)
        {
            // Each edge gives perEdge points at fractions 0, 1/perEdge and so on, excluding its
            // end vertex. The extra pass at i == Length adds only its k = 0 point, the first
            // vertex, which closes the loop. A square with perEdge 4 gives 4·4 + 1 = 17 points.
            var walk = new List<Vector2>();
            for (int i = 0; i <= outline.Length; i++)
                for (int k = 0; k < (i == outline.Length ? 1 : perEdge); k++)
                    walk.Add(Vector2.Lerp(outline[i % outline.Length], outline[(i + 1) % outline.Length], (float)k / perEdge));
            return walk;
        }

        /// <summary>A picture of the outline in ink on the background, lines the given pixels thick.</summary>
        static Texture2D Picture(int w, int h, Vector2[] outline, Color32 ink, Color32 background, int thickness = 5)
        {
            var tex = new Texture2D(w, h);
            // Every pixel starts as background; the index y·w + x is row-major from the bottom
            // row, the order SetPixels32 takes.
            var pixels = Enumerable.Repeat(background, w * h).ToArray();
            for (int i = 0; i < outline.Length; i++)
            {
                Vector2 a = outline[i], b = outline[(i + 1) % outline.Length];
                // Twice the edge length plus one keeps samples at most half a pixel apart. A
                // 100-pixel edge gives 201 steps, or 202 samples because s runs from 0 to steps
                // inclusive.
                int steps = Mathf.CeilToInt(Vector2.Distance(a, b) * 2) + 1;
                for (int s = 0; s <= steps; s++)
                {
                    Vector2 p = Vector2.Lerp(a, b, (float)s / steps);
                    // A square brush reaching thickness/2 each side. Integer division makes 5 give
                    // 2, so a 5×5 block. Points are truncated to ints, and pixels outside the
                    // texture are skipped.
                    for (int y = (int)p.y - thickness / 2; y <= (int)p.y + thickness / 2; y++)
                        for (int x = (int)p.x - thickness / 2; x <= (int)p.x + thickness / 2; x++)
                            if (x >= 0 && y >= 0 && x < w && y < h) pixels[y * w + x] = ink;
                }
            }
            // Apply uploads the pixels; Draw blits this texture on the GPU, so this texture needs
            // it before the blit.
            tex.SetPixels32(pixels);
            tex.Apply();
            return tex;
        }

        /// <summary>A step's reference picture: the outline opaque on a transparent sheet.</summary>
        static Texture2D StepPicture(Vector2[] outline) { return Picture(200, 200, outline, new Color32(0, 0, 0, 255), new Color32(0, 0, 0, 0)); }
        #endregion

        #region Scene helpers
        /// <summary>
        /// Set and Get reach instance fields by name, including non-public ones the components keep
        /// to themselves.
        /// </summary>
        static void Set(object target, string field, object value) { Field(target, field).SetValue(target, value); }

        static T Get<T>(object target, string field) { return (T)Field(target, field).GetValue(target); }

        static FieldInfo Field(object target, string name)
        {
            // GetField with NonPublic does not return private fields declared on a base class, so
            // each type up the chain is asked in turn.
            for (var t = target.GetType(); t != null; t = t.BaseType)
            {
                var f = t.GetField(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                if (f != null) return f;
            }
            // A field missing from the whole chain fails the test with the type and field name.
            throw new MissingFieldException(target.GetType().Name, name);
        }

        static GameObject Child(GameObject parent, string name)
        {
            var go = new GameObject(name);
            go.transform.SetParent(parent.transform);
            return go;
        }

        /// <summary>Records every event a store emits.</summary>
        class Recorder : IFluxStoreObserver
        {
            public readonly List<IFluxEvent> Events = new List<IFluxEvent>();
            /// <summary>
            /// The store calls Refresh for each event it emits; null is dropped so the list holds
            /// only events that OfType and Contains can test.
            /// </summary>
            public void Refresh(IFluxEvent e) { if (e != null) Events.Add(e); }
        }

        /// <summary>The host's side: the tester bridge, recording analytics, closes and drawing saves.</summary>
        class Host
        {
            /// <summary>
            /// Entries read "category/action/label", the form later matched against "Animated
            /// Drawings/Drawing Completed/Snowman".
            /// </summary>
            public readonly List<string> Analytics = new List<string>();
            public readonly List<string> Saved = new List<string>();
            /// <summary>
            /// Counts close requests; tests expect exactly one per Close tap.
            /// </summary>
            public int Closed;

            public Host(Dictionary<string, GameObject> resources = null)
            {
                // The tester is initialised first, and the bridge delegates are assigned after it,
                // so the recorders below are the last values set.
                MKInterfaceTester.Instance.Initialize();
                var bridge = MKExternalInterface.Instance;
                bridge.TrackAnalyticsEvent = (category, action, label, value) => Analytics.Add(category + "/" + action + "/" + label);
                bridge.CloseExternalApp = () => Closed++;
                bridge.SaveDrawing = (category, path, token) => Saved.Add(path);
                // Unknown names, or a host built without resources, make LoadResource return null.
                bridge.LoadResource = name => resources != null && resources.ContainsKey(name) ? resources[name] : null;
            }
        }

        /// <summary>
        /// Draws a stroke with the pointer, one point a frame. The pointer body follows the finger
        /// (the joint's work) and, before the finger lifts, the print camera's picture of the stroke
        /// is put into its texture, as the render would.
        /// </summary>
        static void Draw(Camera main, Camera print, List<Vector2> points)
        {
            // The stroke is drawn as black on white at screen size and blitted into the print
            // camera's target before any frame runs, so the picture is already there when the
            // finger lifts.
            Graphics.Blit(Picture(Screen.width, Screen.height, points.ToArray(), new Color32(0, 0, 0, 255), new Color32(255, 255, 255, 255)), print.targetTexture);
            for (int i = 0; i < points.Count; i++)
            {
                // The pointer moves to each point before the frame steps. The button goes down
                // only on the first point, so the press starts at the stroke's beginning.
                Input.mousePosition = points[i];
                if (i == 0) Input.SetMouseButton(0, true);
                EngineHost.Step();
            }
            // The release needs one more frame for the scene to see the button go up and finish
            // the stroke.
            Input.SetMouseButton(0, false);
            EngineHost.Step();
        }
        #endregion

        #region Animated drawings scene
        /// <summary>
        /// Wraps the animated scene for tests. Construction builds the sheets and host, activates
        /// the scene and only then registers the event recorder.
        /// </summary>
        class ADScene : PeldaNorPlayer.AnimatedDrawingsScene
        {
            public readonly Recorder Events = new Recorder();
            public readonly Host Host;

            /// <summary>The scene with the named sheet prefabs, which the host hands out as resources.</summary>
            public ADScene(params GameObject[] sheets) : this(s => sheets) { }

            public ADScene(Func<ADScene, GameObject[]> sheets)
            {
                // The sheet builders are instance methods that use the scene's stroke prefabs, so
                // they are called with this; AddSheets returns the name-to-prefab map the host
                // serves through LoadResource. The host is built before Activate runs.
                Host = new Host(AddSheets(sheets(this)));
                Activate();
                // Events emitted during Activate, before this registration, do not reach the
                // recorder.
                Store.RegisterObserver(Events);
            }

            public void Draw(List<Vector2> points) { DrawingsTests.Draw(Main, Print, points); }

            /// <summary>A sheet of steps, each a reference picture matched by distance.</summary>
            public GameObject StepSheet(string name, StepByStepType type, params (string name, Vector2[] outline)[] steps)
            {
                var go = new GameObject(name);
                // A step-by-step sheet: strokes use the plain Stroke prefab and are scored against
                // the steps' pictures.
                var sheet = go.AddComponent<ADDrawStepByStep>();
                sheet.Name = name;
                sheet.Type = type;
                sheet.DrawObjectPrefab = Stroke;
                sheet.LineWidth = 0.1f;
                sheet.HelperPosition = HelperPositions.Center;
                // The final picture is the first step's outline, so at least one step is needed;
                // with none, steps[0] throws.
                sheet.Final = StepPicture(steps[0].outline);
                sheet.GoodMatchColor = Good;
                sheet.NearGoodMatchColor = Near;
                sheet.BadMatchColor = Bad;
                sheet.FinalColor = Final;
                // Each step gets an empty DrawnSteps list and has its non-public name and texture
                // set by reflection.
                sheet._AdSteps = steps.Select(s =>
                {
                    var step = new ADStep { DrawnSteps = new List<LineRenderer>() };
                    Set(step, "name", s.name);
                    Set(step, "texture", StepPicture(s.outline));
                    return step;
                }).ToArray();
                return go;
            }

            /// <summary>A free sheet: each stroke is classified as a shape.</summary>
            public GameObject FreeSheet(string name)
            {
                var go = new GameObject(name);
                var sheet = go.AddComponent<ADSheet>();
                // A free sheet uses the ClassifiedStroke prefab, so each stroke goes to
                // classification instead of step scoring.
                sheet.DrawObjectPrefab = ClassifiedStroke;
                sheet.LineWidth = 0.1f;
                return go;
            }

            /// <summary>
            /// The cast throws on a free sheet; use it only with step sheets.
            /// </summary>
            public ADDrawStepByStep Sheet { get { return (ADDrawStepByStep)Holder.CurrentSheet; } }

            /// <summary>Runs the frames until the sheet is loaded and its step contours are computed.</summary>
            public void Ready()
            {
                // Waits up to 200 frames. RunUntil returns false on timeout, so the assert fails
                // when processing does not finish in time.
                Assert.True(EngineHost.RunUntil(() => Holder.CurrentSheet != null && Holder.CurrentSheet.HasBeenProcessed(), 200));
            }
        }

        #region Physics drawings scene
        /// <summary>
        /// Wraps the physics scene; the Host field initialiser runs before the constructor body, so
        /// the bridge is set before Activate.
        /// </summary>
        class PDScene : PeldaNorPlayer.PhysicsDrawingsScene
        {
            public readonly Recorder Events = new Recorder();
            public readonly Host Host = new Host();

            public PDScene()
            {
                Activate();
                Store.RegisterObserver(Events);
            }

            public void Draw(List<Vector2> points) { DrawingsTests.Draw(Main, Print, points); }

            /// <summary>A short line, too short to be classified: it stays a line with its own collider.</summary>
            public GameObject Line(Vector2 from)
            {
                // Five points 30 pixels apart make a 120-pixel horizontal stroke. Two frames let
                // the scene add it, and the newest shape is the last child of Shapes.
                Draw(Enumerable.Range(0, 5).Select(i => from + new Vector2(30 * i, 0)).ToList());
                EngineHost.Run(2);
                return Shapes.GetChild(Shapes.childCount - 1).gameObject;
            }

            /// <summary>Two lines, the upper drawn first: it falls faster and reaches the lower one.</summary>
            public (GameObject, GameObject) Falling()
            {
                // a is built before the tuple, so the upper line is drawn first and is the first
                // in the pair.
                var a = Line(new Vector2(200, 800));
                return (a, Line(new Vector2(200, 200)));
            }
        }
        #endregion

        static readonly Vector2 Centre = new Vector2(960, 540);
        /// <summary>
        /// Each property builds a new array per read. The step outlines are centred at (100,100) to
        /// sit inside the 200×200 step picture.
        /// </summary>
        static Vector2[] StepCircle { get { return Polygon(new Vector2(100, 100), 80, 48); } }
        static Vector2[] StepSquare { get { return Box(new Vector2(100, 100), 150, 150); } }
        static Vector2[] StepTriangle { get { return Polygon(new Vector2(100, 100), 85, 3); } }
        #endregion

        /// <summary>The content's resources bundle beside its bundle, holding these prefabs.</summary>
        public static void ResourcesBundle(string bundle, params string[] prefabs)
        {
            // The folder path is persistentDataPath/StreamingAssets/ followed by the bundle folder
            // and the platform name; it is created before the archive is written.
            string folder = System.IO.Path.Combine(Application.persistentDataPath, "StreamingAssets", MKConstants.AssetBundlesFolder, AssetBundles.Utility.GetPlatformName());
            System.IO.Directory.CreateDirectory(folder);
            // The archive is named bundle + "_resources" and holds an empty entry per prefab; only
            // the entry names are written.
            using (var zip = System.IO.Compression.ZipFile.Open(System.IO.Path.Combine(folder, bundle + "_resources"), System.IO.Compression.ZipArchiveMode.Create))
                foreach (var prefab in prefabs) zip.CreateEntry(prefab + ".prefab");
        }

        [Fact]
        public void AnimatedOpensWithTheBundlesSheetsTurnsThemAndClosesToTheHub()
        {
            UnityMain.Run(() =>
            {
                // The resources bundle is written before Open, so it is in place when the content
                // opens.
                ResourcesBundle("drawingsanimated", PeldaNorPlayer.DrawingsScenes.SheetNames);
                ContentFromHub.Open(ContentType.DrawingsAnimated, 12, "drawingsanimated", PeldaNorPlayer.DrawingsScenes.AnimatedScene, PeldaNorPlayer.DrawingsScenes.Register);
                var holder = UnityEngine.Object.FindObjectOfType<ADSheetHolder>();
                // Up to 10 frames for the holder's first sheet; instantiated prefabs carry Unity's
                // "(Clone)" suffix, hence the names checked.
                Assert.True(EngineHost.RunUntil(() => holder.CurrentSheet != null, 10));
                Assert.Equal("Shapes(Clone)", holder.CurrentSheet.name);
                PeldaNorPlayer.UserInput.Tap("Canvas/Next");
                Assert.Equal("Snowman(Clone)", holder.CurrentSheet.name);
                PeldaNorPlayer.UserInput.Tap("Canvas/Previous");
                PeldaNorPlayer.UserInput.Tap("Canvas/Previous");
                Assert.Equal("Snowman(Clone)", holder.CurrentSheet.name);
                // No stroke was drawn, so no Drawing0 object exists.
                Assert.Null(GameObject.Find("Drawing0"));

                PeldaNorPlayer.UserInput.Tap("Canvas/Close");
                // Close returns to the hub scene, and the animated store instance no longer
                // exists.
                Assert.Equal(PeldaNorPlayer.StartScenes.HubScene, UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
                Assert.False(ADStore.InstanceExists);
            });
        }

        [Fact]
        public void PhysicsTheHubOpensTheDrawingSceneWithItsStore()
        {
            UnityMain.Run(() =>
            {
                ContentFromHub.Open(ContentType.DrawingsPhysics, 13, "drawingsphysics", PeldaNorPlayer.DrawingsScenes.PhysicsScene, PeldaNorPlayer.DrawingsScenes.Register);
                Assert.True(PDStore.InstanceExists);
                // The store's save path comes from the active content's directory.
                Assert.Equal(AppNavigationStore.Instance.ActiveContent.DirPath, PDStore.Instance.AppContextData.ContentSavePath);
            });
        }

        [OpenCvFact]
        public void DrawnOutlinesAreRecognisedAsTheirShapes()
        {
            UnityMain.Run(() =>
            {
                // The scene has only a free sheet, so strokes are classified, not scored against
                // steps.
                var scene = new ADScene(s => new[] { s.FreeSheet("Free") });
                EngineHost.RunUntil(() => scene.Holder.CurrentSheet != null, 10);
                var outlines = new Dictionary<string, Vector2[]>
                {
                    { "Circle", Polygon(Centre, 150, 64) },
                    { "Triangle", Polygon(Centre, 160, 3) },
                    { "Square", Box(Centre, 260, 260) },
                    { "Rectangle", Box(Centre, 400, 180) },
                    { "Pentagon", Polygon(Centre, 160, 5) },
                    { "Hexagon", Polygon(Centre, 160, 6, 0) },
                    { "Star", Star(Centre, 200, 80) },
                };
                foreach (var outline in outlines)
                {
                    // Each outline is drawn full-screen as black on white, the same form the print
                    // camera gets, and passed by ref to the store's classifier.
                    var mat = OpenCvSharp.Unity.TextureToMat(Picture(Screen.width, Screen.height, outline.Value, new Color32(0, 0, 0, 255), new Color32(255, 255, 255, 255)));
                    var shape = scene.Store.Classify(ref mat);
                    Assert.True(shape.IsRecognized, outline.Key);
                    // The expected name is the dictionary key, so each key must equal the shape's
                    // ToString text.
                    Assert.Equal(outline.Key, shape.ToString());
                }

                // A stroke drawn on the free sheet becomes a coloured, draggable shape with a collider.
                scene.Draw(Walk(Star(Centre, 200, 80)));
                // Three frames let the stroke turn into a shape before its parts are checked.
                EngineHost.Run(3);
                var stroke = GameObject.Find("Drawing0");
                Assert.NotNull(stroke.transform.Find("Shape").GetComponent<PolygonCollider2D>());
                Assert.NotNull(stroke.GetComponent<ADDraggableObject>());
                // After the change the stroke has no LineRenderer left; the collider sits on its
                // "Shape" child.
                Assert.Null(stroke.GetComponent<LineRenderer>());
                Assert.Contains(scene.Events.Events, e => e is ADPlayAudioShot shot && shot.Type == ADAudioType.Transformation);
            });
        }

        [OpenCvFact]
        public void StepByStepStrokesAreColouredByTheirMatchAndTheDoneStepsAssembleTheFigure()
        {
            UnityMain.Run(() =>
            {
                var scene = new ADScene(s => new[] { s.StepSheet("Snowman", StepByStepType.StepByStep, ("Head", StepCircle), ("Belly", StepCircle), ("Body", StepSquare), ("Hat", StepTriangle)) });
                scene.Ready();
                var sheet = scene.Sheet;
                // The step sprites are non-public; step 0's sprite is the one the centre helper
                // shows first.
                var stepImages = Get<Sprite[]>(sheet, "_steps");
                Assert.Same(stepImages[0], scene.Holder.CenterStepImage.sprite);

                // Each stroke is scored against its step: a circle matches the head, a hexagon
                // comes near the belly, a triangle is no body; the helper moves on each time.
                var outlines = new[] { Polygon(Centre, 150, 48), Polygon(Centre, 150, 6), Polygon(Centre, 160, 3) };
                var colours = new[] { Good, Near, Bad };
                var strokes = new List<LineRenderer>();
                // Stroke i is scored against step i: a 48-gon against Head gets Good, a hexagon
                // against Belly Near, a triangle against Body Bad. After each stroke the helper
                // shows step i + 1's sprite, and the sheet is not done yet.
                for (int i = 0; i < outlines.Length; i++)
                {
                    scene.Draw(Walk(outlines[i]));
                    // Strokes are named "Drawing" plus their count from 0, so stroke i is
                    // Drawing{i}.
                    strokes.Add(GameObject.Find("Drawing" + i).GetComponent<LineRenderer>());
                    Assert.Equal(colours[i], strokes[i].startColor);
                    Assert.Same(stepImages[i + 1], scene.Holder.CenterStepImage.sprite);
                    Assert.False(sheet.IsDone);
                }

                // The last step assembles the figure: every stroke under it, named by its step.
                scene.Draw(Walk(Polygon(Centre, 160, 3)));
                Assert.True(sheet.IsDone);
                Assert.All(strokes, s => Assert.Equal(Final, s.startColor));
                var complete = scene.Events.Events.OfType<ADDrawingComplete>().Single();
                Assert.Equal("Snowman", complete.DrawingName);
                var figure = sheet.transform.Find("Snowman");
                // The figure's children follow step order, and the strokes are reparented under
                // it.
                Assert.Equal(new[] { "Head", "Belly", "Body", "Hat" }, figure.Cast<Transform>().Select(t => t.name).ToArray());
                Assert.Same(figure, strokes[0].transform.parent);
                // The music volume is checked as lowered on completion, and the drawing object is
                // turned off.
                Assert.Equal(0.025f, scene.Music.volume);
                Assert.Contains("Animated Drawings/Drawing Completed/Snowman", scene.Host.Analytics);
                Assert.False(scene.Drawing.gameObject.activeSelf);
            });
        }

        [OpenCvFact]
        public void PhysicsStrokesBecomeBodiesAfterTheIntroAndSameColouredShapesExplodeOnTouch()
        {
            UnityMain.Run(() =>
            {
                var scene = new PDScene();
                // While the background animation plays, a press draws nothing, even held past its end.
                var errors = UnityMain.Exceptions(() =>
                {
                    Input.SetMouseButton(0, true);
                    EngineHost.Step();
                    Input.mousePosition = new Vector2(300, 300);
                    EngineHost.Step();
                    Input.SetMouseButton(0, false);
                    EngineHost.Step();
                });
                Assert.Empty(errors);
                // CloneNumber staying 0 means no stroke object was made.
                Assert.Equal(0, scene.Drawing.CloneNumber);
                Assert.Contains(scene.Events.Events, e => e is PDBackgroundAnimFinished);

                // After it, a drawn circle becomes a dynamic body carrying the recognised shape.
                scene.Draw(Walk(Polygon(Centre, 150, 48)));
                // Three frames let the stroke turn into a body before it is checked.
                EngineHost.Run(3);
                // The circle is the first and only child of Shapes at this point.
                var circle = scene.Shapes.GetChild(0);
                Assert.Equal(RigidbodyType2D.Dynamic, circle.GetComponent<Rigidbody2D>().bodyType);
                Assert.NotNull(circle.Find("Shape").GetComponent<PolygonCollider2D>());
                Assert.NotNull(circle.GetComponent<PDDraggableObject>());
                Assert.Contains(scene.Events.Events, e => e is PDShapeCreated);
                Assert.Contains("Physics Drawings/Drawn Shape/Circle", scene.Host.Analytics);

                // Two drawings of one colour touching explode and are both destroyed.
                var (a, b) = scene.Falling();
                // Copying a's colour to b gives the pair one colour, the condition for the
                // explosion.
                b.GetComponent<PDShapeCollisionDetector>().Color = a.GetComponent<PDShapeCollisionDetector>().Color;
                // Destroyed Unity objects compare equal to null, so this waits up to 300 frames
                // for both to be removed.
                Assert.True(EngineHost.RunUntil(() => a == null && b == null, 300));
                Assert.NotNull(GameObject.Find("Explosion(Clone)"));
                Assert.Contains(scene.Events.Events, e => e is PDPlayAudioShot shot && shot.Type == PDAudioType.Explosion);
                // The explosion pushes for a tenth of a second, then is gone with its collider.
                Assert.True(EngineHost.RunUntil(() => GameObject.Find("Explosion(Clone)") == null, 30));
                // Only the circle remains under Shapes.
                Assert.Equal(1, scene.Shapes.childCount);
            });
        }

        [OpenCvFact]
        public void ResetClearsTheSheetAndCloseLeavesThroughTheHostSavingNothing()
        {
            UnityMain.Run(() =>
            {
                var scene = new ADScene(s => new[] { s.StepSheet("Snowman", StepByStepType.StepByStep, ("Head", StepCircle), ("Body", StepSquare)) });
                scene.Ready();
                scene.Draw(Walk(Polygon(Centre, 150, 48)));
                var stroke = GameObject.Find("Drawing0");
                // After a stroke the helper no longer shows step 0's sprite.
                Assert.NotSame(Get<Sprite[]>(scene.Sheet, "_steps")[0], scene.Holder.CenterStepImage.sprite);

                PeldaNorPlayer.UserInput.Tap("Canvas/Reset");
                // Destroyed objects compare equal to null, so the reset stroke is gone.
                Assert.True(stroke == null);
                Assert.Contains(scene.Events.Events, e => e is ADReset);
                Assert.Same(Get<Sprite[]>(scene.Sheet, "_steps")[0], scene.Holder.CenterStepImage.sprite);

                // The path is read before Close, because the store no longer exists afterwards.
                var savePath = scene.Store.AppContextData.ContentSavePath;
                PeldaNorPlayer.UserInput.Tap("Canvas/Close");
                Assert.Equal(1, scene.Host.Closed);
                Assert.False(ADStore.InstanceExists);
                Assert.Empty(scene.Host.Saved);
                // The save folder must be missing or hold no files in any subfolder.
                Assert.False(System.IO.Directory.Exists(savePath) && System.IO.Directory.EnumerateFiles(savePath, "*", System.IO.SearchOption.AllDirectories).Any());
            });
        }

        [OpenCvFact]
        public void LimitedStepsGiveEachStrokeTheStepItMatchesBestWhateverTheOrderAndCloseLeavesTheFinishedSheet()
        {
            UnityMain.Run(() =>
            {
                var scene = new ADScene(s => new[] { s.StepSheet("Snowman", StepByStepType.LimitedSteps, ("Head", StepCircle), ("Body", StepSquare)) });
                scene.Ready();
                // The square is drawn first though Head is step 0; in limited mode it still goes
                // to Body.
                scene.Draw(Walk(Box(Centre, 300, 300)));
                var square = GameObject.Find("Drawing0");
                Assert.False(scene.Sheet.IsDone);
                scene.Draw(Walk(Polygon(Centre, 150, 48)));

                Assert.True(scene.Sheet.IsDone);
                var figure = scene.Sheet.transform.Find("Snowman");
                // The figure's Body child is the square stroke's own transform, not a copy.
                Assert.Same(square.transform, figure.Find("Body"));
                Assert.NotSame(square.transform, figure.Find("Head"));
                Assert.Single(scene.Events.Events.OfType<ADDrawingComplete>());

                // Close turns the finished sheet's drawing manager on again; the release that clicked it is no stroke.
                var errors = UnityMain.Exceptions(() => PeldaNorPlayer.UserInput.Tap("Canvas/Close"));
                Assert.Equal(1, scene.Host.Closed);
                Assert.Empty(errors);
            });
        }

        [OpenCvFact]
        public void UnlimitedStepsWaitForDoneThenJoinEachStrokeToTheNearestStep()
        {
            UnityMain.Run(() =>
            {
                // Maps sheet coordinates to the screen: (100,100) goes to Centre and distances
                // triple. The head's centre (100,150) lands at Centre + (0,150) with radius 105;
                // the body's 80-pixel box becomes 240 pixels at Centre + (0,−120). The local name
                // hides UnityEngine.Screen inside this lambda.
                Vector2 Screen(Vector2 p) { return Centre + 3 * (p - new Vector2(100, 100)); }
                var head = Polygon(new Vector2(100, 150), 35, 48);
                var body = Box(new Vector2(100, 60), 80, 80);
                var scene = new ADScene(s => new[] { s.StepSheet("Snowman", StepByStepType.UnlimitedSteps, ("Head", head), ("Body", body)) });
                scene.Ready();
                // Unlimited mode shows the Done button once the sheet is ready.
                Assert.True(scene.Holder.DoneButton.gameObject.activeSelf);

                scene.Draw(Walk(body.Select(Screen).ToArray()));
                var bodyStroke = GameObject.Find("Drawing0");
                scene.Draw(Walk(head.Select(Screen).ToArray()));
                var headStroke = GameObject.Find("Drawing1");
                // Three more frames pass, and still nothing completes, because this mode waits for
                // Done.
                EngineHost.Run(3);
                Assert.False(scene.Sheet.IsDone);
                Assert.Empty(scene.Events.Events.OfType<ADDrawingComplete>());

                PeldaNorPlayer.UserInput.Tap("Canvas/Done");
                Assert.False(scene.Holder.DoneButton.gameObject.activeSelf);
                Assert.True(scene.Sheet.IsDone);
                // After Done each stroke is renamed after the step it was joined to.
                Assert.Equal(new[] { "Head", "Body" }, new[] { headStroke.name, bodyStroke.name });
                Assert.Single(scene.Events.Events.OfType<ADDrawingComplete>());
            });
        }

        [OpenCvFact]
        public void MatchShapesAndHausdorffScoreAGoodStrokeAboveAPoorOne()
        {
            UnityMain.Run(() =>
            {
                ADFreezeMoving.Freeze = false;
                OpenCvSharp.Point[] Contour(Vector2[] outline)
                {
                    // Each outline is drawn at 600×600, black on white, and its contour is taken
                    // from that picture.
                    var mat = OpenCvSharp.Unity.TextureToMat(Picture(600, 600, outline, new Color32(0, 0, 0, 255), new Color32(255, 255, 255, 255)));
                    ADShapeEvaluator.RetrieveContour(ref mat, out var contour);
                    return contour;
                }
                var good = Contour(Polygon(new Vector2(300, 300), 200, 48));
                var poor = Contour(Polygon(new Vector2(300, 300), 200, 3));
                foreach (var algorithm in new[] { ADStep.MatchAlgorythm.MatchShapes, ADStep.MatchAlgorythm.Distance })
                {
                    // A fresh step for each algorithm, with its non-public texture and algorythm
                    // fields set by reflection.
                    var step = new ADStep();
                    Set(step, "texture", StepPicture(StepCircle));
                    Set(step, "algorythm", algorithm);
                    // ComputeContour is an enumerator; draining it with MoveNext runs it to the
                    // end within this frame, with no engine steps.
                    var compute = step.ComputeContour();
                    while (compute.MoveNext()) { }
                    float goodScore = step.Classify(ref good, true, out _), poorScore = step.Classify(ref poor, true, out _);
                    // The 48-gon must score above 50 and the triangle below it, for each algorithm
                    // in turn.
                    Assert.True(goodScore > 50 && poorScore < goodScore, algorithm + ": " + goodScore + " / " + poorScore);
                }
            });
        }

        [Fact]
        public void ASheetOutsideTheListIsRefused()
        {
            UnityMain.Run(() =>
            {
                // The scene holds one sheet, so only index 0 is valid.
                var scene = new ADScene(s => new[] { s.FreeSheet("Free") });
                EngineHost.RunUntil(() => scene.Holder.CurrentSheet != null, 10);
                // Both index 1 and index −1 must throw ArgumentOutOfRangeException.
                Assert.Throws<ArgumentOutOfRangeException>(() => scene.Holder.LoadSheet(1));
                Assert.Throws<ArgumentOutOfRangeException>(() => scene.Holder.LoadSheet(-1));
            });
        }

        [Fact]
        public void PhysicsClicksAndPressesOnBlockedObjectsMakeNoBodyAndDifferentColoursDoNotExplode()
        {
            UnityMain.Run(() =>
            {
                var scene = new PDScene();
                // Three frames pass before the first stroke.
                EngineHost.Run(3);

                // A press on the ground draws nothing.
                scene.Draw(Walk(Polygon(new Vector2(960, 40), 30, 8)));
                Assert.Equal(0, scene.Drawing.CloneNumber);
                Assert.Equal(0, scene.Shapes.childCount);

                // A click without a stroke leaves no body either.
                scene.Draw(new List<Vector2> { new Vector2(200, 200) });
                EngineHost.Step();
                Assert.Equal(0, scene.Drawing.CloneNumber);
                Assert.Equal(0, scene.Shapes.childCount);

                var (a, b) = scene.Falling();
                b.GetComponent<PDShapeCollisionDetector>().Color = new Color(0.5f, 0.5f, 0.5f);
                // Waits up to 300 frames for a to come down to b's height or below; both must
                // still exist and no explosion sound may have played.
                Assert.True(EngineHost.RunUntil(() => a.transform.position.y <= b.transform.position.y, 300));
                Assert.False(a == null || b == null);
                Assert.DoesNotContain(scene.Events.Events, e => e is PDPlayAudioShot shot && shot.Type == PDAudioType.Explosion);
            });
        }
    }
}
