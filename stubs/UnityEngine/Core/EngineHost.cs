// Stand-in for the Unity player loop: the frame loop that the player and the tests step, and the lifecycle messages.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static partial class EngineHost
    {
        internal static readonly List<GameObject> gameObjects = new List<GameObject>();
        internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        internal static readonly List<ScriptableObject> scriptableObjects = new List<ScriptableObject>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal static readonly List<Object> pendingDestroy = new List<Object>();
        static readonly List<Timer> timers = new List<Timer>();
        static readonly Dictionary<Type, Dictionary<string, MethodInfo>> methodCache = new Dictionary<Type, Dictionary<string, MethodInfo>>();
        static string projectRoot;

        /// <summary>Seconds one Step advances the clock by default.</summary>
        public static float FrameTime { get; set; } = 1f / 30f;

        /// <summary>Actions run at the start of each frame (before Update): the host's hook for outside libraries.</summary>
        public static event Action BeforeUpdate;

        /// <summary>The folder that holds 001_PeldaNor (searched upwards from the program's folder unless set).</summary>
        public static string ProjectRoot
        {
            get
            {
                if (projectRoot != null) return projectRoot;
                foreach (var start in new[] { AppContext.BaseDirectory, Directory.GetCurrentDirectory() })
                    for (var d = new DirectoryInfo(start); d != null; d = d.Parent)
                        if (Directory.Exists(Path.Combine(d.FullName, "001_PeldaNor"))) return projectRoot = d.FullName;
                return projectRoot = Directory.GetCurrentDirectory();
            }
            set { projectRoot = value; }
        }

        sealed class Timer
        {
            public MonoBehaviour target; public string method; public Action action;
            public float due; public float repeat;
        }

        internal static IEnumerable<GameObject> AllGameObjects() { return gameObjects.Where(g => !g.destroyed).ToList(); }

        // ---------------- frame loop ----------------
        public static void Step() { Step(FrameTime); }
        public static void Step(float dt)
        {
            Time.frameCount++;
            Time.unscaledDeltaTime = dt;
            Time.unscaledTime += dt;
            // There is no clamp: a long dt passes into deltaTime whole, where Unity caps it at
            // Time.maximumDeltaTime.
            Time.deltaTime = dt * Time.timeScale;
            Time.time += Time.deltaTime;

            SceneManager.ProcessPending();
            RunStarts();
            BeforeUpdate?.Invoke();
            // FixedUpdate and the physics step run exactly once per Step with the frame's scaled
            // deltaTime, while Unity runs them zero or more times per frame on a fixed timestep.
            Broadcast("FixedUpdate");
            PhysicsStep.Run(Time.deltaTime);
            Broadcast("Update");
            RunTimers();
            RunCoroutines(false);
            Broadcast("LateUpdate");
            RunCoroutines(true);
            FlushDestroy();
        }

        public static void Run(int frames) { for (int i = 0; i < frames; i++) Step(); }

        public static bool RunUntil(Func<bool> condition, int maxFrames = 1000)
        {
            for (int i = 0; i < maxFrames; i++)
            {
                if (condition()) return true;
                Step();
            }
            return condition();
        }

        /// <summary>Destroys every object and clears scenes, timers and the clock: tests call it first.</summary>
        public static void Reset()
        {
            // an OnDestroy may make new objects: destroy until none is left
            for (int pass = 0; pass < 5 && gameObjects.Any(g => !g.destroyed); pass++)
                foreach (var go in gameObjects.ToList()) if (!go.destroyed && go.transform.parent == null) go.DestroyNow();
            gameObjects.Clear(); behaviours.Clear(); coroutines.Clear(); pendingDestroy.Clear(); timers.Clear();
            scriptableObjects.Clear();
            BeforeUpdate = null;
            SceneManager.Reset();
            Time.Reset();
            PhysicsStep.Reset();
            ResetDevices();
            Debug.unityLogger.logEnabled = true;
        }

        /// <summary>Sends OnApplicationQuit to every behaviour, as the player does when it closes.</summary>
        public static void Quit() { Broadcast("OnApplicationQuit", true); Application.isQuitting = true; }

        /// <summary>The set-up that runs when SceneManager loads the scene of that name (the objects the scene holds).</summary>
        public static void RegisterScene(string name, Action setUp) { SceneManager.registered[name] = setUp; }

        /// <summary>A system dialog (a permission prompt) pauses the app; it resumes on the next frame, as on a device.</summary>
        public static void ShowSystemDialog()
        {
            SendToActive("OnApplicationPause", true);
            Schedule(0f, () => SendToActive("OnApplicationPause", false));
        }

        static void SendToActive(string message, object value)
        {
            foreach (var b in behaviours.ToList())
                if (b.isActiveAndEnabled) SendTo(b, message, value);
        }

        internal static void Schedule(float delay, Action action) { timers.Add(new Timer { action = action, due = Time.time + delay, repeat = -1f }); }

        static void RunStarts()
        {
            foreach (var b in behaviours.ToList())
                if (!b.started && b.isActiveAndEnabled)
                {
                    b.started = true;
                    Call(b, "Start");
                }
        }

        static void Broadcast(string message, bool includeInactive = false)
        {
            foreach (var b in behaviours.ToList())
                if (includeInactive ? !b.destroyed : (b.isActiveAndEnabled && (b.started || message == "OnApplicationQuit")))
                    Call(b, message);
        }

        static void RunTimers()
        {
            foreach (var t in timers.ToList())
            {
                if (Time.time < t.due) continue;
                if (t.action != null) { timers.Remove(t); t.action(); continue; }
                if (t.target == null || t.target.destroyed) { timers.Remove(t); continue; }
                if (t.repeat >= 0f) t.due += Math.Max(t.repeat, 0.0001f); else timers.Remove(t);
                if (t.target.isActiveAndEnabled || t.repeat < 0f) SendTo(t.target, t.method, null);
            }
        }

        static void RunCoroutines(bool endOfFrame)
        {
            foreach (var co in coroutines.ToList())
            {
                if (co.finished) { coroutines.Remove(co); continue; }
                if (endOfFrame ? co.WaitsForEndOfFrame : co.Ready())
                {
                    co.waitingOn = null;
                    co.Advance();
                }
                if (co.finished) coroutines.Remove(co);
            }
        }

        static void FlushDestroy()
        {
            while (pendingDestroy.Count > 0)
            {
                var list = pendingDestroy.ToList();
                pendingDestroy.Clear();
                foreach (var o in list) o.DestroyNow();
            }
        }

        // ---------------- lifecycle ----------------
        internal static void AwakeAndEnable(Component c)
        {
            if (!c.awoken)
            {
                c.awoken = true;
                if (c is MonoBehaviour mb) Call(mb, "Awake");
            }
            if (c is Behaviour b && b.enabled && !c.destroyed && c.gameObject.activeInHierarchy) Enable(b);
        }

        internal static void Enable(Behaviour b)
        {
            if (b.enabledCalled) return;
            b.enabledCalled = true;
            if (b is MonoBehaviour mb) Call(mb, "OnEnable");
        }

        internal static void Disable(Behaviour b)
        {
            if (!b.enabledCalled) return;
            b.enabledCalled = false;
            if (b is MonoBehaviour mb) Call(mb, "OnDisable");
        }

        internal static void OnBecameActive(GameObject root)
        {
            foreach (var go in root.SelfAndDescendants().ToList())
            {
                if (go.destroyed || !go.activeInHierarchy) continue;
                foreach (var c in go.components.ToList())
                    if (!c.destroyed && go.activeInHierarchy) AwakeAndEnable(c);
            }
        }

        internal static void OnBecameInactive(GameObject root)
        {
            foreach (var go in root.SelfAndDescendants().ToList())
                foreach (var c in go.components.ToList())
                {
                    if (c is Behaviour b) Disable(b);
                    if (c is MonoBehaviour mb) foreach (var co in mb.coroutines.ToList()) co.Stop();
                }
        }

        internal static void DestroyComponent(Component c, bool wasActive)
        {
            if (c.destroyed) return;
            if (c is Behaviour b && wasActive) Disable(b);
            if (c is MonoBehaviour mb)
            {
                foreach (var co in mb.coroutines.ToList()) co.Stop();
                if (c.awoken) Call(mb, "OnDestroy");
                behaviours.Remove(mb);
                timers.RemoveAll(t => t.target == mb);
            }
            c.destroyed = true;
        }

        // ---------------- messages by name ----------------
        internal static MethodInfo FindMethod(Type type, string name, int argCount)
        {
            lock (methodCache)
            {
                if (!methodCache.TryGetValue(type, out var byName)) methodCache[type] = byName = new Dictionary<string, MethodInfo>();
                string key = name + "/" + argCount;
                if (byName.TryGetValue(key, out var cached)) return cached;
                MethodInfo found = null;
                for (var t = type; t != null && found == null; t = t.BaseType)
                    found = t.GetMethods(BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .FirstOrDefault(m => m.Name == name && m.GetParameters().Length == argCount && !m.IsGenericMethodDefinition);
                if (found == null && argCount == 1) found = FindMethod(type, name, 0);
                byName[key] = found;
                return found;
            }
        }

        internal static void Call(MonoBehaviour target, string message)
        {
            var m = FindMethod(target.GetType(), message, 0);
            if (m == null || m.GetParameters().Length != 0) return;
            Invoke(target, m, null);
        }

        internal static bool SendTo(MonoBehaviour target, string method, object value)
        {
            var m = FindMethod(target.GetType(), method, value == null ? 0 : 1);
            if (m == null && value == null) m = FindMethod(target.GetType(), method, 1);
            if (m == null) return false;
            var ps = m.GetParameters();
            object[] args = ps.Length == 0 ? null : new[] { value ?? (ps[0].ParameterType.IsValueType ? Activator.CreateInstance(ps[0].ParameterType) : null) };
            Invoke(target, m, args);
            return true;
        }

        static void Invoke(MonoBehaviour target, MethodInfo m, object[] args)
        {
            try
            {
                var result = m.Invoke(m.IsStatic ? null : target, args);
                if (result is System.Collections.IEnumerator routine && m.Name == "Start" && target.gameObject.activeInHierarchy)
                    target.StartCoroutine(routine);
            }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
        }

        internal static void AddInvoke(MonoBehaviour target, string method, float time, float repeat)
        {
            timers.Add(new Timer { target = target, method = method, due = Time.time + time, repeat = repeat });
        }

        internal static void CancelInvoke(MonoBehaviour target, string method)
        {
            timers.RemoveAll(t => t.target == target && (method == null || t.method == method));
        }

        internal static bool IsInvoking(MonoBehaviour target, string method)
        {
            return timers.Any(t => t.target == target && (method == null || t.method == method));
        }
    }
}
