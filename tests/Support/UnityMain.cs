using System;
using System.Collections.Concurrent;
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

        static UnityMain()
        {
            thread = new Thread(() => { foreach (var a in work.GetConsumingEnumerable()) a(); }) { IsBackground = true, Name = "Unity main" };
            thread.Start();
        }

        /// <summary>
        /// A fresh app has no stores: persistent stores stay registered when their objects go, as
        /// they do when the app quits, so each test starts with empty dispatchers.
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
                    if (instance == null) continue;
                    // Plain stores register once, when first made, and live on: a fresh app has them.
                    var plain = new System.Collections.Generic.List<FluxUnity.IFluxStore>();
                    for (int id = 0; id < 100; id++)
                    {
                        var store = instance.GetStore(id);
                        if (store != null && !(store is UnityEngine.Object) && IsPlainStore(store.GetType()))
                            plain.Add(store);
                    }
                    instance.Clear();
                    plain.ForEach(instance.RegisterStore);
                }
            }
        }

        static bool IsPlainStore(Type t)
        {
            for (; t != null; t = t.BaseType)
                if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(FluxUnity.FluxBaseStore<>)) return true;
            return false;
        }

        /// <summary>Runs the body on the main thread after a fresh engine and data folder.</summary>
        public static void Run(Action body)
        {
            Exception error = null;
            using (var done = new ManualResetEventSlim())
            {
                work.Add(() =>
                {
                    try
                    {
                        EngineHost.Reset();
                        ClearDispatchers();
                        Application.persistentDataPath = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "PeldaNorTests", Guid.NewGuid().ToString("N"));
                        body();
                    }
                    catch (Exception e) { error = e; }
                    finally { done.Set(); }
                });
                done.Wait();
            }
            if (error != null) ExceptionDispatchInfo.Capture(error).Throw();
        }
    }
}
