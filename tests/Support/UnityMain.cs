using System;
using System.Collections.Concurrent;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading;
using UnityEngine;

namespace Tests
{
    /// <summary>
    /// Runs test bodies on one thread, as Unity runs scripts on its main thread: the dispatchers
    /// drop actions from any thread but the one that first touched them.
    /// </summary>
    public static class UnityMain
    {
        static readonly BlockingCollection<Action> work = new BlockingCollection<Action>();
        static readonly Thread thread;
        static bool stuck;

        static UnityMain()
        {
            thread = new Thread(() => { foreach (var a in work.GetConsumingEnumerable()) a(); }) { IsBackground = true, Name = "Unity main" };
            thread.Start();
        }

        /// <summary>
        /// A fresh app holds no destroyed stores: a persistent store stays registered when its
        /// object goes, as it does when the app quits, so each test starts without those, and
        /// without the stores the tests themselves registered.
        /// </summary>
        static void ClearDispatchers()
        {
            foreach (var asm in AppDomain.CurrentDomain.GetAssemblies())
            {
                if (asm.IsDynamic || !(asm.GetName().Name == "PeldaNor" || asm.GetName().Name == "Tests")) continue;
                foreach (var t in asm.GetTypes())
                {
                    if (t.IsAbstract || t.IsGenericTypeDefinition || t.BaseType == null || !t.BaseType.IsGenericType) continue;
                    if (t.BaseType.GetGenericTypeDefinition() != typeof(FluxUnity.FluxDispatcher<>)) continue;
                    var instance = t.BaseType.GetProperty("Instance").GetValue(null) as FluxUnity.IFluxDispatcher;
                    var stores = t.BaseType.GetField("_StoreList", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(instance) as System.Collections.IDictionary;
                    var dead = new System.Collections.Generic.List<int>();
                    foreach (System.Collections.DictionaryEntry e in stores)
                        if ((e.Value is UnityEngine.Object o && o == null) || e.Value.GetType().Assembly == typeof(UnityMain).Assembly) dead.Add((int)e.Key);
                    foreach (var id in dead) stores.Remove(id);
                }
            }
        }

        /// <summary>
        /// The app's navigation store lives for the whole run: a scene change that an earlier test
        /// left open would block every later start, so a fresh app begins with none.
        /// </summary>
        static void EndPendingTransition()
        {
            if (PeldaNor.MKDispatcher.Instance.GetStore(1) is PeldaNor.AppNavigationStore navigation && navigation.IsTransitioning)
                typeof(PeldaNor.AppNavigationStore).GetProperty("IsTransitioning").SetValue(navigation, false);
        }

        /// <summary>The exceptions the app logs while the action runs.</summary>
        public static System.Collections.Generic.List<string> Exceptions(Action action)
        {
            var errors = new System.Collections.Generic.List<string>();
            Application.LogCallback log = (text, stack, type) => { if (type == LogType.Exception) errors.Add(text); };
            Application.logMessageReceived += log;
            try { action(); }
            finally { Application.logMessageReceived -= log; }
            return errors;
        }

        /// <summary>Runs the body on the main thread after a fresh engine and data folder.</summary>
        public static void Run(Action body, bool fresh = true)
        {
            if (stuck) throw new InvalidOperationException("an earlier test's body still holds the main thread");
            Exception error = null;
            using (var done = new ManualResetEventSlim())
            {
                work.Add(() =>
                {
                    try
                    {
                        if (fresh)
                        {
                            EngineHost.Reset();
                            ClearDispatchers();
                            EndPendingTransition();
                            Application.streamingAssetsPath = null;
                            Application.persistentDataPath = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "PeldaNorTests", Guid.NewGuid().ToString("N"));
                        }
                        body();
                    }
                    catch (Exception e) { error = e; }
                    finally { done.Set(); }
                });
                if (!done.Wait(TimeSpan.FromMinutes(3)))
                {
                    stuck = true;
                    throw new TimeoutException("the test's body did not end in 3 minutes");
                }
            }
            if (error != null) ExceptionDispatchInfo.Capture(error).Throw();
        }
    }
}
