/*
 * Context for opening the video service, built either from a playlist or from a video catalog with
 * a selected container. Fields that the chosen constructor does not set stay null. Both
 * constructors take an exit callback.
 */
using UnityEngine.Events;

namespace PeldaNor.Services.Video
{
    public class VideoServiceContext : IAppServiceContext
    {
        public VideoPlayList VideoList;
        public UnityAction OnExit;
        public VideoCatalog VideoCatalog;
        public CatalogContainer SelectedContainer;

        public VideoServiceContext(VideoPlayList vList, UnityAction onExit)
        {
            VideoList = vList;
            OnExit = onExit;
        }

        public VideoServiceContext(VideoCatalog vCatalog, CatalogContainer container, UnityAction onExit)
        {
            VideoCatalog = vCatalog;
            OnExit = onExit;
            SelectedContainer = container;
        }
    }
}
