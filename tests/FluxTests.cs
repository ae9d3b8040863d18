/*
 * Checks the FluxUnity dispatcher and its store, observer and renderer base classes inside
 * UnityMain.Run, plus the older global::Flux dispatcher. The test stores route to
 * TestDispatcher.Instance, one shared instance, so tests call Clear before use to drop stores left
 * registered. A dispatched action reaches each registered store's OnDispatch. SceneStore answers
 * Ping by emitting Changed, which reaches its observers and renderers through Refresh.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using FluxUnity;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Tests
{
    public class FluxTests
    {
        public class TestDispatcher : FluxDispatcher<TestDispatcher> { }
        public class Ping : IFluxAction { }
        public class Changed : IFluxEvent { }

        /// <summary>
        /// A plain, non-MonoBehaviour store that appends "store" plus its id to a shared log on
        /// every dispatch, so the log order shows delivery order.
        /// </summary>
        class RecordingStore : IFluxStore
        {
            readonly List<string> log; readonly int id;
            public RecordingStore(int id, List<string> log) { this.id = id; this.log = log; }
            public int FluxStoreID { get { return id; } }
            public IFluxDispatcher Dispatcher { get { return TestDispatcher.Instance; } }
            public void OnDispatch(IFluxAction action) { log.Add("store" + id); }
            public void RegisterObserver(IFluxStoreObserver o) { }
            public void UnregisterObserver(IFluxStoreObserver o) { }
        }

        public class SceneStore : FluxBaseMonoBehaviourStore<SceneStore>
        {
            public int initialized;
            public override int FluxStoreID { get { return 10; } }
            public override IFluxDispatcher Dispatcher { get { return TestDispatcher.Instance; } }
            /// <summary>
            /// Counts calls before running the base initialization, so the singleton test can check
            /// it ran once.
            /// </summary>
            protected override void Initialize() { initialized++; base.Initialize(); }
            /// <summary>
            /// Only Ping emits Changed; any other action produces no event.
            /// </summary>
            public override void OnDispatch(IFluxAction action) { if (action is Ping) EmitChanges(new Changed()); }
        }

        public class AppStore : FluxBaseMonoBehaviourPersistentStore<AppStore>
        {
            public override int FluxStoreID { get { return 11; } }
            public override IFluxDispatcher Dispatcher { get { return TestDispatcher.Instance; } }
            public override void OnDispatch(IFluxAction action) { }
        }

        public class Observer : IFluxStoreObserver
        {
            public readonly List<IFluxEvent> seen = new List<IFluxEvent>();
            public Action onRefresh;
            /// <summary>
            /// onRefresh runs after the event is recorded, letting a test act from inside a
            /// refresh.
            /// </summary>
            public void Refresh(IFluxEvent e) { seen.Add(e); onRefresh?.Invoke(); }
        }

        public class SceneRenderer : FluxBaseMonoBehaviourRenderer
        {
            public int refreshes;
            public override IFluxStore Store { get { return SceneStore.Instance; } }
            /// <summary>
            /// Counts every Refresh the base class delivers from SceneStore.
            /// </summary>
            public override void Refresh(IFluxEvent transition) { refreshes++; }
        }

        /// <summary>
        /// Stores receive actions in ascending FluxStoreID order, not registration order, so id 2
        /// registered before id 1 still logs store1 first. A second store with id 2 throws
        /// Exception, and after id 2 is unregistered only store1 is logged.
        /// </summary>
        [Fact]
        public void DispatcherDeliversInStoreIdOrderOnceAndRefusesDuplicates()
        {
            UnityMain.Run(() =>
            {
                var d = TestDispatcher.Instance;
                d.Clear();
                var log = new List<string>();
                var second = new RecordingStore(2, log);
                d.RegisterStore(second);
                d.RegisterStore(new RecordingStore(1, log));
                Assert.Throws<Exception>(() => d.RegisterStore(new RecordingStore(2, log)));

                d.Dispatch(new Ping());
                Assert.Equal(new[] { "store1", "store2" }, log);

                d.UnregisterStore(second);
                log.Clear();
                d.Dispatch(new Ping());
                Assert.Equal(new[] { "store1" }, log);

                log.Clear();
                // A dispatch made from another thread reaches no store, leaving the log empty.
                var other = new Thread(() => d.Dispatch(new Ping()));
                other.Start(); other.Join();
                Assert.Empty(log);
                // Cleared again so the RecordingStores do not stay registered for later tests.
                d.Clear();
            });
        }

        [Fact]
        public void StoreRefreshesObserversAndAnObserverLeavingDuringRefreshDoesNotHideAnother()
        {
            UnityMain.Run(() =>
            {
                TestDispatcher.Instance.Clear();
                var store = SceneStore.Instance;
                var first = new Observer();
                var second = new Observer();
                store.RegisterObserver(first);
                store.RegisterObserver(second);
                // Registration alone refreshes each observer once with null.
                Assert.Equal(new IFluxEvent[] { null }, first.seen);

                // first unregisters itself while being refreshed, yet second must still get the
                // same Changed. Removing an observer mid-refresh must not skip the next one.
                first.onRefresh = () => store.UnregisterObserver(first);
                TestDispatcher.Instance.Dispatch(new Ping());
                Assert.IsType<Changed>(first.seen[1]);
                Assert.Equal(2, second.seen.Count);
                Assert.IsType<Changed>(second.seen[1]);

                // The next dispatch reaches only second, so the counts are 2 and 3.
                TestDispatcher.Instance.Dispatch(new Ping());
                Assert.Equal(2, first.seen.Count);
                Assert.Equal(3, second.seen.Count);
                store.Dispose();
            });
        }

        [Fact]
        public void MonoBehaviourStoresAreSingletonsAndOnlyPersistentOnesSurviveASceneChange()
        {
            UnityMain.Run(() =>
            {
                TestDispatcher.Instance.Clear();
                EngineHost.RegisterScene("Next", () => { });
                var store = SceneStore.Instance;
                Assert.Same(store, SceneStore.Instance);
                Assert.Equal(1, store.initialized);
                Assert.True(TestDispatcher.Instance.IsStoreRegistered(10));

                // A second SceneStore component is destroyed within one step. == on a Unity object
                // is true for a destroyed one, hence copy == null.
                var copy = new GameObject("copy").AddComponent<SceneStore>();
                EngineHost.Step();
                Assert.True(copy == null);
                Assert.Same(store, SceneStore.Instance);

                // Adding the renderer refreshes it once by itself. Each Ping adds one refresh, and
                // an inactive renderer gets none.
                var renderer = new GameObject("view").AddComponent<SceneRenderer>();
                Assert.Equal(1, renderer.refreshes);
                TestDispatcher.Instance.Dispatch(new Ping());
                Assert.Equal(2, renderer.refreshes);
                renderer.gameObject.SetActive(false);
                TestDispatcher.Instance.Dispatch(new Ping());
                Assert.Equal(2, renderer.refreshes);

                // AppStore, the persistent kind, survives the scene load and keeps id 11
                // registered, while SceneStore is destroyed and id 10 is unregistered.
                var app = AppStore.Instance;
                SceneManager.LoadScene("Next");
                EngineHost.Step();
                Assert.True(store == null);
                Assert.False(TestDispatcher.Instance.IsStoreRegistered(10));
                Assert.False(app == null);
                Assert.True(TestDispatcher.Instance.IsStoreRegistered(11));
                // Disposed here because it outlives scene changes.
                app.Dispose();
            });
        }

        [Fact]
        public void GenerationOneDispatcherDeliversEnumActionsToItsStores()
        {
            UnityMain.Run(() =>
            {
                // GenOneStore records the action type and then the payload for each action, so one
                // built without a payload shows as null: OPEN_PLANET, null, OPEN_SETTINGS, 7.
                var store = new GenOneStore();
                global::Flux.FluxDispatcher.Instance.RegisterStore(store);
                global::Flux.FluxDispatcher.Instance.Dispatch(new global::Flux.FluxAction(global::Flux.FluxActionType.OPEN_PLANET));
                global::Flux.FluxDispatcher.Instance.Dispatch(new global::Flux.FluxAction(global::Flux.FluxActionType.OPEN_SETTINGS, 7));
                global::Flux.FluxDispatcher.Instance.UnregisterStore(store);
                Assert.Equal(new object[] { global::Flux.FluxActionType.OPEN_PLANET, null, global::Flux.FluxActionType.OPEN_SETTINGS, 7 }, store.received);
            });
        }

        class GenOneStore : global::Flux.IFluxStore
        {
            public readonly List<object> received = new List<object>();
            public global::Flux.StoreType StoreType { get { return (global::Flux.StoreType)0; } }
            public void OnDispatch(global::Flux.FluxAction action) { received.Add(action.ActionType); received.Add(action.Payload); }
            public void RegisterObserver(global::Flux.IFluxStoreObserver observer) { }
            public void UnregisterObserver(global::Flux.IFluxStoreObserver observer) { }
        }
    }
}
