/*
 * Checks shared engine pieces inside UnityMain.Run: the MKExternalInterface bridge falling back to
 * MKInterfaceTester when no host set it, both singleton spellings (Singleton<T> and
 * UnitySingleton<T>) with and without a registered prefab, content data saved under its context's
 * save path, MKLocalizationHub's dictionaries after a JsonUtility round trip, and a
 * Coroutine<bool> that keeps the first bool its routine yields. Singletons outlive a test, so
 * values a test changes, such as StarCount and CountingManager.Initialized, are set back or reset
 * before use, and EngineHost.Step runs a frame so destroys take effect.
 */
using System.Collections;
using System.IO;
using System.Reflection;
using FlyAngry;
using MKExternal;
using PeldaNor;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class SharedTests
    {
        /// <summary>
        /// Counts Initialize calls in a static field so the test can see how many instances were
        /// initialized.
        /// </summary>
        public class CountingManager : UnitySingleton<CountingManager>
        {
            public static int Initialized;
            /// <summary>
            /// Counts first, then still runs the base initialization.
            /// </summary>
            protected override void Initialize() { Initialized++; base.Initialize(); }
        }

        [Fact]
        public void ContentRunWithoutHostGetsTheTestersContextAndStars()
        {
            UnityMain.Run(() =>
            {
                // No host has set the bridge: the content's store falls back to the tester.
                var bridge = MKExternalInterface.Instance;
                // Cleared, so the content store must install the fallback; the assert below checks
                // that it did.
                bridge.GetAppContext = null;
                MKInterfaceTester.Instance.StarCount = 500;
                var navigation = GameNavigationStore.Instance;
                ABDispatcher.Instance.Clear();
                ABDispatcher.Instance.RegisterStore(navigation);
                var content = FlyAngryConfigurationStore.Instance;

                Assert.NotNull(bridge.GetAppContext);
                // The fallback context gives child 1, seen as the number 1 and the string "1".
                Assert.Equal(1, content.AppContextData.ChildID);
                Assert.Equal("1", content.ChildID);
                Assert.True(Directory.Exists(content.AppContextData.ContentSavePath));
                Assert.Equal(500, bridge.GetStars());

                // Stars go to an unlock the balance covers; one it does not cover is refused.
                ABDispatcher.Instance.Dispatch(new UnlockFlierStar { FlierInfo = new StarUnlockFlierInfo { FlierType = FlierType.Red, Cost = 120 } });
                // 500 stars minus a cost of 120 leaves 380.
                Assert.Equal(380, bridge.GetStars());
                ABDispatcher.Instance.Dispatch(new UnlockFlierStar { FlierInfo = new StarUnlockFlierInfo { FlierType = FlierType.Blue, Cost = 381 } });
                // A cost of 381 exceeds the 380 left: the balance is unchanged and no Blue flier
                // data is stored.
                Assert.Equal(380, bridge.GetStars());
                Assert.Null(content.PersistentData.GetFlierData(FlierType.Blue));

                bridge.TrackAnalyticsEvent("AngryBirds", "Opened");
                // Set back to 500 because MKInterfaceTester.Instance is shared with later tests.
                MKInterfaceTester.Instance.StarCount = 500;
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
                // The prefab is kept inactive as a template.
                prefab.SetActive(false);
                var template = prefab.AddComponent<MKLanguageManager>();
                // _Hub is a non-public field, set by reflection.
                typeof(MKLanguageManager).GetField("_Hub", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(template, hub);
                // Registered at the path the singleton loads its prefab from.
                Resources.Register("Prefabs/MK Language Manager", prefab);

                var manager = UnitySingleton<MKLanguageManager>.Instance;
                // The singleton is a copy made from the prefab, not the template component.
                Assert.NotSame(template, manager);
                Assert.Same(manager, Singleton<MKLanguageManager>.Instance);
                Assert.True(Singleton<MKLanguageManager>.HasInstance);
                // Both spellings share one instance, and only one exists in the scene.
                Assert.Single(Object.FindObjectsOfType<MKLanguageManager>());
                Assert.Equal("Hello", manager.GetTextValue("HELLO"));
                Singleton<MKLanguageManager>.Instance.ChangeLanguage("pt");
                // A language change through one spelling is seen through the other.
                Assert.Equal("Olá", UnitySingleton<MKLanguageManager>.Instance.GetTextValue("HELLO"));

                // Without [Prefab]: a new GameObject, initialized once; a second copy removes itself.
                CountingManager.Initialized = 0;
                var counting = Singleton<CountingManager>.Instance;
                Assert.Same(counting, UnitySingleton<CountingManager>.Instance);
                // With no prefab the new GameObject is named after the type.
                Assert.Equal("CountingManager", counting.gameObject.name);
                new GameObject("copy").AddComponent<CountingManager>();
                // One frame lets the second copy remove itself; Initialized stays 1.
                EngineHost.Step();
                Assert.Single(Object.FindObjectsOfType<CountingManager>());
                Assert.Equal(1, CountingManager.Initialized);

                Object.Destroy(counting.gameObject);
                EngineHost.Step();
                // After the destroy and a frame, HasInstance is false; Instance then makes a new
                // object, initialized again, so the count reaches 2.
                Assert.False(CountingManager.HasInstance);
                Assert.NotSame(counting, CountingManager.Instance);
                Assert.Equal(2, CountingManager.Initialized);
            });
        }

        [Fact]
        public void ContentDataIsSavedInTheFolderItsContextNamesAndComesBack()
        {
            UnityMain.Run(() =>
            {
                MKInterfaceTester.Instance.Initialize();
                // The save path used below comes from this folder name.
                MKInterfaceTester.Instance.SaveFolder = "KidsRoom";
                var context = MKExternalInterface.Instance.GetAppContext();

                var data = CalraTra.KidsRoom_PersistentData.Load(context, "KidsRoom_1");
                Assert.False(data.ExistsInDisk);
                data.SetNavigationIndex(3);
                data.Save();
                // The file is named by the key plus ".json", appended directly to ContentSavePath.
                Assert.True(File.Exists(context.ContentSavePath + "KidsRoom_1.json"));

                var again = CalraTra.KidsRoom_PersistentData.Load(context, "KidsRoom_1");
                Assert.True(again.ExistsInDisk);
                // A second Load of the same key finds the file and reads back navigation index 3.
                Assert.Equal(3, again.LastNavigationIndex);
            });
        }

        [Fact]
        public void LanguageHubDictionariesSurviveUnitySerialization()
        {
            UnityMain.Run(() =>
            {
                var hub = ScriptableObject.CreateInstance<MKLocalizationHub>();
                hub.LocalizationData["en"] = new LocalizationData { { "PLAY", "Play" } };
                hub.LocalizationData["de"] = new LocalizationData { { "PLAY", "Spielen" } };

                var loaded = ScriptableObject.CreateInstance<MKLocalizationHub>();
                // Writes the hub to JSON and overwrites a new hub from it, so only what survives
                // serialization is in loaded.
                JsonUtility.FromJsonOverwrite(JsonUtility.ToJson(hub), loaded);
                // Language codes come back in the order they were added.
                Assert.Equal(new[] { "en", "de" }, loaded.GetLanguageCodes());
                // "DE" finds the "de" strings, so lookup ignores case.
                Assert.Equal("Spielen", loaded.GetLocalization("DE")["PLAY"]);
                // For a code with no strings the test expects the English text.
                Assert.Equal("Play", loaded.GetLocalization("fr")["PLAY"]);
            });
        }

        /// <summary>
        /// Starts Steps through StartCoroutine&lt;bool&gt; and keeps the handle whose Value tests
        /// read.
        /// </summary>
        public class Waiter : MonoBehaviour
        {
            public Coroutine<bool> Result;
            public void Begin() { Result = this.StartCoroutine<bool>(Steps()); }
            /// <summary>
            /// Yields null and a frame wait before true, then false; the later false must not
            /// replace the first bool.
            /// </summary>
            IEnumerator Steps() { yield return null; yield return new WaitForEndOfFrame(); yield return true; yield return false; }
        }

        [Fact]
        public void ValueCoroutineEndsWithTheFirstValueOfItsType()
        {
            UnityMain.Run(() =>
            {
                var waiter = new GameObject("waiter").AddComponent<Waiter>();
                waiter.Begin();
                // Before any frame runs, Value is still false.
                Assert.False(waiter.Result.Value);
                EngineHost.RunUntil(() => waiter.Result.Value, 10);
                Assert.True(waiter.Result.Value);
                EngineHost.Run(3);
                // Three more frames leave Value true: the false yielded after true is ignored.
                Assert.True(waiter.Result.Value);
            });
        }
    }
}
