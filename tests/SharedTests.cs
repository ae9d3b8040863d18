using System.IO;
using System.Reflection;
using MKExternal;
using PeldaNor;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class SharedTests
    {
        public class CountingManager : UnitySingleton<CountingManager>
        {
            public static int Initialized;
            protected override void Initialize() { Initialized++; base.Initialize(); }
        }

        [Fact]
        public void ContentRunWithoutHostGetsTheTestersContextAndStars()
        {
            UnityMain.Run(() =>
            {
                // What a content store does on start when no host has set the bridge.
                var bridge = MKExternalInterface.Instance;
                MKInterfaceTester.Instance.Initialize();
                MKInterfaceTester.Instance.SaveFolder = "KidsRoom";

                MKAppContextData context = bridge.GetAppContext();
                Assert.Equal(1, context.ChildID);
                Assert.Equal(Application.persistentDataPath + "/ContentManager/KidsRoom/", context.ContentSavePath);
                Assert.True(Directory.Exists(context.ContentSavePath));

                MKInterfaceTester.Instance.StarCount = 500;
                Assert.Equal(500, bridge.GetStars());
                bridge.UseStars(120, "unlock");
                Assert.Equal(380, bridge.GetStars());
                bridge.AddStars(20, "reward");
                Assert.Equal(400, bridge.GetStars());

                // The tester itself spends without a check (its own comment says so): the
                // contents refuse by asking GetStars first, so a 600-star unlock leaves 400.
                int cost = 600;
                if (bridge.GetStars() >= cost) bridge.UseStars(cost, "too dear");
                Assert.Equal(400, bridge.GetStars());

                bridge.TrackAnalyticsEvent("KidsRoom", "Opened");
                bool granted = false;
                bridge.RequestPermission(RequestPermissionType.Camera, () => granted = true, null);
                Assert.True(granted);
            });
        }

        [Fact]
        public void BothSingletonSpellingsGiveOneInstanceMadeFromItsPrefabOrANewGameObject()
        {
            UnityMain.Run(() =>
            {
                // The prefab as the app ships it: the language manager with its string hub.
                var hub = ScriptableObject.CreateInstance<MKLocalizationHub>();
                hub.LocalizationData["en"] = new LocalizationData { { "HELLO", "Hello" } };
                hub.LocalizationData["pt"] = new LocalizationData { { "HELLO", "Olá" } };
                var prefab = new GameObject("MK Language Manager");
                prefab.SetActive(false);
                var template = prefab.AddComponent<MKLanguageManager>();
                typeof(MKLanguageManager).GetField("_Hub", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(template, hub);
                Resources.Register("Prefabs/MK Language Manager", prefab);

                var manager = UnitySingleton<MKLanguageManager>.Instance;
                Assert.NotSame(template, manager);
                Assert.Same(manager, Singleton<MKLanguageManager>.Instance);
                Assert.True(Singleton<MKLanguageManager>.HasInstance);
                Assert.Single(Object.FindObjectsOfType<MKLanguageManager>());
                Assert.Equal("Hello", manager.GetTextValue("HELLO"));
                Singleton<MKLanguageManager>.Instance.ChangeLanguage("pt");
                Assert.Equal("Olá", UnitySingleton<MKLanguageManager>.Instance.GetTextValue("HELLO"));

                // Without [Prefab]: a new GameObject, initialized once; a second copy removes itself.
                CountingManager.Initialized = 0;
                var counting = Singleton<CountingManager>.Instance;
                Assert.Same(counting, UnitySingleton<CountingManager>.Instance);
                Assert.Equal("CountingManager", counting.gameObject.name);
                new GameObject("copy").AddComponent<CountingManager>();
                EngineHost.Step();
                Assert.Single(Object.FindObjectsOfType<CountingManager>());
                Assert.Equal(1, CountingManager.Initialized);

                Object.Destroy(counting.gameObject);
                EngineHost.Step();
                Assert.False(CountingManager.HasInstance);
                Assert.NotSame(counting, CountingManager.Instance);
                Assert.Equal(2, CountingManager.Initialized);
            });
        }
    }
}
