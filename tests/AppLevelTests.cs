/*
 * These xUnit tests drive the app's scene code on the engine host: each scene test runs inside
 * UnityMain.Run and advances frames with EngineHost.Step, Run or RunUntil rather than waiting on
 * wall-clock time. ColouringPage builds the AR colouring scene that two tests share, and the stub
 * Vuforia trackable's OnTrackerUpdate stands in for the tracker. TrackingLog turns tracking
 * callbacks into strings, so a test can assert their exact order. The inspector tests talk to a
 * real HTTP server on loopback, and StepUntil keeps frames running while the client's requests
 * complete on other threads.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.Threading;
using PeldaNor;
using UnityEngine;
using UnityEngine.UI;
using Vuforia;
using Xunit;
using Object = UnityEngine.Object;

namespace Tests
{
    public class AppLevelTests
    {
        /// <summary>Steps frames in real time while work runs on other threads.</summary>
        static void StepUntil(Func<bool> done)
        {
            // The loop gives up after 15 seconds without failing, so the caller's own assertions
            // decide the outcome; the 20 ms sleep between frames leaves time for work on other
            // threads.
            var clock = Stopwatch.StartNew();
            while (!done() && clock.Elapsed < TimeSpan.FromSeconds(15)) { EngineHost.Step(); Thread.Sleep(20); }
        }

        /// <summary>
        /// One class serves both as a drawing subscriber and as the tracking canvas, so the two
        /// event lists can be compared directly.
        /// </summary>
        class TrackingLog : SymerexTrackingEvent
        {
            public readonly List<string> Events = new List<string>();
            public override void TargetStarted(SymerexDrawingObject owner) { Events.Add("started"); }
            public override void TargetDetected() { Events.Add("detected"); }
            public override void TargetLost() { Events.Add("lost"); }
            public override void TargetNeedsHelpScanning() { Events.Add("help"); }
            public override void TargetFinishedCapture() { Events.Add("capture"); }
            public override void TargetFinishedStableCapture() { Events.Add("stable"); }
        }

        /// <summary>The AR colouring scene: the AR camera, the region capture with its camera rendering the page, the page target and the model.</summary>
        static SymerexDrawingObject ColouringPage(Color32 paint, out ImageTargetBehaviour page, out TrackingLog log, out TrackingLog canvas, out Renderer overlay)
        {
            // The AR camera sits at the origin with the default orientation, facing +z.
            var arCamera = new GameObject("AR Camera", typeof(Camera)).GetComponent<Camera>();
            var capture = new GameObject("Region Capture").AddComponent<RegionCaptureElvirel>();
            capture.m_vuforiaARCamera = arCamera;
            var captureCamera = new GameObject("Capture Camera", typeof(Camera)).GetComponent<Camera>();
            captureCamera.transform.SetParent(capture.transform);
            // The capture camera is switched off and its 8x4 target is filled with one colour
            // through Blit, so whatever the region capture copies is uniformly that paint.
            captureCamera.enabled = false;
            captureCamera.targetTexture = new RenderTexture(8, 4, 0);
            var painted = new Texture2D(8, 4);
            // 32 is 8 x 4, one entry for each pixel of the texture.
            var colours = new Color32[32];
            for (int i = 0; i < colours.Length; i++) colours[i] = paint;
            painted.SetPixels32(colours);
            Graphics.Blit(painted, captureCamera.targetTexture);

            page = new GameObject("Page").AddComponent<ImageTargetBehaviour>();
            // At z = 5 the page is in front of the AR camera; the loss test moves it to z = -5,
            // behind the camera.
            page.transform.position = new Vector3(0, 0, 5);
            var holder = new GameObject("Drawing");
            holder.SetActive(false);
            holder.transform.SetParent(page.transform);
            var model = new GameObject("Model", typeof(MeshRenderer));
            model.transform.SetParent(holder.transform);
            model.GetComponent<Renderer>().material = new Material(Shader.Find("Standard"));
            overlay = new GameObject("Overlay", typeof(MeshRenderer)).GetComponent<Renderer>();
            overlay.material = new Material(Shader.Find("Standard"));

            var drawing = holder.AddComponent<SymerexDrawingObject>();
            drawing.m_imageTarget = page;
            drawing.m_regionCaptureObject2 = capture;
            drawing.m_meshObject = model.GetComponent<Renderer>();
            drawing.m_trackingOverlay = overlay.gameObject.AddComponent<VisibleTrackingOverlay>();
            drawing.m_trackingOverlay.overlayRenderer = overlay;
            log = holder.AddComponent<TrackingLog>();
            drawing.m_trackingSubscribers = new SymerexTrackingEvent[] { log };
            canvas = new GameObject("Canvas").AddComponent<TrackingLog>();
            drawing.m_trackingCanvas = canvas;
            holder.SetActive(true);
            EngineHost.Step();
            return drawing;
        }

        [Fact]
        public void TheColouringPageCopiesThePrintedPageOntoTheModelOnceTheCameraHoldsStill()
        {
            UnityMain.Run(() =>
            {
                var paint = new Color32(200, 40, 10, 255);
                var drawing = ColouringPage(paint, out var page, out var log, out var canvas, out var overlay);
                // The model stays hidden until the page is tracked.
                Assert.False(drawing.RenderingRoot.activeSelf);

                page.OnTrackerUpdate(TrackableBehaviour.Status.TRACKED);
                // RunUntil steps up to 200 frames and reports whether the condition came true.
                Assert.True(EngineHost.RunUntil(() => log.Events.Contains("stable"), 200));

                // The grab starts at once and copies the page before the detection is announced.
                Assert.Equal(new[] { "started", "capture", "detected", "stable" }, log.Events);
                // Here the canvas hears exactly what the subscribers hear; the loss test shows
                // where the two differ.
                Assert.Equal(log.Events, canvas.Events);
                Assert.True(drawing.WasInstantiated);
                Assert.True(drawing.RenderingRoot.activeSelf);
                Assert.Same(drawing.MeshCapturedTexture, drawing.m_meshObject.material.mainTexture);
                Assert.Equal(8, drawing.MeshCapturedTexture.width);
                // Every pixel must equal the paint, which proves the captured texture came from
                // the 8x4 render target.
                Assert.All(drawing.MeshCapturedTexture.GetPixels32(), c => Assert.Equal(paint, c));
                // The capture camera is left disabled once the capture is done.
                Assert.False(drawing.m_regionCaptureObject2.GetComponentInChildren<Camera>(true).enabled);
                Assert.False(overlay.enabled);
            });
        }

        [Fact]
        public void LosingThePageStopsTheGrabAndTellsTheSubscribers()
        {
            UnityMain.Run(() =>
            {
                var drawing = ColouringPage(new Color32(1, 2, 3, 255), out var page, out var log, out var canvas, out var overlay);

                // The page moves out of the camera's view: the grab waits, asks for help, then the loss cancels it.
                page.transform.position = new Vector3(0, 0, -5);
                // The page is detected but lies behind the camera, so it cannot be captured, and
                // the drawing keeps asking for help until the loss arrives.
                page.OnTrackerUpdate(TrackableBehaviour.Status.DETECTED);
                Assert.True(EngineHost.RunUntil(() => canvas.Events.Contains("help"), 200));
                Assert.True(overlay.enabled);
                page.OnTrackerUpdate(TrackableBehaviour.Status.NOT_FOUND);
                EngineHost.Run(20);

                // "help" reaches only the canvas; the subscribers see the start, the detection and
                // the loss.
                Assert.Equal(new[] { "started", "detected", "lost" }, log.Events);
                Assert.Equal(new[] { "started", "detected", "help", "lost" }, canvas.Events);
                Assert.False(drawing.WasInstantiated);
                Assert.False(drawing.RenderingRoot.activeSelf);
                Assert.False(overlay.enabled);
                // Losing the page clears the region capture's target.
                Assert.Null(drawing.m_regionCaptureObject2.TrackedTarget);
            });
        }

        [Fact]
        public void TheRecordedVoiceComesBackFromSoundTouchNormalisedWhenQuiet()
        {
            UnityMain.Run(() =>
            {
                // At no pitch change, a quiet 16-bit clip (peak 16000, about 0.49) is scaled to a peak of 1.0.
                float[] quiet = NativeMicrophone.RunSoundTouch(new short[] { 0, 8000, -16000, 4000 }, 16000, 0f, 0f);
                Assert.Equal(4, quiet.Length);
                Assert.Equal(-1f, quiet[2], 3);
                Assert.Equal(0.5f, quiet[1], 3);

                // Loud clips stay as they are; silence is not scaled.
                Assert.Equal(new[] { 0.9f, -0.3f }, NativeMicrophone.RunSoundTouch(new[] { 0.9f, -0.3f }, 16000, 0f, 0f));
                Assert.Equal(new[] { 0f, 0f }, NativeMicrophone.RunSoundTouch(new[] { 0f, 0f }, 16000, 0f, 0f));
                Assert.Empty(NativeMicrophone.RunSoundTouch(new short[0], 16000, 0f, 0f));
            });
        }

        [Fact]
        public void LocalizedTextShowsItsKeyInTheCurrentLanguageAndFollowsAChange()
        {
            UnityMain.Run(() =>
            {
                // The hub goes into the manager's private _Hub field by reflection, and the prefab
                // stays inactive so the template is only registered, not started.
                var hub = ScriptableObject.CreateInstance<MKLocalizationHub>();
                hub.LocalizationData["en"] = new LocalizationData { { "HELLO", "Hello，friend！" } };
                hub.LocalizationData["pt"] = new LocalizationData { { "HELLO", "Olá" } };
                var prefab = new GameObject("MK Language Manager");
                prefab.SetActive(false);
                var template = prefab.AddComponent<MKLanguageManager>();
                typeof(MKLanguageManager).GetField("_Hub", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(template, hub);
                Resources.Register("Prefabs/MK Language Manager", prefab);

                var label = new GameObject("Label", typeof(Text)).AddComponent<SmartLocalization.Editor.LocalizedText>();
                label.localizedKey = "HELLO";
                // One frame lets the label run its setup and show its key's text.
                EngineHost.Step();
                // Full-width punctuation is replaced for the Latin fonts.
                Assert.Equal("Hello, friend! ", label.GetComponent<Text>().text);

                // Changing the language updates the label at once, with no frame step needed.
                MKLanguageManager.Instance.ChangeLanguage("pt");
                Assert.Equal("Olá", label.GetComponent<Text>().text);

                // Once gone, the label no longer listens.
                Object.Destroy(label.gameObject);
                EngineHost.Step();
                MKLanguageManager.Instance.ChangeLanguage("en");
            });
        }

        /// <summary>Sends a request to the inspector on loopback while the frame loop runs, as the app's main thread would.</summary>
        static System.Net.Http.HttpResponseMessage Ask(System.Net.Http.HttpClient client, string command, string body = null)
        {
            var task = body == null ? client.GetAsync(command) : client.PostAsync(command, new System.Net.Http.StringContent(body));
            // Frames keep stepping until the request finishes, so the server can answer from the
            // frame loop, and task.Result is read only after the task is done.
            StepUntil(() => task.IsCompleted);
            return task.Result;
        }

        [Fact]
        public void TheRemoteInspectorListsTheSceneAndSwitchesObjectsOffAndOn()
        {
            UnityMain.Run(() =>
            {
                var root = new GameObject("Root");
                var lamp = new GameObject("Lamp");
                lamp.transform.SetParent(root.transform);

                // Listening on port 0 lets the OS pick a free port, which is released at once and
                // handed to the server.
                var probe = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
                probe.Start();
                int port = ((System.Net.IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
                var serverObject = new GameObject("Remote Inspector");
                // The object is inactive while DevelopmentBuildsOnly and port are set, so the
                // server's start-up code sees these values.
                serverObject.SetActive(false);
                var server = serverObject.AddComponent<RemoteInspector.RemoteInspectorServer>();
                server.DevelopmentBuildsOnly = false;
                server.port = port;
                serverObject.SetActive(true);

                using (var client = new System.Net.Http.HttpClient { BaseAddress = new Uri("http://127.0.0.1:" + port) })
                {
                    var hierarchy = JsonUtility.FromJson<RemoteInspector.SceneHierarchy>(Ask(client, "/GetSceneHierarchy").Content.ReadAsStringAsync().Result);
                    var rootEntry = hierarchy.SceneGameObjects.Find(o => o.Name == "Root");
                    Assert.True(rootEntry.IsRoot);
                    var lampEntry = Assert.Single(hierarchy.GetGameObjectChildren(rootEntry));
                    Assert.Equal(lamp.GetInstanceID(), lampEntry.InstanceID);
                    Assert.True(lampEntry.IsActive);
                    // The server's own object does not appear in the hierarchy it reports.
                    Assert.DoesNotContain(hierarchy.SceneGameObjects, o => o.Name == "Remote Inspector");

                    // The body is the JSON object carrying the target's InstanceID.
                    string id = "{\"InstanceID\":" + lamp.GetInstanceID() + "}";
                    Assert.Equal("true", Ask(client, "/DeactivateGameObject", id).Content.ReadAsStringAsync().Result);
                    Assert.False(lamp.activeSelf);
                    Assert.Equal("true", Ask(client, "/ActivateGameObject", id).Content.ReadAsStringAsync().Result);
                    Assert.True(lamp.activeSelf);

                    // An object that is not in the scene, and a command the inspector does not know.
                    Assert.Equal("false", Ask(client, "/ActivateGameObject", "{\"InstanceID\":-999999}").Content.ReadAsStringAsync().Result);
                    Assert.Equal(System.Net.HttpStatusCode.NotFound, Ask(client, "/Quit").StatusCode);
                }
            });
        }

        [Fact]
        public void TheRemoteInspectorStaysOffInReleaseBuilds()
        {
            UnityMain.Run(() =>
            {
                var serverObject = new GameObject("Remote Inspector");
                serverObject.AddComponent<RemoteInspector.RemoteInspectorServer>();
                EngineHost.Step();
                // DevelopmentBuildsOnly is left at its default here, and after one frame the
                // server's object is gone; the comparison uses Unity's overloaded ==, which treats
                // a destroyed object as null.
                Assert.True(serverObject == null);
            });
        }

        [Fact]
        public void TextHelperUnescapesEightDigitCodePointsAndRefusesShortOnes()
        {
            // \U followed by eight hex digits becomes that code point (0x41 is 'A'), and \n
            // becomes a newline.
            Assert.Equal("A\U0001F600\n", TextHelper.Unescape("\\U00000041\\U0001F600\\n"));
            // An escaped backslash stays a literal backslash, so the \U that follows is kept as
            // text.
            Assert.Equal("\\U00000041", TextHelper.Unescape("\\\\U00000041"));
            // Fewer than eight hex digits after \U makes Unescape throw.
            Assert.ThrowsAny<Exception>(() => TextHelper.Unescape("\\U0041"));
        }
    }
}
