using System.IO;
using System.Threading;
using PeldaNor;
using PeldaNorPlayer;
using PeldaNorServer;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using Xunit;

namespace Tests
{
    public class NavigationTests
    {
        /// <summary>
        /// The navigator's transition ends in the frame the store's does: the back key pressed in the first
        /// frame after the surprise collection opened leaves it for the hub, in the store and in the scene.
        /// </summary>
        [Fact]
        public void BackRightAfterAContentOpensLeavesItForTheHub()
        {
            UnityMain.Run(() =>
            {
                Application.streamingAssetsPath = Path.Combine(Application.persistentDataPath, "StreamingAssets");
                using var server = LoopbackServer.StartForApp(EngineHost.ProjectRoot, Application.streamingAssetsPath);
                StartScenes.Register();
                SurpriseryScenes.Register();
                DBManager.Instance.AddSetting("AcceptedARWarning", true);
                SceneManager.LoadScene(MKConstants.BootstrapSceneName);
                Assert.True(EngineHost.RunUntil(() => { Thread.Sleep(1); return HubNavigatorStore.InstanceExists && HubNavigatorStore.Instance.Islands != null; }, 3000));
                StartScenes.FinishCameraIntro();
                Assert.True(EngineHost.RunUntil(() => HubNavigatorStore.IntroAlreadySeen, 600));

                PointerInput.Tap(UserInput.Find("Hub Canvas/Level 1/Back Layer/SurpriseryButton"), EngineHost.Step);
                Assert.True(EngineHost.RunUntil(() => { Thread.Sleep(1); return SceneManager.GetActiveScene().name == MKConstants.SurpriseryScene && !AppNavigationStore.Instance.IsTransitioning; }, 600));
                UserInput.Back();

                Assert.Equal(ContentType.Hub, AppNavigationStore.Instance.ActiveContent.ContentType);
                Assert.Equal(StartScenes.HubScene, SceneManager.GetActiveScene().name);
            });
        }
    }
}
