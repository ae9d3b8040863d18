/*
 * Holds the video section's state and turns dispatched actions into events for its renderers. On
 * start it reads the active service's context, loads the progress database and picks an opening
 * mode. CATALOG applies when the selected container holds sub-containers, so channels and videos
 * are browsed; SERVICE applies when a playlist plays straight away and closing the player leaves
 * the section. Invalid or empty contexts are logged and leave through the exit path. OnDispatch
 * then tracks the chosen channel and video, saves watch progress, restores seek positions, and
 * relays player, reward and finish notices.
 */
using FluxUnity;
using UnityEngine;

namespace PeldaNor.Services.Video
{

    /// <summary>
    /// A strongly negative execution order makes Unity run this component's callbacks before those
    /// with the default order, so the store is in place ahead of the renderers.
    /// </summary>
    [DefaultExecutionOrder(-1000)]
    public class VideoStore : FluxBaseMonoBehaviourStore<VideoStore>
    {
        /// <summary>
        /// Index reported by the last channel selection action; it is set only in CATALOG mode.
        /// </summary>
        public int ChannelDataIndex;
        public int VideoDataIndex { get; private set; }
        public VideoServiceContext Context { get; private set; }

        public CatalogContainer SelectedChannel { get; set; }

        public VideoContentDatabase Database { get; private set; }
        public VideoOpeningContext CurrentContext { get; private set; }
        public CategoriesScriptable VideoCategories;

        public override int FluxStoreID
        {
            get { return 7; }
        }
        public override IFluxDispatcher Dispatcher
        {
            get { return FluxDispatcher<MKDispatcher>.Instance; }
        }

        // some small initializations take place before continuing with the store's logic
        System.Collections.IEnumerator Start()
        {
            //getting context
            var payload = FluxBaseStore<AppNavigationStore>.Instance.ActiveService.ServiceContext;

            // Waiting one frame lets renderers register as observers in their own Start before the
            // first events are emitted.
            yield return null;

            if (payload is VideoServiceContext)
            {
                Context = payload as VideoServiceContext;
                // The progress database serves every context: CATALOG reads the saved position,
                // SERVICE saves progress and reads the watched time back when a video ends.
                Database = new VideoContentDatabase(StoragePathProvider.GetStorageDirectoryPath(ContentType.UserManager));
                Database.LoadOrCreateDatabase();

                if (Context.VideoCatalog != null)
                {
                    // A catalog is accepted only with exactly six categories. Zero gets its own
                    // log message, and either failure exits the section.
                    if (Context.VideoCatalog.Catalog.Count == 0)
                    {
                        CrashlyticsThreadSafe.LogError("Video Catalog was empty of videos.");
                        SafeExitContent();
                    }
                    else if (Context.VideoCatalog.Catalog.Count != 6)
                    {
                        CrashlyticsThreadSafe.LogError("Video Catalog must have at least 6 Categories");
                        SafeExitContent();
                    }
                    else
                    {
                        //determines if the service is a menu or a single instance
                        bool isSingleItem = false;

                        // Any container among the selected items means the catalog is browsed by
                        // channel; a list of plain videos plays at once as a playlist.
                        foreach (ICatalogItem item in Context.SelectedContainer.CatalogItems)
                        {
                            if (item.ItemType == CatalogItemType.Container)
                            {
                                isSingleItem = true;
                                break;
                            }
                        }

                        if (isSingleItem)
                        {
                            CurrentContext = VideoOpeningContext.CATALOG;
                            EmitChanges(new VideoStoreInitializedEvent());
                        }
                        else
                        {
                            CurrentContext = VideoOpeningContext.SERVICE;

                            // The selected container is turned into a playlist, and playback
                            // starts from its first entry.
                            VideoPlayList playlist = Context.VideoCatalog.ConvertToVideoPlayList(Context.SelectedContainer);

                            EmitChanges(new VideoStoreInitializedEvent());
                            // The initialized event goes out before the playlist so renderers set
                            // up their mode first.
                            EmitChanges(new VideoPlaylistReceivedEvent() { PlayList = playlist, StartIndex = 0 });
                        }
                    }
                }
                else if (Context.VideoList != null)
                {
                    // An external list skips the catalog checks and opens in SERVICE mode whenever
                    // it is non-empty.
                    if (Context.VideoList.Videos.Count == 0)
                    {
                        CrashlyticsThreadSafe.LogError("External Video List was empty.");
                        SafeExitContent();
                    }
                    else
                    {
                        CurrentContext = VideoOpeningContext.SERVICE;
                        EmitChanges(new VideoStoreInitializedEvent());
                        EmitChanges(new VideoPlaylistReceivedEvent() { PlayList = Context.VideoList, StartIndex = 0 });
                    }
                }
                else
                {
                    CrashlyticsThreadSafe.LogError("Video Section opening context was empty.");
                    SafeExitContent();
                }
            }
            else
            {
                // The log names the payload type, or null, to show what arrived instead of a video
                // context.
                CrashlyticsThreadSafe.LogError("Video Section opened with an unrecognized \"" + (payload == null ? "null" : payload.GetType().Name) + "\" type TransitionPayload");
                SafeExitContent();
            }
        }

