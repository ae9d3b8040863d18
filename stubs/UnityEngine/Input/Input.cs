// Stand-in for UnityEngine.Input: mouse, keys, touches, axes, acceleration and gyro as state the host or a test sets.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public partial class Input
    {
        /// <summary>A press or release, seen as "Down"/"Up" in the one frame that first asks after it happened.</summary>
        class Edge
        {
            public bool held;
            int m_DownFrame = int.MinValue, m_UpFrame = int.MinValue;
            int m_PendingDownAt = int.MinValue, m_PendingUpAt = int.MinValue;

            public void Set(bool down)
            {
                if (down == held) return;
                held = down;
                if (down) { m_PendingDownAt = Time.frameCount; m_DownFrame = int.MinValue; }
                else { m_PendingUpAt = Time.frameCount; m_UpFrame = int.MinValue; }
            }

            static bool Fired(ref int pendingAt, ref int frame)
            {
                int now = Time.frameCount;
                if (pendingAt != int.MinValue)
                {
                    // A press or release set in frame N reads as Down or Up in whichever of frames
                    // N and N+1 first asks, and for the rest of that frame; if neither frame asks,
                    // it is dropped. Unity instead reports it for the whole frame in which it was
                    // sampled.
                    if (now <= pendingAt + 1) frame = now;
                    pendingAt = int.MinValue;
                }
                return frame == now;
            }

            public bool Down { get { return Fired(ref m_PendingDownAt, ref m_DownFrame); } }
            public bool Up { get { return Fired(ref m_PendingUpAt, ref m_UpFrame); } }
        }

        static readonly Dictionary<int, Edge> s_Mouse = new Dictionary<int, Edge>();
        static readonly Dictionary<KeyCode, Edge> s_Keys = new Dictionary<KeyCode, Edge>();
        static readonly Dictionary<string, float> s_Axes = new Dictionary<string, float>();
        static List<Touch> s_Touches = new List<Touch>();
        static Gyroscope s_Gyro = new Gyroscope();

        public static Vector3 mousePosition { get; set; }
        public static Vector3 acceleration { get; set; }
        public static DeviceOrientation deviceOrientation { get; set; }
        public static bool multiTouchEnabled { get; set; } = true;
        public static bool simulateMouseWithTouches { get; set; } = true;
        public static bool mousePresent { get; set; } = true;
        public static Gyroscope gyro { get { return s_Gyro; } }

        static Edge Get<TKey>(Dictionary<TKey, Edge> map, TKey key)
        {
            Edge e;
            if (!map.TryGetValue(key, out e)) { e = new Edge(); map[key] = e; }
            return e;
        }

        // --- what the code reads ---
        public static bool GetMouseButton(int button) { return Get(s_Mouse, button).held; }
        public static bool GetMouseButtonDown(int button) { return Get(s_Mouse, button).Down; }
        public static bool GetMouseButtonUp(int button) { return Get(s_Mouse, button).Up; }

        public static bool GetKey(KeyCode key) { return Get(s_Keys, key).held; }
        public static bool GetKeyDown(KeyCode key) { return Get(s_Keys, key).Down; }
        public static bool GetKeyUp(KeyCode key) { return Get(s_Keys, key).Up; }

        /// <summary>
        /// An axis that was never set reads 0 here, unlike Unity, which throws ArgumentException
        /// for an axis that is not set up.
        /// </summary>
        public static float GetAxis(string axisName) { float v; return s_Axes.TryGetValue(axisName, out v) ? v : 0f; }

        public static bool anyKeyDown
        {
            get
            {
                bool any = false;
                foreach (var e in s_Keys.Values.Concat(s_Mouse.Values).ToList()) any |= e.Down;
                return any;
            }
        }

        public static int touchCount { get { return s_Touches.Count; } }
        public static Touch[] touches { get { return s_Touches.ToArray(); } }
        public static Touch GetTouch(int index) { return s_Touches[index]; }

        // --- what the host or a test sets ---
        public static void SetMouseButton(int button, bool down) { Get(s_Mouse, button).Set(down); }
        public static void SetKey(KeyCode key, bool down) { Get(s_Keys, key).Set(down); }
        public static void SetAxis(string axisName, float value) { s_Axes[axisName] = value; }
        public static void SetTouches(params Touch[] current) { s_Touches = new List<Touch>(current ?? new Touch[0]); }

        /// <summary>Clears all input state (tests call it with the engine host's reset).</summary>
        public static void ResetInputAxes()
        {
            // Unity zeroes axes and buttons for only one frame; this stub instead drops held keys,
            // buttons, axes and touches for good. It also resets the pointer position,
            // acceleration, orientation and gyro.
            s_Mouse.Clear();
            s_Keys.Clear();
            s_Axes.Clear();
            s_Touches.Clear();
            s_Gyro = new Gyroscope();
            mousePosition = Vector3.zero;
            acceleration = Vector3.zero;
            deviceOrientation = DeviceOrientation.Unknown;
        }

    }

    public partial class Gyroscope
    {
        public bool enabled { get; set; }
        public Quaternion attitude { get; set; } = Quaternion.identity;
        public Vector3 gravity { get; set; } = new Vector3(0f, -1f, 0f);
    }

    public enum TouchPhase { Began = 0, Moved = 1, Stationary = 2, Ended = 3, Canceled = 4 }

    public partial struct Touch
    {
        public int fingerId { get; set; }
        public Vector2 position { get; set; }
        public Vector2 deltaPosition { get; set; }
        public float deltaTime { get; set; }
        public TouchPhase phase { get; set; }
    }

    public enum DeviceOrientation { Unknown = 0, Portrait = 1, PortraitUpsideDown = 2, LandscapeLeft = 3, LandscapeRight = 4, FaceUp = 5, FaceDown = 6 }
}
