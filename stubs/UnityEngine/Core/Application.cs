// Stand-in for UnityEngine (engine core): Application with paths the host sets, the log event and quitting.
using System;
using System.IO;

namespace UnityEngine
{
    public enum RuntimePlatform { OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13, LinuxEditor = 16, WebGLPlayer = 17 }
    public enum NetworkReachability { NotReachable = 0, ReachableViaCarrierDataNetwork = 1, ReachableViaLocalAreaNetwork = 2 }
    public enum SystemLanguage { Afrikaans, Arabic, Basque, Belarusian, Bulgarian, Catalan, Chinese, Czech, Danish, Dutch, English, Estonian, Faroese, Finnish, French, German, Greek, Hebrew, Hugarian, Icelandic, Indonesian, Italian, Japanese, Korean, Latvian, Lithuanian, Norwegian, Polish, Portuguese, Romanian, Russian, SerboCroatian, Slovak, Slovenian, Spanish, Swedish, Thai, Turkish, Ukrainian, Vietnamese, ChineseSimplified, ChineseTraditional, Unknown, Hungarian = 18 }
    public enum ThreadPriority { Low = 0, BelowNormal = 1, Normal = 2, High = 4 }
    public enum ApplicationInstallMode { Unknown = 0, Store = 1, DeveloperBuild = 2, Adhoc = 3, Enterprise = 4, Editor = 5 }

    public static partial class Application
    {
        static string persistent, streaming, temporary, data;
        internal static bool isQuitting;

        public delegate void LogCallback(string condition, string stackTrace, LogType type);
        public static event LogCallback logMessageReceived;
        public static event LogCallback logMessageReceivedThreaded;
        public static event Action quitting;
        public static event Action<bool> focusChanged;
        public delegate void LowMemoryCallback();
        public static event LowMemoryCallback lowMemory;

        internal static void RaiseLog(string text, string stack, LogType type)
        {
            logMessageReceived?.Invoke(text, stack, type);
            logMessageReceivedThreaded?.Invoke(text, stack, type);
        }

        public static string persistentDataPath
        {
            // This defaults to a folder under the system temp directory, which is created on every
            // read; Unity's path is fixed per platform and cannot be set.
            get { if (persistent == null) persistent = Path.Combine(Path.GetTempPath(), "PeldaNor", "persistent"); Directory.CreateDirectory(persistent); return persistent; }
            set { persistent = value; }
        }
        public static string temporaryCachePath
        {
            get { if (temporary == null) temporary = Path.Combine(Path.GetDirectoryName(persistentDataPath), "cache"); Directory.CreateDirectory(temporary); return temporary; }
            set { temporary = value; }
        }
        public static string streamingAssetsPath
        {
            get { return streaming ?? Path.Combine(EngineHost.ProjectRoot, "001_PeldaNor", "StreamingAssets"); }
            set { streaming = value; }
        }
        public static string dataPath
        {
            get { return data ?? Path.Combine(EngineHost.ProjectRoot, "001_PeldaNor"); }
            set { data = value; }
        }

        public static RuntimePlatform platform { get; set; } = RuntimePlatform.Android;
        public static bool isEditor { get { return false; } }
        public static bool isMobilePlatform { get { return platform == RuntimePlatform.Android || platform == RuntimePlatform.IPhonePlayer; } }
        public static bool isPlaying { get { return true; } }
        /// <summary>
        /// This stays true even after RaiseFocus reports a loss of focus; Unity reports whether the
        /// player actually has focus.
        /// </summary>
        public static bool isFocused { get { return true; } }
        public static bool runInBackground { get; set; }
        public static string version { get; set; } = "1.0";
        public static string unityVersion { get { return "2018.4.0f1"; } }
        public static string productName { get; set; } = "PeldaNor";
        public static string companyName { get; set; } = "";
        public static string identifier { get; set; } = "";
        public static string bundleIdentifier { get { return identifier; } }
        public static string cloudProjectId { get { return ""; } }
        public static ApplicationInstallMode installMode { get { return ApplicationInstallMode.Store; } }
        public static int targetFrameRate { get; set; } = -1;
        public static ThreadPriority backgroundLoadingPriority { get; set; }
        public static SystemLanguage systemLanguage { get; set; } = SystemLanguage.English;
        /// <summary>The device's network, as the host sets it; while NotReachable, web requests fail (file:// reads go on).</summary>
        public static NetworkReachability internetReachability { get; set; } = NetworkReachability.ReachableViaLocalAreaNetwork;

        /// <summary>URLs opened by the code (no browser: the host or a test reads them).</summary>
        public static readonly System.Collections.Generic.List<string> OpenedURLs = new System.Collections.Generic.List<string>();
        public static void OpenURL(string url) { OpenedURLs.Add(url); Debug.Log("Application.OpenURL " + url); }
        public static void Quit() { Quit(0); }
        /// <summary>
        /// exitCode is ignored here; Unity returns it as the process exit code on Windows, Mac and
        /// Linux.
        /// </summary>
        public static void Quit(int exitCode)
        {
            if (isQuitting) return;
            quitting?.Invoke();
            EngineHost.Quit();
        }
        public static bool CanStreamedLevelBeLoaded(string levelName) { return SceneManagement.SceneManager.registered.ContainsKey(levelName); }
        public static bool HasUserAuthorization(UserAuthorization mode) { return false; }
        public static AsyncOperation RequestUserAuthorization(UserAuthorization mode) { var op = new AsyncOperation(); op.Complete(); return op; }
        internal static void RaiseFocus(bool focus) { focusChanged?.Invoke(focus); }
    }

    public enum UserAuthorization { WebCam = 1, Microphone = 2 }
}