        /// <summary>
        /// Uses the context's own exit callback when one is set, otherwise asks the dispatcher to
        /// open the hub; this also works while Context is still null.
        /// </summary>
        private void SafeExitContent()
        {
            if (Context != null && Context.OnExit != null)
                Context.OnExit();
            else
                FluxDispatcher<MKDispatcher>.Instance.Dispatch(new MKOpenHub());
        }

        public override void OnDispatch(IFluxAction action)
        {

            if (action is OpenSelectedVideoChannelAction)
            {
                // Channel and video selection apply only when browsing a catalog; in SERVICE mode
                // these actions are ignored.
                if (CurrentContext == VideoOpeningContext.CATALOG)
                {
                    OpenSelectedVideoChannelAction act = (OpenSelectedVideoChannelAction)action;
                    var container = act.SelectedItem;
                    var items = new System.Collections.Generic.List<CatalogVideo>();

                    // Only direct video items of the channel are listed; nested containers are
                    // skipped.
                    foreach (var item in container.CatalogItems)
                    {
                        if (item.ItemType == CatalogItemType.Video)
                            items.Add(item as CatalogVideo);
                    }

                    SelectedChannel = container;

                    ChannelDataIndex = act.DataIndex;

                    EmitChanges(new VideoChannelSelectedEvent() { Videos = items, Channel = SelectedChannel});
                }
            }
            else if (action is OpenSelectedVideoAction)
            {
                if (CurrentContext == VideoOpeningContext.CATALOG)
                {
                    OpenSelectedVideoAction act = (OpenSelectedVideoAction)action;
                    // The playlist is rebuilt from the whole selected channel and started at the
                    // chosen video's position in it.
                    int index = Context.VideoCatalog.GetVideoPositionInList(SelectedChannel.ID, act.Item.ID, SelectedChannel); 
                    VideoDataIndex = act.DataIndex;
                    EmitChanges(new VideoPlaylistReceivedEvent() { PlayList = Context.VideoCatalog.ConvertToVideoPlayList(SelectedChannel), StartIndex = index });
                }
            }
            else if (action is SaveVideoProgressAction)
            {
                VideoProgress progress = (action as SaveVideoProgressAction).Progress;
                // Progress is merged per video id: the seek position is overwritten while watched
                // time adds up, so 30 saved plus 20 new gives 50.
                var current = Database.GetProgress(progress.VideoId);
                if(current != null)
                {
                    current.SeekTime = progress.SeekTime;
                    current.WatchedTime += progress.WatchedTime;
                }
                else
                {
                    current = new VideoProgress(progress.VideoId)
                    {
                        SeekTime = progress.SeekTime,
                        WatchedTime = progress.WatchedTime,
                    };
                    Database.VideosProgress.Add(current);
                }
                
                // The database is written to disk after every save action, whether the entry was
                // new or updated.
                Database.SaveToDisk();
            }
            else if (action is CloseVideoPlayerAction)
            {
                var closeAct = action as CloseVideoPlayerAction;
                EmitChanges(new VideoPlayerClosedEvent() { VideoId = closeAct.VideoId, Watched = closeAct.Watched });
                // In SERVICE mode, closing the player also leaves the section, since there is no
                // catalog view to return to.
                if (CurrentContext == VideoOpeningContext.SERVICE)
                    SafeExitContent();
            }
            else if (action is VideoPlayerReadyAction)
            {

                var act = action as VideoPlayerReadyAction;
                var seekTime = 0f;

                // Saved positions are restored only in CATALOG mode; SERVICE playback always
                // starts at zero.
                if (CurrentContext == VideoOpeningContext.CATALOG)
                {
                    var savedProgress = Database.GetProgress(act.VideoId);
                    seekTime = savedProgress != null ? savedProgress.SeekTime : 0f;

                    // Reset if finished last time around
                    if (seekTime >= 0.95f || act.FirstVideoIndex != act.CurrentVideoIndex)
                    {
                        // A saved position of 0.95 or more counts as finished and restarts, so
                        // 0.97 becomes 0. The same reset applies to any video other than the one
                        // first opened in the playlist.
                        seekTime = 0;
                    }
                }

                // The event carries the controller and playlist position so the seek bar and UI
                // can attach to the new player.
                EmitChanges(new VideoPlayerReadyEvent()
                {
                    SeekTime = seekTime,

                    Controller = act.Controller,

                    FirstVideoIndex = act.FirstVideoIndex,

                    CurrentVideoIndex = act.CurrentVideoIndex,

                    CurrentPlaylist = act.CurrentPlaylist,

                    CurrentVideo = act.CurrentVideo
                });
            }
            else if (action is VideoPreparePlayerAction)
            {
                var act = action as VideoPreparePlayerAction;

                // Relays the surface type so renderers can switch between the flat and sphere
                // targets.
                EmitChanges(new VideoPlayerPreparedEvent()
                {
                    Surface = act.Surface
                });
            }
            else if (action is VideoRewardAction)
            {
                var act = action as VideoRewardAction;

                // The completion callback travels with the event to whichever renderer grants the
                // reward.
                EmitChanges(new VideoRewardedEvent()
                {
                    OnComplete = act.OnComplete
                });
            }
            else if (action is VideoFinishAction)
            {
                var act = action as VideoFinishAction;

                // Finish details are relayed unchanged; this store does not record them itself.
                EmitChanges(new VideoFinishedEvent()
                {
                    VideoId = act.VideoId,
                    TotalWatched = act.TotalWatched,
                    Watched = act.Watched
                });
            }
        }
    }
}
