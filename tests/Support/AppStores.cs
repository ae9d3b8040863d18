using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using FluxUnity;
using PeldaNor;
using UnityEngine;

namespace Tests
{
    /// <summary>
    /// The app's plain stores (AppNavigationStore and its kind) are made once per process, as once
    /// per app run; UnityMain empties the dispatchers before each test. A test that runs the app
    /// registers them again, without the observers of objects an earlier run destroyed, and reads
    /// the project's StreamingAssets unless it points elsewhere afterwards.
    /// </summary>
    public static class AppStores
    {
        public static void RegisterAgain()
        {
            Application.streamingAssetsPath = null;
            foreach (IFluxStore store in new IFluxStore[] { AppNavigationStore.Instance, AppConfigStore.Instance, LanguageStore.Instance, SurpriseryStore.Instance, OnBoardingStore.Instance })
            {
                if (!MKDispatcher.Instance.IsStoreRegistered(store.FluxStoreID))
                    MKDispatcher.Instance.RegisterStore(store);
                var observers = store.GetType().BaseType.GetField("_RendererList", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(store) as List<IFluxStoreObserver>;
                foreach (var observer in observers?.ToList() ?? new List<IFluxStoreObserver>())
                    if (observer is Object o && o == null)
                        store.UnregisterObserver(observer);
            }
        }
    }
}
