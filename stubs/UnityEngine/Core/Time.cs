// Stand-in for UnityEngine (engine core): Time, advanced by EngineHost.Step.
namespace UnityEngine
{
    public static partial class Time
    {
        public static float time { get; internal set; }
        public static float deltaTime { get; internal set; }
        public static float unscaledTime { get; internal set; }
        public static float unscaledDeltaTime { get; internal set; }
        public static float timeScale { get; set; } = 1f;
        public static int frameCount { get; internal set; }
        public static float realtimeSinceStartup { get { return unscaledTime; } }
        public static float fixedDeltaTime { get; set; } = 0.02f;
        /// <summary>
        /// fixedTime is simply time, and smoothDeltaTime below is the raw deltaTime; Unity tracks
        /// fixed time and smoothing separately.
        /// </summary>
        public static float fixedTime { get { return time; } }
        public static float fixedUnscaledDeltaTime { get { return fixedDeltaTime; } }
        public static float smoothDeltaTime { get { return deltaTime; } }
        public static float maximumDeltaTime { get; set; } = 0.3333333f;
        public static float timeSinceLevelLoad { get { return time - levelLoadTime; } }
        public static float captureFramerate { get; set; }
        internal static float levelLoadTime;

        internal static void Reset()
        {
            time = deltaTime = unscaledTime = unscaledDeltaTime = levelLoadTime = 0f;
            timeScale = 1f; frameCount = 0;
        }
    }
}
