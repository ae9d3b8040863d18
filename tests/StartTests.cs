using PeldaNor;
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
                try
                {
                    StartScenes.Register();
                    DBManager.Instance.AddSetting("number_of_sessions", 4);

                    SceneManager.LoadScene(MKConstants.BootstrapSceneName);
                    bool warned = false;
                    bool opened = EngineHost.RunUntil(() =>
                    {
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
                    Assert.Equal(5, DBManager.Instance.GetSetting("number_of_sessions", 0));
                    Assert.True(DBManager.Instance.GetSetting("AcceptedARWarning", false));
                }
                finally
                {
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
