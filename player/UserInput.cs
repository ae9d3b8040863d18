using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using PeldaNor;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace PeldaNorPlayer
{
    /// <summary>
    /// The user's input, one command a line, as the device hands it to the app: a tap, a drag, typed text, the
    /// back key, the camera's image, the device's network, an opened link, a wait and a list of what takes a tap. After each command the
    /// frames run until the app is idle. The second and later of same-named siblings are named Name[2], Name[3], ...
    /// in a path.
    /// </summary>
    public static class UserInput
    {
        /// <summary>Runs one command line; false when it is not understood or its object is not found.</summary>
        public static bool Execute(string line)
        {
            if (line.TrimStart().StartsWith("#")) return true;
            var words = Words(line);
            string command = words[0];
            Console.WriteLine("[Player] > " + line.Trim());
            try
            {
                switch (command)
                {
                    case "": return true;
                    case "tap": Tap(string.Join(" ", words.Skip(1))); break;
                    case "drag":
                        // The path, then the points: the trailing numbers, in pairs.
                        int numbers = words.Skip(1).Reverse().TakeWhile(w => float.TryParse(w, NumberStyles.Float, CultureInfo.InvariantCulture, out _)).Count() / 2 * 2;
                        var points = Enumerable.Range(0, numbers / 2).Select(i => new Vector2(Number(words, numbers - 2 * i), Number(words, numbers - 2 * i - 1))).ToArray();
                        Drag(string.Join(" ", words.Skip(1).Take(words.Length - 1 - numbers)), points);
                        break;
                    case "type": Type(words[1], string.Join(" ", words.Skip(2))); break;
                    case "back": Back(); break;
                    case "camera": Camera(string.Join(" ", words.Skip(1))); break;
                    case "link": Link(string.Join(" ", words.Skip(1))); break;
                    case "mic": Mic(string.Join(" ", words.Skip(1))); break;
                    case "offline": Network(false); break;
                    case "online": Network(true); break;
                    case "wait": Frames(int.Parse(words[1])); break;
                    case "list": foreach (var path in List()) Console.WriteLine("[Player]   " + path + "  " + Where(Find(path))); return true;
                    default: Console.WriteLine("[Player] unknown command '" + command + "'"); return false;
                }
            }
            catch (ArgumentException e)
            {
                Console.WriteLine("[Player] " + e.Message);
                return false;
            }
            Console.WriteLine("[Player] scene: " + SceneManager.GetActiveScene().name);
            return true;
        }

        /// <summary>The line's words; a word with spaces (an object's name) stands in double quotes.</summary>
        static string[] Words(string line)
        {
            var parts = line.Trim().Split('"');
            var words = new List<string>();
            for (int i = 0; i < parts.Length; i++)
            {
                if (i % 2 == 1) words.Add(parts[i]);
                else words.AddRange(parts[i].Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries));
            }
            if (words.Count == 0) words.Add("");
            return words.ToArray();
        }

        static float Number(string[] words, int fromEnd) { return float.Parse(words[words.Length - fromEnd], CultureInfo.InvariantCulture); }

        /// <summary>A pointer click through the EventSystem on the active object at that path.</summary>
        public static void Tap(string path)
        {
            PointerInput.Tap(Find(path), Frame);
            Idle();
        }

        /// <summary>Pointer down at (x1, y1) on the object, dragged to (x2, y2) and released, in screen coordinates.</summary>
        public static void Drag(string path, float x1, float y1, float x2, float y2)
        {
            Drag(path, new Vector2(x1, y1), new Vector2(x2, y2));
        }

        /// <summary>Pointer down at the first point on the object, dragged through the others in order and released there.</summary>
        public static void Drag(string path, params Vector2[] points)
        {
            if (points.Length < 2) throw new ArgumentException("a drag takes two points or more");
            PointerInput.Drag(Find(path), points, 10, Frame);
            Idle();
        }

        /// <summary>The input field's text, as typed: its value-changed events, then its end-edit event.</summary>
        public static void Type(string path, string text)
        {
            var field = Find(path).GetComponent<InputField>();
            if (field == null) throw new ArgumentException("no input field at " + path);
            PointerInput.Tap(field.gameObject, Frame);
            field.text = text;
            field.onEndEdit.Invoke(field.text);
            Idle();
        }

        /// <summary>The device's back key.</summary>
        public static void Back()
        {
            Input.SetKey(KeyCode.Escape, true);
            Frame();
            Input.SetKey(KeyCode.Escape, false);
            Idle();
        }

        /// <summary>The cameras show this image from now on.</summary>
        public static void Camera(string file)
        {
            if (!File.Exists(file)) throw new ArgumentException("no image file " + file);
            var image = new Texture2D(2, 2);
            image.LoadImage(File.ReadAllBytes(file));
            WebCamTexture.ShowImage(image);
            Idle();
        }

        /// <summary>An opened link, handed to the app as the OS does: a native message to the receiver object.</summary>
        public static void Link(string url)
        {
            var receiver = GameObject.Find("AppDeepLinkReceiver");
            if (receiver == null) throw new ArgumentException("no deep link receiver");
            receiver.SendMessage("OnDeepLinkReceived", url);
            Idle();
        }

        /// <summary>The microphone hears this recording (a .wav file) from now on.</summary>
        public static void Mic(string file)
        {
            if (!File.Exists(file)) throw new ArgumentException("no sound file " + file);
            Microphone.Hear(file);
            Idle();
        }

        /// <summary>The device's network: without it the app's web requests fail, as on a device offline.</summary>
        public static void Network(bool on)
        {
            Application.internetReachability = on ? NetworkReachability.ReachableViaLocalAreaNetwork : NetworkReachability.NotReachable;
            Idle();
        }

        /// <summary>One frame, which takes a moment of real time as on the device (replies and threads go on meanwhile).</summary>
        public static void Frame()
        {
            EngineHost.Step();
            PrintMessageBox();
            System.Threading.Thread.Sleep(1);
        }

        static string shownBox;

        /// <summary>Prints the message box's title and text (or its kind of picker) when it shows.</summary>
        public static void PrintMessageBox()
        {
            var box = StartScenes.ShownMessageBox();
            string shown = box == null ? null : "\"" + box.TextTitle.text + "\": " + (box.TextMessage.gameObject.activeSelf ? box.TextMessage.text
                : box.ConfirmationBox.activeSelf ? box.ConfirmationText.text : "(" + box.Type + ")");
            if (shown != null && shown != shownBox) Console.WriteLine("[Player] message box " + shown);
            shownBox = shown;
        }

        static void Frames(int count) { for (int i = 0; i < count; i++) Frame(); }

        /// <summary>Runs the frames until no scene change is under way, and a moment more.</summary>
        public static void Idle()
        {
            Frames(10);
            // A content's download from the hub takes the network's time.
            for (var until = DateTime.Now.AddSeconds(30); HubNavigatorStore.InstanceExists && DateTime.Now < until
                && HubNavigatorStore.Instance.CurrentHubScreenState == HubScreenState.Download;)
                Frame();
            for (int i = 0; i < 1800 && AppNavigationStore.Instance.IsTransitioning; i++) Frame();
            Frames(30);
        }

        /// <summary>The active object at that hierarchy path (from a root, or the end of a longer path).</summary>
        public static GameObject Find(string path)
        {
            var roots = Roots();
            var active = Object.FindObjectsOfType<Transform>().Select(t => (t, path: PathOf(t, roots))).ToList();
            var found = active.FirstOrDefault(a => a.path == path).t ?? active.FirstOrDefault(a => a.path.EndsWith("/" + path)).t;
            if (found == null) throw new ArgumentException("no active object at " + path);
            return found.gameObject;
        }

        public static string PathOf(Transform t) { return PathOf(t, Roots()); }

        static string PathOf(Transform t, List<Transform> roots)
        {
            var siblings = t.parent == null ? roots : Enumerable.Range(0, t.parent.childCount).Select(t.parent.GetChild);
            int rank = siblings.TakeWhile(s => s != t).Count(s => s.name == t.name);
            string name = rank == 0 ? t.name : t.name + "[" + (rank + 1) + "]";
            return t.parent == null ? name : PathOf(t.parent, roots) + "/" + name;
        }

        /// <summary>Where the object stands on the screen, in the coordinates drag takes: the centre and size of its screen rectangle
        /// (a world object's collider or renderer bounds seen by the main camera, a UI object's rectangle).</summary>
        public static string Where(GameObject go)
        {
            var collider = go.GetComponent<Collider>();
            var collider2D = go.GetComponent<Collider2D>();
            var renderer = go.GetComponent<Renderer>();
            var canvas = go.GetComponentInParent<Canvas>();
            var camera = canvas != null && canvas.renderMode != RenderMode.ScreenSpaceOverlay ? canvas.worldCamera ?? UnityEngine.Camera.main : UnityEngine.Camera.main;
            var corners = new Vector3[4];
            if ((collider != null || collider2D != null || renderer != null) && camera != null)
            {
                var b = collider != null ? collider.bounds : collider2D != null ? collider2D.bounds : renderer.bounds;
                corners = new[] { camera.WorldToScreenPoint(b.min), camera.WorldToScreenPoint(b.max) };
            }
            else if (go.transform is RectTransform rect)
            {
                rect.GetWorldCorners(corners);
                if (canvas != null && canvas.renderMode != RenderMode.ScreenSpaceOverlay && camera != null)
                    corners = corners.Select(camera.WorldToScreenPoint).ToArray();
            }
            else corners = new Vector3[] { PointerInput.ScreenPoint(go) };
            float x1 = corners.Min(c => c.x), x2 = corners.Max(c => c.x), y1 = corners.Min(c => c.y), y2 = corners.Max(c => c.y);
            return FormattableString.Invariant($"@ {(x1 + x2) / 2:0} {(y1 + y2) / 2:0} ({x2 - x1:0}x{y2 - y1:0})");
        }

        static List<Transform> Roots() { return Object.FindObjectsOfType<Transform>(true).Where(t => t.parent == null).ToList(); }

        /// <summary>The paths of the active objects that take a tap or a drag: pointer handlers, and solid 3D colliders (the games' own raycasts).</summary>
        public static List<string> List()
        {
            var roots = Roots();
            return Object.FindObjectsOfType<Transform>()
                .Where(t => t.GetComponents<Component>().Any(c => (c is IPointerClickHandler || c is IPointerDownHandler || c is IDragHandler)
                    && (!(c is Behaviour b) || b.isActiveAndEnabled) && (!(c is Selectable s) || s.IsInteractable())
                    || c is Collider collider && collider.enabled && !collider.isTrigger))
                .Select(t => PathOf(t, roots))
                .OrderBy(p => System.Text.RegularExpressions.Regex.Replace(p, @"\[(\d+)\]", m => "[" + m.Groups[1].Value.PadLeft(6, '0') + "]"), StringComparer.Ordinal).ToList();
        }
    }
}
