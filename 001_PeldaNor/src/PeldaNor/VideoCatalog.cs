/*
 * Collects video channels from a catalog and turns a channel into a playlist. The constructor
 * walks the top-level items once, and the other methods work on the channels it gathered.
 */
using PeldaNor.Services.Video;
using System.Collections.Generic;


namespace PeldaNor
{
    public class VideoCategory
    {
        public List<CatalogContainer> Channels;

        public VideoCategory()
        {
            Channels = new List<CatalogContainer>();    
        }
    }

    public class VideoCatalog
    {
        public List<CatalogContainer> Catalog { get; private set; }
        public List<VideoCategory> Data { get; private set; }
        

        /// <summary>
        /// For each top-level video container that isn't thematic, Catalog is replaced by a new
        /// list of that container's direct VideoCategory children. If several such containers
        /// exist, only the last one's children remain. If there are none, Catalog stays null, and
        /// GetVideoList needs it set.
        /// </summary>
        public VideoCatalog(Catalog catalog)
        {
            foreach (var item in catalog.CatalogItems)
            {
                if (item.ItemType == CatalogItemType.Container)
                {
                    var tmpContainer = (CatalogContainer)item;
                    if (tmpContainer.ContainerType == CatalogContainerType.Video && !tmpContainer.IsThematiChannel)
                    {
                        Catalog = new List<CatalogContainer>();

                        foreach (var item2 in tmpContainer.CatalogItems)
                        {
                            if (item2.ItemType == CatalogItemType.Container)
                            {
                                var container = (CatalogContainer) item2;
                                if (container.ContainerType == CatalogContainerType.VideoCategory)
                                {
                                    Catalog.Add(container);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns the index of videoId among the container's direct items, or 0 when it is absent.
        /// For items with IDs 5, 6 and 7, videoId 7 gives 2, while both 5 and 9 give 0.
        /// </summary>
        public int GetVideoPositionInList(int channelId, int videoId, CatalogContainer catalogContainer)
        {
            for (int i = 0; i < catalogContainer.CatalogItems.Count; i++)
            {
                if (catalogContainer.CatalogItems[i].ID == videoId)
                    return i;
            }

            return 0;
        }

        /// <summary>
        /// Matches by ID only and returns the gathered container rather than the argument, or null
        /// when no gathered channel has that ID.
        /// </summary>
        public CatalogContainer GetVideoList(CatalogContainer channel)
        {
            foreach (var item in Catalog)
            {
                if (channel.ID == item.ID)
                    return item;
            }

            return null;
        }

        public VideoPlayList ConvertToVideoPlayList(CatalogContainer channelId)
        {
            List<VideoItem> videoItems = new List<VideoItem>();
            

            // The foreach casts each child to CatalogVideo, so a channel holding any other item
            // type throws InvalidCastException.
            foreach (CatalogVideo video in channelId.CatalogItems)
            {
                videoItems.Add(new VideoItem(video.ID.ToString(), video.Link, video.Is360, true,video.IsDRMProtectedVideo, ""));
            }

            return new VideoPlayList(videoItems, true, "");
        }
    }
}
