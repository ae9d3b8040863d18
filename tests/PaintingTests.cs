/*
 * End-to-end tests for the drawing contents (magic paintings, free paint, photo paint, kids room)
 * and for the host's drawing list, each run inside UnityMain.Run. Host points the tester bridge at
 * a fixed app context, records open and close calls, and sends SaveDrawing and GetDrawings to a
 * ContentManager's own handlers. Scene helpers build a content and run frames past its intro.
 * Strokes are pointer drags, and results are checked by reading single pixels back from render
 * textures. A drawing is reopened by calling EngineHost.Reset and creating a new Host whose
 * payload is the saved jpg path.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using CalraTra;
using FluxUnity;
using MeldeRia;
using MKExternal;
using PeldaNor;
using PriteVik;
using RenleRo;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
    public class PaintingTests
    {
        /// <summary>
        /// The host's side: the tester bridge's context, the host's own drawing list (kept for the
        /// host's current child, which outlives a test: read the newest entries) and its open calls.
        /// </summary>
        class Host
        {
            /// <summary>
            /// Each OpenDrawingMode call is recorded as "category:path"; an empty path after the
            /// colon means a new drawing.
            /// </summary>
            public readonly List<string> Opened = new List<string>();
            public readonly MKAppContextData Context;
            public int Closed;

            public Host(int child = 1, object payload = null)
            {
                MKInterfaceTester.Instance.Initialize();
                var bridge = MKExternalInterface.Instance;
                Context = bridge.GetAppContext();
                Context.ChildID = child;
                Context.Payload = payload;
                // The bridge returns this same context object on every call, so the child and
                // payload set here are what the content reads.
                bridge.GetAppContext = () => Context;
                bridge.TrackAnalyticsEvent = (category, action, label, value) => { };
                bridge.CloseExternalApp = () => Closed++;
                bridge.OpenDrawingMode = (category, path) => Opened.Add(category + ":" + path);
                // No resources are served: every name returns null.
                bridge.LoadResource = name => null;

                // The host's own drawing handlers, as ContentManager wires them, for its current child.
                var go = new GameObject("ContentManager");
                // The object is made inactive before the component is added, so Unity does not run
                // the ContentManager's Awake; only its two drawing handlers are bound below, by
                // method name.
                go.SetActive(false);
                var content = go.AddComponent<ContentManager>();
                bridge.SaveDrawing = (MK_EI_SaveDrawing)Delegate.CreateDelegate(typeof(MK_EI_SaveDrawing), content, "SaveChildDrawing");
                bridge.GetDrawings = (MK_EI_GetDrawings)Delegate.CreateDelegate(typeof(MK_EI_GetDrawings), content, "GetChildDrawings");
            }

            /// <summary>
            /// Goes through the bridge to the host's handler; the tests read index 0 as the newest
            /// entry.
            /// </summary>
            public List<string> Drawings(DrawingCategory category) { return MKExternalInterface.Instance.GetDrawings(category); }
        }

        /// <summary>The magic paintings scene, after its first frames. Returns the drawing container.</summary>
        static Transform MagicScene()
        {
            var container = PeldaNorPlayer.PaintingScenes.Magic();
            // Three frames let the scene load its first page.
            EngineHost.Run(3);
            return container;
        }

        static MPPaintingRenderer Painter(Transform container)
        {
            // The page being shown is the container's last child; after page turns the gallery
            // test expects exactly one child.
            return container.GetChild(container.childCount - 1).GetComponent<MPPaintingRenderer>();
        }

        /// <summary>A stroke across the sheet at that height (the sheet's units), dragged by the pointer.</summary>
        static void Stroke(Component sheet, float y)
        {
            // A horizontal drag from x 744 to 1176 at screen y = 540 + 1080 * y. For example, y =
            // 0 gives 540 and y = 0.3 gives 864; the tests check these two strokes at canvas
            // pixels (128,128) and (128,205).
            PointerInput.Drag(sheet.gameObject, new Vector2(744, 540 + 1080 * y), new Vector2(1176, 540 + 1080 * y), 4, EngineHost.Step);
        }

        static void Tap(string path) { PeldaNorPlayer.UserInput.Tap(path); }

        static void IntroEnd()
        {
            // Waits up to 100 frames for the intro to finish, then three more frames so the tools
            // are ready for taps.
            Assert.True(EngineHost.RunUntil(() => UnityEngine.Object.FindObjectOfType<PeldaNorPlayer.IntroState>().Done, 100));
            EngineHost.Run(3);
        }

        /// <summary>Taps the box's pencil of that colour (the second and later by their repeat number).</summary>
        static void Pencil(int index) { Tap("PencilBox/Pencils/Pencil(Clone)" + (index == 0 ? "" : "[" + (index + 1) + "]")); }

        static Color Canvas(MPPaintingRenderer p, int x, int y)
        {
            // The page's colours are read from its material's main texture, which is a render
            // texture.
            return Pixel((RenderTexture)p.GetComponent<Renderer>().material.mainTexture, x, y);
        }

        [Fact]
        public void MagicPaintingsFromTheHubShowThePaintedCatIn3DAndBack()
        {
            UnityMain.Run(() =>
            {
                // The content is opened with id 3 and the "drawingsmagic" directory, with the cat
                // model bundle in place.
                DrawingsTests.ResourcesBundle("drawingsmagic", "model_cat");
                ContentFromHub.Open(ContentType.DrawingsMagic, 3, "drawingsmagic", PeldaNorPlayer.PaintingScenes.MagicScene, PeldaNorPlayer.PaintingScenes.Register);
                var store = MPStore.Instance;
                // Waits up to 300 frames until the first drawing is loaded and actions are
                // allowed.
                Assert.True(EngineHost.RunUntil(() => store.CurrentDrawing != null && store.CanExecuteActions, 300));
                Assert.Equal("page_cat", store.CurrentDrawing.Name);
                Assert.Equal(AppNavigationStore.Instance.ActiveContent.DirPath, store.AppContextData.ContentSavePath);
                var page = Painter(GameObject.Find("Container").transform);
                // With no pencil chosen, a stroke paints in red, the colour the 3D model's texture
                // is checked for below.
                Stroke(page, 0f);

                Tap("Left/3DSlot/3D");
                Assert.Equal(MPUIState.Model3D, store.CurrentUIState);
                var pivot = GameObject.Find("Container3D").transform.Find("Pivot");
                // The model is spawned under the pivot within 300 frames: the cat at scale 2, its
                // texture carrying the painted red, and the page hidden while it shows.
                Assert.True(EngineHost.RunUntil(() => pivot.childCount == 1, 300));
                var shown = pivot.GetChild(0);
                Assert.Equal("Cat3D", shown.name);
                Assert.Equal(2f, shown.localScale.x);
                Assert.Equal(Color.red, Pixel((RenderTexture)store.CurrentModel3DTexture, 128, 128));
                Assert.False(page.gameObject.activeSelf);

                // The cat listens, hears the child hum a 440 Hz tone (1 s, 16-bit) through the native microphone
                // and speaks it 5 semitones higher.
                var talking = shown.GetComponent<MPTalkingModel>();
                Assert.True(EngineHost.RunUntil(() => talking.IsTalking, 300));
                string hum = Path.Combine(Application.persistentDataPath, "hum.wav");
                using (var w = new BinaryWriter(File.Create(hum)))
                {
                    // The WAV header fields, in order: a RIFF size of 36 plus the data size, a
                    // 16-byte format chunk, PCM, mono, 22050 Hz, a byte rate of 44100, 2-byte
                    // frames and 16 bits. The 44100 data bytes are 22050 samples, which is one
                    // second.
                    w.Write("RIFF".ToCharArray()); w.Write(36 + 44100); w.Write("WAVEfmt ".ToCharArray()); w.Write(16); w.Write((short)1);
                    w.Write((short)1); w.Write(22050); w.Write(44100); w.Write((short)2); w.Write((short)16); w.Write("data".ToCharArray()); w.Write(44100);
                    for (int i = 0; i < 22050; i++) w.Write((short)(16000 * Math.Sin(2 * Math.PI * 440 * i / 22050)));
                }
                PeldaNorPlayer.UserInput.Mic(hum);
                var voice = shown.GetComponent<AudioSource>();
                // Steps for at most 3000 frames until the cat's voice starts playing.
                for (int i = 0; i < 3000 && !voice.isPlaying; i++) PeldaNorPlayer.UserInput.Frame();
                Assert.Equal("PROCESSED_CLIP", voice.clip.name);
                Assert.InRange(voice.clip.length, 0.95f, 1f);
                var played = new float[voice.clip.samples];
                voice.clip.GetData(played, 0);
                // Counts upward zero crossings in the middle half of the played clip, skipping the
                // first and last quarters.
                int rises = 0, from = played.Length / 4, to = played.Length * 3 / 4;
                for (int i = from; i < to; i++) if (played[i - 1] < 0 && played[i] >= 0) rises++;
                // Crossings times sample rate, divided by the sample count, gives the pitch in Hz.
                // Five semitones above 440 Hz is 440 · 2^(5/12) ≈ 587.3 Hz; the ±2% band is about
                // 575.6 to 599.1 Hz.
                Assert.InRange(rises * voice.clip.frequency / (double)(to - from), 440 * Math.Pow(2, 5 / 12.0) * 0.98, 440 * Math.Pow(2, 5 / 12.0) * 1.02);
                Tap("View3D/BackSlot/Back");
                Assert.Equal(MPUIState.Template, store.CurrentUIState);

                // The page comes back down with its tools, painting goes on and the 3D view opens again.
                Assert.True(EngineHost.RunUntil(() => page.gameObject.activeSelf && store.CanExecuteActions, 600));
                Stroke(page, 0.3f);
                Assert.Equal(2, store.PaintRecorder.StartingSteps.Count);
                // The 3D button is kept so the test can wait for it to be active again and tap it
                // directly.
                var open3D = PeldaNorPlayer.UserInput.Find("Left/3DSlot/3D");
                Tap("Left/3DSlot/3D");
                Assert.Equal(MPUIState.Model3D, store.CurrentUIState);

                // Closed once the model is up, and opened again as soon as the tools are back (3 s), within
                // 4 s of the close: the 3D view stays up.
                EngineHost.Run(30);
                Tap("View3D/BackSlot/Back");
                // Closing returns to the page and the 3D button shows again within 300 frames.
                Assert.True(EngineHost.RunUntil(() => open3D.activeInHierarchy, 300));
                // The cat closed before its talking began (2 s after it showed) does not start talking.
                Assert.False(talking.IsTalking);
                // The screen sleep setting is back to the system's.
                Assert.Equal(SleepTimeout.SystemSetting, Screen.sleepTimeout);
                PointerInput.Tap(open3D, EngineHost.Step);
                Assert.Equal(MPUIState.Model3D, store.CurrentUIState);
                EngineHost.Run(60);
                // After 60 frames the 3D container, the pivot's parent, is still active.
                Assert.True(pivot.parent.gameObject.activeSelf);

                // Opened again, the cat talks; closed while it is still coming (its first 2 s), it does not.
                Assert.True(EngineHost.RunUntil(() => talking.IsTalking, 300));
                Tap("View3D/BackSlot/Back");
                Assert.True(EngineHost.RunUntil(() => open3D.activeInHierarchy, 300));
                Tap("Left/3DSlot/3D");
                // Open and close in quick succession, within the 2 s before the cat talks, so it
                // must not start talking.
                Tap("View3D/BackSlot/Back");
                Assert.True(EngineHost.RunUntil(() => open3D.activeInHierarchy, 300));
                Assert.False(talking.IsTalking);
                Assert.Equal(SleepTimeout.SystemSetting, Screen.sleepTimeout);
            });
        }

        [Fact]
        public void FreePaintTheHubOpensTheSheetWithItsStore()
        {
            UnityMain.Run(() =>
            {
                // Opened with id 11 and the "drawingsfree" directory; the store's save path must
                // be the content's own directory.
                ContentFromHub.Open(ContentType.DrawingsFree, 11, "drawingsfree", PeldaNorPlayer.PaintingScenes.FreeScene, PeldaNorPlayer.PaintingScenes.Register);
                Assert.True(FPStore.InstanceExists);
                Assert.Equal(AppNavigationStore.Instance.ActiveContent.DirPath, FPStore.Instance.AppContextData.ContentSavePath);
            });
        }

        [Fact]
        public void PhotoPaintTheHubOpensTheCameraWithItsStore()
        {
            UnityMain.Run(() =>
            {
                // A camera device is listed before photo paint opens; the content is opened with
                // id 10.
                WebCamTexture.devices = new[] { new WebCamDevice { name = "Camera" } };
                ContentFromHub.Open(ContentType.DrawingsPhoto, 10, "drawingsphoto", PeldaNorPlayer.PaintingScenes.PhotoScene, PeldaNorPlayer.PaintingScenes.Register);
                Assert.True(PPStore.InstanceExists);
                Assert.Equal(AppNavigationStore.Instance.ActiveContent.DirPath, PPStore.Instance.AppContextData.ContentSavePath);
            });
        }

        [Fact]
        public void KidsRoomTheHubOpensTheRoomWithItsStore()
        {
            UnityMain.Run(() =>
            {
                // Opened with id 15 and the "kidsroom" directory; the store must have its
                // persistent data loaded.
                ContentFromHub.Open(ContentType.KidsRoom, 15, "kidsroom", PeldaNorPlayer.PaintingScenes.KidsRoomScene, PeldaNorPlayer.PaintingScenes.Register);
                Assert.True(KidsRoom_Store.InstanceExists);
                Assert.NotNull(KidsRoom_Store.Instance.PersistentData);
            });
        }

        [Fact]
        public void MagicPaintingsPaintUndoRedoReplayAndSave()
        {
            UnityMain.Run(() =>
            {
                var host = new Host();
                var container = MagicScene();
                var store = MPStore.Instance;
                Assert.Equal("page_cat", store.CurrentDrawing.Name);
                var page = Painter(container);

                Stroke(page, 0f);
                // The first stroke paints in red, before any pencil is chosen.
                Assert.Equal(Color.red, Canvas(page, 128, 128));
                Tap("Left/ColorPickerSlot/ColorPicker");
                Pencil(1);
                Stroke(page, 0.3f);
                Assert.Equal(Color.blue, Canvas(page, 128, 205));
                // The second stroke starts at step 6, so each stroke is recorded as six steps,
                // with the drag as step 1. Two strokes make the 12 steps found in the saved
                // recording.
                Assert.Equal(new List<int> { 0, 6 }, store.PaintRecorder.StartingSteps);
                Assert.Equal(PaintEvent.PointerDragged, store.PaintRecorder.Steps[1].Event);

                // Undo removes only the second stroke: its pixel goes back to white and the first
                // stroke stays red.
                Tap("TopRight/PreviousSlot/Previous");
                Assert.True(store.CanRedoStep);
                Assert.Equal(Color.red, Canvas(page, 128, 128));
                Assert.Equal(Color.white, Canvas(page, 128, 205));
                Tap("TopRight/NextSlot/Next");
                Assert.Equal(Color.blue, Canvas(page, 128, 205));
                Tap("TopRight/PlaySlot/Play");
                // Replays the recording for up to 300 frames; the page must end as it was before
                // the replay.
                Assert.True(EngineHost.RunUntil(() => !store.IsReplaying, 300));
                Assert.Equal(Color.blue, Canvas(page, 128, 205));

                // Close saves the jpg as ContentSavePath + "1/" + name + ".jpg", adds it to the
                // host's Library list, and calls the host's close once.
                Tap("UI/Canvas/Close");
                string jpg = store.AppContextData.ContentSavePath + "1/" + store.CurrentDrawingName + ".jpg";
                Assert.True(File.Exists(jpg));
                Assert.Equal(12, MPRecordingData.Create("1", store.AppContextData.ContentSavePath, store.CurrentDrawingName).Steps.Count);
                Assert.Equal(jpg, host.Drawings(DrawingCategory.Library)[0]);
                Assert.Equal(1, host.Closed);
            });
        }

        [Fact]
        public void MagicPaintingsGalleryPageTurnsAndBucketFill()
        {
            UnityMain.Run(() =>
            {
                new Host();
                var container = MagicScene();
                var store = MPStore.Instance;
                Assert.True(EngineHost.RunUntil(() => store.CanExecuteActions, 300));
                // From the first page, Previous goes to the page with index 2, which is locked;
                // Next goes back to index 0.
                Tap("Gallery/Previous");
                Assert.Equal(2, store.CurrentDrawing.Index);
                Assert.True(store.CurrentDrawing.IsLocked());
                Assert.True(EngineHost.RunUntil(() => store.CanExecuteActions, 300));
                Tap("Gallery/Next");
                Assert.Equal(0, store.CurrentDrawing.Index);
                Assert.True(EngineHost.RunUntil(() => store.CanExecuteActions, 300));
                EngineHost.Run(1);
                // After the page turns, only the current page stays in the container.
                Assert.Equal(1, container.childCount);

                var page = Painter(container);
                Tap("Left/BucketSlot/Bucket");
                PointerInput.Tap(page.gameObject, EngineHost.Step);
                // A bucket fill is recorded as a single PointerClick step.
                Assert.Single(store.PaintRecorder.Steps);
                Assert.Equal(PaintEvent.PointerClick, store.PaintRecorder.Steps[0].Event);
            });
        }

        [Fact]
        public void MagicPaintingsThePencilBoxOpensAgainWhileItIsClosing()
        {
            UnityMain.Run(() =>
            {
                new Host();
                MagicScene();
                Tap("Left/ColorPickerSlot/ColorPicker");
                // A pencil is picked and the colour picker tapped again before the box has shut.
                PointerInput.Tap(PeldaNorPlayer.UserInput.Find("PencilBox/Pencils/Pencil(Clone)[2]"), EngineHost.Step);
                PointerInput.Tap(PeldaNorPlayer.UserInput.Find("Left/ColorPickerSlot/ColorPicker"), EngineHost.Step);
                // Sixty frames let the box finish opening again before the third pencil is tapped,
                // which must set yellow.
                EngineHost.Run(60);
                Pencil(2);
                Assert.Equal(Color.yellow, MPStore.Instance.CurrentColor);
            });
        }

        /// <summary>The photo scene: store, camera screen, the painting canvas and the photography renderer joining them.</summary>
        static PPPaintingRenderer PhotoScene(bool frontCamera = false)
        {
            // Only one camera is listed; frontCamera chooses whether it faces the front.
            WebCamTexture.devices = new[] { new WebCamDevice { name = "Camera", isFrontFacing = frontCamera } };
            var painter = PeldaNorPlayer.PaintingScenes.Photo();
            IntroEnd();
            return painter;
        }

        static Color Pixel(RenderTexture rt, int x, int y)
        {
            // Copies the whole render texture into a new Texture2D through the active render
            // texture, then resets the active texture before reading the one pixel.
            var t = new Texture2D(rt.width, rt.height);
            RenderTexture.active = rt;
            t.ReadPixels(new Rect(0, 0, rt.width, rt.height), 0, 0);
            RenderTexture.active = null;
            return t.GetPixel(x, y);
        }

        [Fact]
        public void PhotoPaintTakesAPhotoPaintsSavesAndReopens()
        {
            UnityMain.Run(() =>
            {
                var host = new Host();
                var painter = PhotoScene(true);
                var store = PPStore.Instance;
                // The canvas texture is not public and is read through reflection.
                var canvas = (RenderTexture)typeof(PPPaintingRenderer).GetField("_RenderTexture", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(painter);
                Assert.Equal(PPUIState.CameraFeed, store.CurrentUIState);
                Tap("Left/ScreenshotSlot/Screenshot");
                EngineHost.RunUntil(() => store.CurrentUIState == PPUIState.Main, 200);
                // A photo from the front camera gets a name of the form PP_ followed by digits and
                // dots, with an _HFLIP suffix.
                Assert.Matches(@"^PP_[0-9.]+_HFLIP$", store.CurrentDrawingName);
                // After the photo the colour picker shows: the child picks blue from the pencil box.
                Tap("Left/ColorPickerSlot/ColorPicker");
                Pencil(1);

                Stroke(painter, 0f);
                Stroke(painter, 0.3f);
                Assert.Equal(Color.blue, Pixel(canvas, 128, 205));
                Tap("Middle/PreviousSlot/Previous");
                // Undo on a photo clears the stroke to transparent (alpha 0), where free and magic
                // paint go back to white.
                Assert.Equal(Color.blue, Pixel(canvas, 128, 128));
                Assert.Equal(0f, Pixel(canvas, 128, 205).a);
                Tap("Middle/NextSlot/Next");
                Assert.Equal(Color.blue, Pixel(canvas, 128, 205));

                Tap("UI/Canvas/Close");
                var jpg = store.AppContextData.ContentSavePath + "1/" + store.CurrentDrawingName + ".jpg";
                Assert.Equal(jpg, host.Drawings(DrawingCategory.Camera)[0]);
                var saved = new Texture2D(1, 1);
                saved.LoadImage(File.ReadAllBytes(jpg));
                // The saved jpg is 640 pixels wide, and a .data file with the same name is written
                // next to it.
                Assert.Equal(640, saved.width);
                Assert.True(File.Exists(jpg.Replace("jpg", "data")));

                EngineHost.Reset();
                new Host(1, jpg);
                // Reopened with the default rear camera: CameraHFlip being true shows that it
                // comes from the saved drawing.
                painter = PhotoScene();
                canvas = (RenderTexture)typeof(PPPaintingRenderer).GetField("_RenderTexture", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(painter);
                EngineHost.Run(3);
                // Both strokes come back as 12 steps and are painted again, and undo is available
                // at once.
                Assert.Equal(12, PPStore.Instance.PaintRecorder.Steps.Count);
                Assert.Equal(16, PPStore.Instance.PayloadTexture.width);
                Assert.True(PPStore.Instance.CameraHFlip);
                Assert.Equal(Color.blue, Pixel(canvas, 128, 205));
                Assert.True(PPStore.Instance.CanUndoStep);
            });
        }

        /// <summary>The free paint scene: store and the sheet's painting renderer, after the intro.</summary>
        static FPPaintingRenderer FreeScene()
        {
            var sheet = PeldaNorPlayer.PaintingScenes.Free();
            IntroEnd();
            return sheet;
        }

        [Fact]
        public void FreePaintNewSheetPaintSaveAndReopen()
        {
            UnityMain.Run(() =>
            {
                var host = new Host();
                var sheet = FreeScene();
                var store = FPStore.Instance;
                Tap("Left/ColorPickerSlot/ColorPicker");
                // Tapping the colour picker opens the pencil box; choosing a pencil returns to the
                // Main state.
                Assert.True(GameObject.Find("PencilBox") != null);
                Pencil(0);
                Assert.Equal(FPUIState.Main, store.CurrentUIState);
                Stroke(sheet, 0f);
                Assert.Equal(Color.red, Pixel(sheet.Canvas, 128, 128));
                Tap("Left/ColorPickerSlot/ColorPicker");
                Pencil(1);
                // A new sheet clears the canvas to white and leaves nothing to play.
                Tap("Left/NewSheetSlot/NewSheet");
                Assert.Equal(Color.white, Pixel(sheet.Canvas, 128, 128));
                Assert.False(store.CanPlay);
                Stroke(sheet, 0f);
                Stroke(sheet, 0.3f);
                Assert.Equal(Color.blue, Pixel(sheet.Canvas, 128, 205));
                Tap("Middle/PreviousSlot/Previous");
                Assert.Equal(Color.white, Pixel(sheet.Canvas, 128, 205));
                Assert.Equal(Color.blue, Pixel(sheet.Canvas, 128, 128));
                Tap("Middle/NextSlot/Next");
                Assert.Equal(Color.blue, Pixel(sheet.Canvas, 128, 205));

                Tap("UI/Canvas/Close");
                var jpg = host.Drawings(DrawingCategory.Free)[0];
                // The host stores the free drawing under the child's folder 1, named after the
                // current drawing.
                Assert.EndsWith("/1/" + store.CurrentDrawingName + ".jpg", jpg);

                EngineHost.Reset();
                new Host(1, jpg);
                sheet = FreeScene();
                Assert.Equal(12, FPStore.Instance.PaintRecorder.Steps.Count);
                // The reopened drawing keeps the saved file's name and its 12 steps.
                Assert.Equal(Path.GetFileNameWithoutExtension(jpg), FPStore.Instance.CurrentDrawingName);
                Assert.Equal(Color.blue, Pixel(sheet.Canvas, 128, 205));
            });
        }

        [Fact]
        public void FreePaintATracedStrokeTurnsAtItsPoints()
        {
            UnityMain.Run(() =>
            {
                new Host();
                var sheet = FreeScene();
                Tap("Left/ColorPickerSlot/ColorPicker");
                Pencil(1);
                // One stroke along the middle, up the right side and back: a U on its side.
                Assert.True(PeldaNorPlayer.UserInput.Execute("drag Sheet 744 540 1176 540 1176 864 744 864"));
                Assert.Equal(Color.blue, Pixel(sheet.Canvas, 128, 128));
                Assert.Equal(Color.blue, Pixel(sheet.Canvas, 178, 170));
                Assert.Equal(Color.blue, Pixel(sheet.Canvas, 128, 205));
                Assert.Equal(Color.white, Pixel(sheet.Canvas, 100, 170));
            });
        }

        [Fact]
        public void KidsRoomWallShowsTheLatestDrawingsAndReopensOne()
        {
            UnityMain.Run(() =>
            {
                var host = new Host();
                Stroke(FreeScene(), 0f);
                Tap("UI/Canvas/Close");
                EngineHost.Reset();
                host = new Host();
                PhotoScene();
                Tap("Left/ScreenshotSlot/Screenshot");
                EngineHost.RunUntil(() => PPStore.Instance.CurrentUIState == PPUIState.Main, 200);
                Tap("UI/Canvas/Close");
                // The free drawing saved first is read back through the FreeDraw category.
                var free = host.Drawings(DrawingCategory.FreeDraw)[0];

                EngineHost.Reset();
                host = new Host(1);
                var camera = Room();
                var loader = UnityEngine.Object.FindObjectOfType<KidsRoom_DrawingsLoader>();
                // The wall shows the photo drawing in the CameraDraw area and the free drawing's
                // 640-wide jpg, whose centre has a blue channel above 0.8.
                Assert.Equal(KidsRoom_Area.CameraDraw, loader.PhotoDrawings[0].Area);
                var shown = (Texture2D)loader.FreeDrawings[0].Renderer.material.mainTexture;
                Assert.Equal(640, shown.width);
                Assert.True(shown.GetPixel(320, 180).b > 0.8f);
                Press(KeyCode.RightArrow);
                // One step right is done when the camera's field of view reaches 50, within 500
                // frames.
                Assert.True(EngineHost.RunUntil(() => camera.fieldOfView == 50, 500));
                Tap("Wall/Free1");
                // Tapping the free drawing on the wall asks the host to open it in Free mode with
                // its path.
                Assert.Equal(new List<string> { "Free:" + free }, host.Opened);

                EngineHost.Reset();
                new Host(1, free);
                // Reopened from the wall's path, the stroke is blue.
                Assert.Equal(Color.blue, Pixel(FreeScene().Canvas, 128, 128));
            });
        }

        /// <summary>The room: a camera and three spots in Index order, each with its camera view ten units apart.</summary>
        static Camera Room()
        {
            var camera = PeldaNorPlayer.PaintingScenes.KidsRoom();
            // Three frames let the room place its camera at the remembered spot.
            EngineHost.Run(3);
            return camera;
        }

        static void Press(KeyCode key)
        {
            // A key press lasts one frame down and one frame up.
            Input.SetKey(key, true);
            EngineHost.Step();
            Input.SetKey(key, false);
            EngineHost.Step();
        }

        [Fact]
        public void KidsRoomNavigatesOpensTheChosenSpotRemembersItPerChildAndCloses()
        {
            UnityMain.Run(() =>
            {
                var host = new Host(1);
                var camera = Room();
                // Child 1 starts at spot index 1, x = 10.
                Assert.Equal(new Vector3(10, 0, 0), camera.transform.position);
                Assert.Equal(1, KidsRoom_Store.Instance.PersistentData.LastNavigationIndex);
                Press(KeyCode.RightArrow);
                Assert.True(EngineHost.RunUntil(() => camera.fieldOfView == 50, 500));
                // One step right goes to x near 20; the next step right wraps around to x near 0.
                Assert.InRange(camera.transform.position.x, 19.5f, 20f);
                Press(KeyCode.RightArrow);
                EngineHost.Run(200);
                Assert.InRange(camera.transform.position.x, 0f, 0.5f);

                // A tap on the spot in view opens its activity with a new drawing; the close button leaves the room.
                Tap("Room/Spot0");
                // The spot in view opens photo mode with an empty path.
                Assert.Equal(new List<string> { "Photo:" }, host.Opened);
                Tap("Room/Canvas/Close");
                Assert.Equal(1, host.Closed);
                // Closing the room calls the host's close once and removes the store.
                Assert.False(KidsRoom_Store.InstanceExists);
                EngineHost.Reset();
                new Host(2);
                // A different child (2) starts at the default spot x = 10, while child 1 reopens
                // at x = 0, the spot it last used.
                Assert.Equal(new Vector3(10, 0, 0), Room().transform.position);
                EngineHost.Reset();
                new Host(1);
                Assert.Equal(Vector3.zero, Room().transform.position);
            });
        }

        [Fact]
        public void HostKeepsOnlyDrawingsWithItsTokenAndTheLatestThree()
        {
            UnityMain.Run(() =>
            {
                var host = new Host();
                // The first save passes a third argument and the second passes none; the host
                // lists neither of them.
                MKExternalInterface.Instance.SaveDrawing(DrawingCategory.Free, "/x/a.jpg", "YOUR_DRAWING_KEY");
                MKExternalInterface.Instance.SaveDrawing(DrawingCategory.Free, "/x/b.jpg");
                Assert.DoesNotContain("/x/a.jpg", host.Drawings(DrawingCategory.FreeDraw));
                Assert.DoesNotContain("/x/b.jpg", host.Drawings(DrawingCategory.FreeDraw));

                var names = new List<string>();
                for (int k = 0; k < 4; k++)
                {
                    // Each of the four saves runs in a fresh engine with a new Host, and index 0
                    // of the list is the drawing just saved.
                    if (k > 0) { EngineHost.Reset(); host = new Host(); }
                    Stroke(FreeScene(), 0f);
                    Tap("UI/Canvas/Close");
                    names.Add(host.Drawings(DrawingCategory.FreePaint)[0]);
                }
                // Only the three newest drawings are kept: the first file is deleted from disk and
                // the fourth is still there.
                Assert.Equal(3, host.Drawings(DrawingCategory.Free).Count);
                Assert.False(File.Exists(names[0]));
                Assert.True(File.Exists(names[3]));
            });
        }

        [Fact]
        public void MagicPaintingsRulesOutOfRangeLoads()
        {
            UnityMain.Run(() =>
            {
                new Host();
                MagicScene();
                var store = MPStore.Instance;
                var d = MPDispatcher.Instance;
                // No button sends an index: on a device only the page renderer's first load (on MPStoreReady) sends MPLoadDrawing, with index 0.
                d.Dispatch(new MPLoadDrawing { DrawingIndex = 7 });
                // Index 7 is out of range and is ignored, so page 0 stays; index 2 is loaded, and
                // it has nothing to play.
                Assert.Equal(0, store.CurrentDrawing.Index);
                d.Dispatch(new MPLoadDrawing { DrawingIndex = 2 });
                Assert.Equal(2, store.CurrentDrawing.Index);
                Assert.False(store.CanPlay);
            });
        }

        [Fact]
        public void PhotoPaintNewStrokeAfterUndoDropsTheRedoTail()
        {
            UnityMain.Run(() =>
            {
                new Host();
                var painter = PhotoScene();
                var store = PPStore.Instance;
                Tap("Left/ScreenshotSlot/Screenshot");
                EngineHost.RunUntil(() => store.PaintRecorder != null, 200);
                Stroke(painter, 0f);
                Stroke(painter, 0.3f);
                Tap("Middle/PreviousSlot/Previous");
                Tap("Middle/PreviousSlot/Previous");
                // Two undos remove both strokes, leaving nothing to undo.
                Assert.False(store.CanUndoStep);
                PointerInput.Tap(painter.gameObject, EngineHost.Step);
                // A new tap drops the redo tail, and its own step starts the history at 0.
                Assert.Equal(new List<int> { 0 }, store.PaintRecorder.StartingSteps);
            });
        }

        [Fact]
        public void PhotoPaintANewPhotoAfterStrokesHasNothingToUndo()
        {
            UnityMain.Run(() =>
            {
                new Host();
                var painter = PhotoScene();
                var store = PPStore.Instance;
                Tap("Left/ScreenshotSlot/Screenshot");
                EngineHost.RunUntil(() => store.CurrentUIState == PPUIState.Main, 200);
                Stroke(painter, 0f);
                Stroke(painter, 0.3f);
                // Reset and a new photo start the history over, so nothing is left to undo.
                Tap("Left/ResetSlot/Reset");
                Tap("Left/ScreenshotSlot/Screenshot");
                EngineHost.RunUntil(() => store.CurrentUIState == PPUIState.Main, 200);
                Assert.Empty(store.PaintRecorder.StartingSteps);
                Assert.False(store.CanUndoStep);
                // The Previous tap on an empty history has to complete without an exception for
                // the test to pass.
                Tap("Middle/PreviousSlot/Previous");
            });
        }
    }
}
