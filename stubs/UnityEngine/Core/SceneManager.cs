// Stand-in for UnityEngine.SceneManagement (engine core): the loaded scenes, and the scene set-ups the host registers by name.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single = 0, Additive = 1 }
    public enum UnloadSceneOptions { None = 0, UnloadAllEmbeddedSceneObjects = 1 }

    public partial struct Scene : IEquatable<Scene>
    {
        internal int handleValue;
        internal SceneData Data { get { return SceneManager.Find(handleValue); } }
        public int handle { get { return handleValue; } }
        public string name { get { return Data?.name; } }
        /// <summary>
        /// The path is always built from the scene name under a fixed Assets/Scenes folder; Unity
        /// returns the scene's real asset path.
        /// </summary>
        public string path { get { return Data == null ? null : "Assets/Scenes/" + Data.name + ".unity"; } }
        public int buildIndex { get { return Data?.buildIndex ?? -1; } }
        public bool isLoaded { get { return Data != null && Data.loaded; } }
        public bool IsValid() { return Data != null; }
        public int rootCount { get { return GetRootGameObjects().Length; } }
        public GameObject[] GetRootGameObjects()
        {
            int h = handleValue;
            return EngineHost.AllGameObjects().Where(g => g.transform.parent == null && g.sceneValue.handleValue == h).ToArray();
        }
        public void GetRootGameObjects(List<GameObject> roots) { roots.Clear(); roots.AddRange(GetRootGameObjects()); }
        public static bool operator ==(Scene a, Scene b) { return a.handleValue == b.handleValue; }
        public static bool operator !=(Scene a, Scene b) { return a.handleValue != b.handleValue; }
        public bool Equals(Scene o) { return handleValue == o.handleValue; }
        public override bool Equals(object o) { return o is Scene s && Equals(s); }
        public override int GetHashCode() { return handleValue; }
    }

    internal sealed class SceneData
    {
        public int handle; public string name; public int buildIndex; public bool loaded;
    }

    public static partial class SceneManager
    {
        internal static readonly Dictionary<string, Action> registered = new Dictionary<string, Action>();
        static readonly List<SceneData> scenes = new List<SceneData>();
        static readonly List<KeyValuePair<SceneData, LoadSceneMode>> pending = new List<KeyValuePair<SceneData, LoadSceneMode>>();
        static readonly Dictionary<SceneData, AsyncOperation> pendingOps = new Dictionary<SceneData, AsyncOperation>();
        static int nextHandle = 1;
        static Scene active;
        static Scene? loading;
        internal static Scene dontDestroyScene;

        public static event Action<Scene, LoadSceneMode> sceneLoaded;
        public static event Action<Scene> sceneUnloaded;
        public static event Action<Scene, Scene> activeSceneChanged;

        static SceneManager() { Reset(); }

        internal static void Reset()
        {
            scenes.Clear(); pending.Clear(); pendingOps.Clear();
            sceneLoaded = null; sceneUnloaded = null; activeSceneChanged = null;
            dontDestroyScene = Create("DontDestroyOnLoad", -1);
            active = Create("Untitled", 0);
            Find(active.handleValue).loaded = true;
            loading = null;
        }

        static Scene Create(string name, int buildIndex)
        {
            var d = new SceneData { handle = nextHandle++, name = name, buildIndex = buildIndex };
            scenes.Add(d);
            return new Scene { handleValue = d.handle };
        }

        internal static SceneData Find(int handle) { return scenes.FirstOrDefault(s => s.handle == handle); }
        static readonly List<GameObject> built = new List<GameObject>();
        internal static bool DeferActivation(GameObject go)
        {
            if (loading == null) return false;
            built.Add(go);
            return true;
        }
        internal static Scene sceneForNewObjects { get { return loading ?? active; } }

        public static int sceneCount { get { return scenes.Count(s => s.loaded && s.buildIndex != -1); } }
        /// <summary>
        /// Counts the names the host registered rather than the scenes in Unity's build settings
        /// list.
        /// </summary>
        public static int sceneCountInBuildSettings { get { return registered.Count; } }
        public static Scene GetActiveScene() { return active; }
        public static bool SetActiveScene(Scene scene)
        {
            if (!scene.isLoaded) return false;
            var old = active; active = scene;
            activeSceneChanged?.Invoke(old, scene);
            return true;
        }
        public static Scene GetSceneAt(int index) { var d = scenes.Where(s => s.loaded && s.buildIndex != -1).ElementAt(index); return new Scene { handleValue = d.handle }; }
        public static Scene GetSceneByName(string name) { var d = scenes.LastOrDefault(s => s.name == name && s.loaded); return new Scene { handleValue = d?.handle ?? 0 }; }
        public static Scene GetSceneByBuildIndex(int index) { var d = scenes.LastOrDefault(s => s.buildIndex == index && s.loaded); return new Scene { handleValue = d?.handle ?? 0 }; }

        static int BuildIndexOf(string name) { int i = 1; foreach (var k in registered.Keys) { if (k == name) return i; i++; } return -1; }
        static string NameOf(int buildIndex) { return registered.Keys.ElementAtOrDefault(buildIndex - 1); }

        public static void LoadScene(string sceneName) { LoadScene(sceneName, LoadSceneMode.Single); }
        public static void LoadScene(int sceneBuildIndex) { LoadScene(NameOf(sceneBuildIndex), LoadSceneMode.Single); }
        public static void LoadScene(int sceneBuildIndex, LoadSceneMode mode) { LoadScene(NameOf(sceneBuildIndex), mode); }
        public static void LoadScene(string sceneName, LoadSceneMode mode) { Queue(sceneName, mode); }
        public static AsyncOperation LoadSceneAsync(string sceneName) { return LoadSceneAsync(sceneName, LoadSceneMode.Single); }
        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex) { return LoadSceneAsync(NameOf(sceneBuildIndex), LoadSceneMode.Single); }
        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex, LoadSceneMode mode) { return LoadSceneAsync(NameOf(sceneBuildIndex), mode); }
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
        {
            var d = Queue(sceneName, mode);
            if (d == null) return null;
            var op = new AsyncOperation();
            // Progress is set to 0.9 at once, and the load then finishes all at once when
            // activation is allowed; in Unity, progress rises as the load proceeds.
            op.SetProgress(0.9f);
            pendingOps[d] = op;
            return op;
        }

        static SceneData Queue(string sceneName, LoadSceneMode mode)
        {
            if (sceneName == null || !registered.ContainsKey(sceneName))
            {
                Debug.LogError("Scene '" + sceneName + "' couldn't be loaded because it has not been added to the build settings or the AssetBundle has not been loaded.");
                return null;
            }
            Debug.Log("[SceneManager] loading scene " + sceneName + " (" + mode + ")");
            var d = new SceneData { handle = nextHandle++, name = sceneName, buildIndex = BuildIndexOf(sceneName) };
            pending.Add(new KeyValuePair<SceneData, LoadSceneMode>(d, mode));
            return d;
        }

        // called by the frame loop at the start of a frame: loads what was asked for in the frame before
        internal static void ProcessPending()
        {
            foreach (var p in pending.ToList())
            {
                if (pendingOps.TryGetValue(p.Key, out var op) && !op.allowSceneActivation) continue;
                pending.Remove(p);
                Load(p.Key, p.Value);
                if (op != null) { pendingOps.Remove(p.Key); op.Complete(); }
            }
        }

        static void Load(SceneData d, LoadSceneMode mode)
        {
            if (mode == LoadSceneMode.Single)
                foreach (var s in scenes.Where(s => s.loaded && s.handle != dontDestroyScene.handleValue).ToList()) Unload(s);
            scenes.Add(d);
            d.loaded = true;
            var scene = new Scene { handleValue = d.handle };
            loading = scene;
            built.Clear();
            try { registered[d.name]?.Invoke(); }
            catch (Exception e) { Debug.LogException(e); }
            finally { loading = null; }
            // as in a loaded scene, Awake and OnEnable run once every object of the scene exists
            foreach (var go in built.ToList()) if (!go.destroyed) go.Activate(true);
            built.Clear();
            if (mode == LoadSceneMode.Single)
            {
                var old = active; active = scene; Time.levelLoadTime = Time.time;
                activeSceneChanged?.Invoke(old, scene);
            }
            sceneLoaded?.Invoke(scene, mode);
        }

        static void Unload(SceneData s)
        {
            var scene = new Scene { handleValue = s.handle };
            foreach (var go in scene.GetRootGameObjects()) go.DestroyNow();
            s.loaded = false;
            scenes.Remove(s);
            sceneUnloaded?.Invoke(scene);
        }

        public static AsyncOperation UnloadSceneAsync(string sceneName) { return UnloadSceneAsync(GetSceneByName(sceneName)); }
        public static AsyncOperation UnloadSceneAsync(int sceneBuildIndex) { return UnloadSceneAsync(GetSceneByBuildIndex(sceneBuildIndex)); }
        /// <summary>
        /// The options argument is ignored here, while Unity honours UnloadAllEmbeddedSceneObjects.
        /// </summary>
        public static AsyncOperation UnloadSceneAsync(Scene scene, UnloadSceneOptions options) { return UnloadSceneAsync(scene); }
        public static AsyncOperation UnloadSceneAsync(Scene scene)
        {
            var d = scene.Data;
            if (d == null || !d.loaded) return null;
            // Unloading happens at once inside this call, and an already completed operation is
            // returned; Unity unloads over later frames.
            Unload(d);
            if (active == scene)
            {
                var next = scenes.LastOrDefault(s => s.loaded && s.buildIndex != -1);
                if (next != null) active = new Scene { handleValue = next.handle };
            }
            var op = new AsyncOperation(); op.Complete();
            return op;
        }
        [Obsolete] public static bool UnloadScene(string sceneName) { return UnloadSceneAsync(sceneName) != null; }
        /// <summary>
        /// Any object is accepted here and its root is moved; Unity only accepts root objects.
        /// </summary>
        public static void MoveGameObjectToScene(GameObject go, Scene scene) { go.transform.root.gameObject.sceneValue = scene; }
        /// <summary>
        /// Scenes created here get build index -2; Unity gives created scenes -1.
        /// </summary>
        public static Scene CreateScene(string sceneName) { var s = Create(sceneName, -2); Find(s.handleValue).loaded = true; return s; }
    }
}
