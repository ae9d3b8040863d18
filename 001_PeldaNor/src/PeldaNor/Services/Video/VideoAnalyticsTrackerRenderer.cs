/*
 * Turns video player events from VideoStore into analytics actions. A finished video produces a
 * "FINISHED" quality event with the watched percentage, followed by a "VideoPlayed" event. A
 * closed player produces only the "VideoPlayed" event. Channel and video names come from the
 * selected channel and catalog in CHANNEL context, and from the playlist otherwise. If either name
 * resolves empty, nothing is reported.
 */
using System;
using FluxUnity;
using UnityEngine;

namespace PeldaNor.Services.Video
{
    public class VideoAnalyticsTrackerRenderer : FluxBaseRenderer
    {
        private bool _Unregistered;

        private void Start()
        {
            VideoStore.Instance.RegisterObserver(this);
        }

        private void OnDestroy()
        {
            if (!_Unregistered && VideoStore.InstanceExists)
            {
                VideoStore.Instance.UnregisterObserver(this);
            }

            _Unregistered = true;
        }

        /// <summary>
        /// Each branch looks up names through VideoStore.Instance at the time of the event, so the
        /// store's current context must still describe the video that finished or closed.
        /// </summary>
        public override void Refresh(IFluxEvent transition)
        {
            if (transition is VideoFinishedEvent)
            {
                VideoFinishedEvent finishTransition = (VideoFinishedEvent)transition;

                // TotalWatched is treated as a fraction. For example, 0.734 becomes 73, and 1.2 is
                // capped at 100. The int cast truncates instead of rounding.
                int watchPercentage = Mathf.Clamp((int)(finishTransition.TotalWatched * 100), 0, 100);

                // In CHANNEL context the first path part is the selected channel's title, and
                // the second part is the catalog title of the video id. Otherwise the parts are the
                // playlist name and the matching playlist video's name.
                string channelName = VideoStore.Instance.CurrentContext == VideoOpeningContext.CHANNEL ?
                    VideoStore.Instance.SelectedChannel.EnglishTitle : 
                    VideoStore.Instance.Context.VideoList.PlayListName;

                string videoName = string.Empty;

                if (VideoStore.Instance.CurrentContext == VideoOpeningContext.CHANNEL)
                {
                    videoName = GetEnglishTitle(finishTransition.VideoId);
                }
                else
                {
                    // A linear search through the playlist; the first video with a matching Id
                    // supplies the name, and no match leaves it empty.
                    foreach (VideoItem item in VideoStore.Instance.Context.VideoList.Videos)
                    {
                        if (item.Id == finishTransition.VideoId)
                        {
                            videoName = item.VideoName;
                            break;
                        }
                    }
                }

                // A missing name, including a video id absent from the catalog or playlist, skips
                // both reports for this event.
                if (string.IsNullOrEmpty(channelName) ||
                    string.IsNullOrEmpty(videoName))
                {
                    return;
                }

                // The finished label is "channel/video". For example, a channel "Animals" and a
                // video "Cats" give "Animals/Cats".
                string finishAction = channelName + "/" + videoName;

                ReportFinished(finishAction, watchPercentage);
                ReportPlayed(channelName, videoName);
            }
            else if (transition is VideoPlayerClosedEvent)
            {
                // The names are resolved the same way as in the finished branch, but only the
                // played event is sent.
                VideoPlayerClosedEvent playerCloseTransition = (VideoPlayerClosedEvent)transition;

                string channelName = string.Empty;

                if (VideoStore.Instance.CurrentContext == VideoOpeningContext.CHANNEL)
                {
                    channelName = VideoStore.Instance.SelectedChannel.EnglishTitle;
                }
                else
                {
                    channelName = VideoStore.Instance.Context.VideoList.PlayListName;
                }

                string videoName = string.Empty;

                if (VideoStore.Instance.CurrentContext == VideoOpeningContext.CHANNEL)
                {
                    videoName = GetEnglishTitle(playerCloseTransition.VideoId);
                }
                else
                {
                    foreach (VideoItem item in VideoStore.Instance.Context.VideoList.Videos)
                    {
                        if (item.Id == playerCloseTransition.VideoId)
                        {
                            videoName = item.VideoName;
                            break;
                        }
                    }
                }

                if (string.IsNullOrEmpty(channelName) ||
                    string.IsNullOrEmpty(videoName))
                {
                    return;
                }

                ReportPlayed(channelName, videoName);
            }
        }

        /// <summary>
        /// The action path is "/Videos/" followed by channel and video, for example
        /// "/Videos/Animals/Cats", with an empty label.
        /// </summary>
        private void ReportPlayed(string channel, string video)
        {
            FluxDispatcher<MKDispatcher>.Instance.Dispatch(new TrackAnalyticsEventAction()
            {
                Event = new AnalyticsTrackEvent()
                {
                    Category = "VideoPlayed",
                    Action = "/Videos/" + channel + "/" + video,
                    Label = string.Empty
                }
            });
        }

        private void ReportFinished(string videoName, int watchPercentage)
        {
            FluxDispatcher<MKDispatcher>.Instance.Dispatch(new TrackAnalyticsEventAction()
            {
                Event = new AnalyticsTrackEvent()
                {
                    Category = "Content Quality - Video",
                    Action = "FINISHED",
                    Label = videoName,
                    Value = watchPercentage
                }
            });
        }

        /// <summary>
        /// Scans every container and every item in the catalog and compares the ID's string form to
        /// the given id. The first match returns its EnglishTitle, and no match returns an empty
        /// string, which makes Refresh skip reporting.
        /// </summary>
        private string GetEnglishTitle(string videoId)
        {
            VideoCatalog catalog = VideoStore.Instance.Context.VideoCatalog;

            string englishName = string.Empty;

            foreach (CatalogContainer catalogContainer in catalog.Catalog) 
            {
                foreach (ICatalogItem catalogItem in catalogContainer.CatalogItems)
                {
                    if (catalogItem.ID.ToString() 
                        == videoId)
                    {
                        return catalogItem.EnglishTitle;
                    }
                }
            }

            return englishName;
        }
    }
}
