using System.IO;
using System.Linq;
using System.Threading;
using PeldaNor;
using PeldaNorServer;
using PeldaNorPlayer;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Tests
{
    public class StartTests
    {
        [Fact]
        public void StartRunsBootstrapToTheHubAndCountsTheSession()
        {
            UnityMain.Run(() =>
            {
                // Online, as the player starts: the server stand-in on a free port, the links file pointing at it.
                Application.streamingAssetsPath = Path.Combine(Application.persistentDataPath, "StreamingAssets");
                var server = LoopbackServer.StartForApp(EngineHost.ProjectRoot, Application.streamingAssetsPath);
                try
                {
                    StartScenes.Register();

                    SceneManager.LoadScene(MKConstants.BootstrapSceneName);
                    bool warned = false;
                    bool opened = EngineHost.RunUntil(() =>
                    {
                        Thread.Sleep(1);
                        var box = StartScenes.ShownMessageBox();
                        if (box != null)
                        {
                            warned = true;
                            StartScenes.PressOk(box);
                        }
                        return SceneManager.GetActiveScene().name == StartScenes.HubScene;
                    }, 2000);

                    Assert.True(opened);
                    Assert.True(warned);
                    Assert.Same(ContentManager.Instance.ContentHubContentInfo, AppNavigationStore.Instance.ActiveContent);
                    Assert.Equal(ContentType.Hub, AppNavigationStore.Instance.ActiveContent.ContentType);
                    Assert.False(AppNavigationStore.Instance.IsTransitioning);
                    Assert.Equal(1, DBManager.Instance.GetSetting("number_of_sessions", 0));
                    Assert.True(DBManager.Instance.GetSetting("AcceptedARWarning", false));
                    // The first online session looked up its address and the deep-link footprint on this machine.
                    Assert.Contains(server.Received, r => r.StartsWith("IP_LOOKUP "));
                    Assert.Contains(server.Received, r => r.StartsWith("CHECK_DP_FOOTPRINT "));
                    Assert.True(EngineHost.RunUntil(() => { Thread.Sleep(1); return CatalogStore.Catalog.TimeStamp == 1700000000; }, 2000));
                    // The server's catalog lists every content, and the content manager's versions make each one available.
                    var contents = CatalogStore.Catalog.CatalogItems.OfType<CatalogContent>().Select(c => ContentManager.Instance.GetContentType(c.ContentID).Value).ToList();
                    Assert.Equal(18, contents.Distinct().Count());
                    Assert.DoesNotContain(ContentState.Unavailable, contents.Select(ContentManager.Instance.GetState));
                }
                finally
                {
                    server.Stop();
                    Application.streamingAssetsPath = null;
                    // Scene stores stay registered with the dispatcher after the next engine reset
                    // destroys them; unregister them so that later tests do not reach them.
                    for (int id = 0; id <= ActionLog.StoreID; id++)
                    {
                        var store = MKDispatcher.Instance.GetStore(id);
                        if (store is MonoBehaviour || store is ActionLog)
                            MKDispatcher.Instance.UnregisterStore(store);
                    }
                }
            });
        }
    }
}
