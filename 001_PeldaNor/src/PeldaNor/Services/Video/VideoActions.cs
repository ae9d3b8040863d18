using System.Collections.Generic;
using FluxUnity;
using UnityEngine.Events;

namespace PeldaNor.Services.Video
{
    /// <summary>
    /// Emitted once the store has read its opening context.
    /// </summary>
    public class VideoStoreInitializedEvent : IFluxEvent
    {
    }

    /// <summary>
    /// A playlist to play, from its StartIndex.
    /// </summary>
    public class VideoPlaylistReceivedEvent : IFluxEvent
    {
        public VideoPlayList PlayList;
        public int StartIndex;
    }

    /// <summary>
    /// A channel cell was selected in the catalog browser.
    /// </summary>
    public class OpenSelectedVideoChannelAction : IFluxAction
    {
        public CatalogContainer SelectedItem;
        public int DataIndex;
    }

    /// <summary>
    /// The videos of the selected channel.
    /// </summary>
    public class VideoChannelSelectedEvent : IFluxEvent
    {
        public List<CatalogVideo> Videos;
        public CatalogContainer Channel;
    }

    /// <summary>
    /// A video tile of the selected channel was tapped.
    /// </summary>
    public class OpenSelectedVideoAction : IFluxAction
    {
        public CatalogVideo Item;
        public int DataIndex;
    }

    /// <summary>
    /// Progress of one video to add to the database.
    /// </summary>
    public class SaveVideoProgressAction : IFluxAction
    {
        public VideoProgress Progress;
    }

    /// <summary>
    /// The player closed a video after Watched seconds.
    /// </summary>
    public class CloseVideoPlayerAction : IFluxAction
    {
        public string VideoId;
        public int Watched;
    }

    public class VideoPlayerClosedEvent : IFluxEvent
    {
        public string VideoId;
        public int Watched;
    }

    /// <summary>
    /// The player has loaded a video and started it.
    /// </summary>
    public class VideoPlayerReadyAction : IFluxAction
    {
        public string VideoId;
        public MediaPlayerCtrl Controller;
        public int FirstVideoIndex;
        public int CurrentVideoIndex;
        public VideoPlayList CurrentPlaylist;
        public VideoItem CurrentVideo;
    }

    /// <summary>
    /// The ready player with the position (a fraction of the duration) to seek to.
    /// </summary>
    public class VideoPlayerReadyEvent : IFluxEvent
    {
        public float SeekTime;
        public MediaPlayerCtrl Controller;
        public int FirstVideoIndex;
        public int CurrentVideoIndex;
        public VideoPlayList CurrentPlaylist;
        public VideoItem CurrentVideo;
    }

    /// <summary>
    /// The surface the next video plays on.
    /// </summary>
    public class VideoPreparePlayerAction : IFluxAction
    {
        public VideoSurface Surface;
    }

    public class VideoPlayerPreparedEvent : IFluxEvent
    {
        public VideoSurface Surface;
    }

    /// <summary>
    /// A video played to its end: TotalWatched is the watched fraction, Watched the seconds.
    /// </summary>
    public class VideoFinishAction : IFluxAction
    {
        public string VideoId;
        public float TotalWatched;
        public int Watched;
    }

    public class VideoFinishedEvent : IFluxEvent
    {
        public string VideoId;
        public float TotalWatched;
        public int Watched;
    }

    /// <summary>
    /// Grants the watched video's star; OnComplete runs when the reward has been shown.
    /// </summary>
    public class VideoRewardAction : IFluxAction
    {
        public UnityAction OnComplete;
    }

    public class VideoRewardedEvent : IFluxEvent
    {
        public UnityAction OnComplete;
    }
}
