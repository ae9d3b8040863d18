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
