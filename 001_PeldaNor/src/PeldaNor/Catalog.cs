/*
 * Defines the serializable shapes of a catalog: a flat list of items, plus a separate tree of id
 * references that arranges them, wrapped in a result object. GenTest fills one by hand with sample
 * data. It first adds every item to catalogitems and then builds catalogstructure, where each
 * reference points to an item by its id. Because the tree holds only ids, each item's fields live
 * in one place while the same id can appear under several parents.
 */
using System.Collections.Generic;
using UnityEngine;


namespace PeldaNor
{
    [System.Serializable]
    public class catalogresult
    {
        public catalogjson result;

        /// <summary>
        /// Builds a fixed sample catalog from no input: twenty items, seven top-level island
        /// references, one video island holding five channels, and two more top-level references.
        /// The items given children in the tree are the ones with itemType 200 and containerType
        /// 10. Items with itemType 300 appear only as leaves.
        /// </summary>
        public static catalogresult GenTest()
        {
            const string channelImage = "https://api.catalog-service.example/s3/catalog_files/0/0/51282123.png/1.0_SMALL";
            const string videoLink = "http://video.catalog-service.example/files/DA/4E/LJCBQdEtsFZZbqz32wUpJOIPw8fk/0ec04ca1a2de64f2e4bb8f2e9efae3d3.m3u8";

            catalogresult catalogSummary = new catalogresult();
            catalogjson catalog = new catalogjson();
            // Replaces the list the catalogjson constructor already created, so the list still
            // starts empty.
            catalog.catalogitems = new List<catalogitem>();

            catalog.catalogitems.Add(new catalogitem { id = 1, itemType = 100, englishTitle = "Sup Island", title = "Surprisery", contentID = 2 });
            catalog.catalogitems.Add(new catalogitem { id = 2, itemType = 100, englishTitle = "Creator", title = "Draw and Paint", contentID = 3 });
            catalog.catalogitems.Add(new catalogitem { id = 14, itemType = 100, englishTitle = "AngryBirds", contentID = 100 });
            catalog.catalogitems.Add(new catalogitem { id = 15, itemType = 100, englishTitle = "Emoji", contentID = 200 });
            catalog.catalogitems.Add(new catalogitem { id = 16, itemType = 100, englishTitle = "StoryMakers", contentID = 7 });
            catalog.catalogitems.Add(new catalogitem { id = 17, itemType = 100, englishTitle = "Jurassic", contentID = 30000 });
            catalog.catalogitems.Add(new catalogitem { id = 18, itemType = 100, englishTitle = "Mini World", contentID = 30001 });
            catalog.catalogitems.Add(new catalogitem { id = 3, itemType = 200, containerType = 10, englishTitle = "Video Island", title = "Video Island" });
            catalog.catalogitems.Add(new catalogitem { id = 4, itemType = 200, containerType = 10, englishTitle = "Video Channel 1", bigImage = channelImage });
            catalog.catalogitems.Add(new catalogitem { id = 5, itemType = 300, englishTitle = "Video 1", bigImage = channelImage, link = videoLink });
            catalog.catalogitems.Add(new catalogitem { id = 6, itemType = 300, englishTitle = "Video 2", bigImage = channelImage, link = videoLink });
            catalog.catalogitems.Add(new catalogitem { id = 7, itemType = 300, englishTitle = "Video 3", bigImage = channelImage, link = videoLink });
            catalog.catalogitems.Add(new catalogitem { id = 8, itemType = 300, englishTitle = "Video 4", bigImage = channelImage, link = videoLink });
            catalog.catalogitems.Add(new catalogitem { id = 9, itemType = 300, englishTitle = "video 5", bigImage = channelImage, link = videoLink });
            catalog.catalogitems.Add(new catalogitem { id = 10, itemType = 200, containerType = 10, englishTitle = "Video Channel 2", bigImage = channelImage });
            catalog.catalogitems.Add(new catalogitem { id = 11, itemType = 200, containerType = 10, englishTitle = "Video Channel 3", bigImage = channelImage });
            catalog.catalogitems.Add(new catalogitem { id = 12, itemType = 200, containerType = 10, englishTitle = "Video Channel 4", bigImage = channelImage });
            catalog.catalogitems.Add(new catalogitem { id = 13, itemType = 200, containerType = 10, englishTitle = "Video Channel 5", bigImage = channelImage });
            catalog.catalogitems.Add(new catalogitem { id = 24, itemType = 100, englishTitle = "HTML GAME", link = "http://api.catalog-service.example/s3/catalog_files/10157/7175078/2892003/1.0", contentID = 999875 });
            catalog.catalogitems.Add(new catalogitem { id = 25, itemType = 100, englishTitle = "STORYPLAYER GAME", link = "https://data.catalog-service.example/safari/story.json", contentID = 6 });

            // These top-level references carry only an id, and their referenceList stays the empty
            // list from the catalogitemref constructor.
            foreach (int islandId in new[] { 1, 2, 14, 15, 16, 17, 18 })
            {
                catalog.catalogstructure.Add(new catalogitemref { id = islandId });
            }

            catalogitemref videoIsland = new catalogitemref { id = 3, referenceList = new List<catalogitemref>() };
            // Every channel gets the same video ids, 5 to 9. So 5 channels × 5 videos gives 25
            // leaf references, while catalogitems holds each video once.
            foreach (int channelId in new[] { 4, 10, 11, 12, 13 })
            {
                // No list is assigned here; the Add calls below work only because the constructor
                // creates referenceList.
                catalogitemref channel = new catalogitemref { id = channelId };
                for (int videoId = 5; videoId <= 9; videoId++)
                {
                    channel.referenceList.Add(new catalogitemref { id = videoId });
                }
                videoIsland.referenceList.Add(channel);
            }
            catalog.catalogstructure.Add(videoIsland);

            catalog.catalogstructure.Add(new catalogitemref { id = 24 });
            catalog.catalogstructure.Add(new catalogitemref { id = 25 });
            
            catalogSummary.result = catalog;
            return catalogSummary;
        }
    }

    /// <summary>
    /// catalogitems is the pool of items and catalogstructure is the ordered list of top-level
    /// references into it. The constructor creates both lists, so a fresh instance accepts Add at
    /// once, and timestamp stays 0 unless set.
    /// </summary>
    [System.Serializable]
    public class catalogjson
    {
        public int timestamp;
        public List<catalogitemref> catalogstructure;
        public List<catalogitem> catalogitems;

        public catalogjson()
        {
            catalogstructure = new List<catalogitemref>();
            catalogitems = new List<catalogitem>();
        }
    }

    /// <summary>
    /// One node of the reference tree: id names an item in catalogitems, and referenceList holds
    /// child nodes to any depth. The constructor creates the list, so a leaf has an empty list
    /// rather than null.
    /// </summary>
    [System.Serializable]
    public class catalogitemref
    {
        public int id;
        public List<catalogitemref> referenceList;

        public catalogitemref()
        {
            referenceList = new List<catalogitemref>();
        }
    }
    
    /// <summary>
    /// Fields the creator doesn't set keep their defaults. In GenTest, for example, the containers
    /// and videos are left with contentID 0.
    /// </summary>
    [System.Serializable]
    public class catalogitem
    {
        public int id;
        public string title;
        public string englishTitle;
        public string ImageURL;
        public string LogoURL;
        public string description;
        public int age;
        public int itemType;
        public int containerType;
        public string backgroundImage;
        public string bigImage;
        public string surpriseImage;
        public string link;
        public int contentID;
    }
}
