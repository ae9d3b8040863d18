using System;
using System.IO;
using PeldaNor;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The app from its bootstrap scene, offline, with one content's (empty) bundle and its scenes
    /// registered, then opens the content as the hub does, up to its entry scene.
    /// </summary>
    public static class ContentFromHub
    {
        public static void Open(ContentType type, int contentId, string bundle, string entryScene, Action registerScenes)
        {
            string streaming = Path.Combine(Application.persistentDataPath, "StreamingAssets");
            string folder = Path.Combine(streaming, MKConstants.AssetBundlesFolder, AssetBundles.Utility.GetPlatformName());
            Directory.CreateDirectory(folder);
            File.Copy(Path.Combine(EngineHost.ProjectRoot, "001_PeldaNor", "StreamingAssets", "ServerLinks.txt"), Path.Combine(streaming, "ServerLinks.txt"));
            System.IO.Compression.ZipFile.Open(Path.Combine(folder, bundle), System.IO.Compression.ZipArchiveMode.Create).Dispose();
            Application.streamingAssetsPath = streaming;

            PeldaNorPlayer.StartScenes.Register();
            registerScenes();
            DBManager.Instance.AddSetting("AcceptedARWarning", true);
            // The app is offline; the content's versions are those the content manager saved last time.
            DBManager.Instance.AddSetting("CMRemote", "{\"contentlist\":[{\"contentid\":" + contentId + ",\"versionlist\":[{\"codeversion\":1,\"assetversion\":1,\"url\":\"\",\"resource_url\":\"\"}]}]}");
            SceneManager.LoadScene(MKConstants.BootstrapSceneName);
            Assert.True(EngineHost.RunUntil(() => SceneManager.GetActiveScene().name == PeldaNorPlayer.StartScenes.HubScene && !AppNavigationStore.Instance.IsTransitioning, 3000));
            // The country's catalog lists the game (the fallback catalog of an offline start has none).
            var items = CatalogStore.Catalog.CatalogItems;
            items.Add(new CatalogContent(90, bundle, bundle, null, null, null, null, null, 3, contentId, null, false));
            ContentManager.Instance.RefreshContentInfoAvailability(items);
            Assert.Equal(ContentState.Ready, ContentManager.Instance.GetState(type));
            ContentManager.OpenContent(type);
            Assert.True(EngineHost.RunUntil(() => SceneManager.GetActiveScene().name == entryScene && !AppNavigationStore.Instance.IsTransitioning, 600));
            Assert.Equal(type, AppNavigationStore.Instance.ActiveContent.ContentType);
        }
    }
}
