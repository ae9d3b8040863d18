/*
 * Parses a catalog JSON response into a tree of catalog items. The constructor first reads the
 * flat "catalogitems" array into a table keyed by id, creating a content, container or video
 * object from each entry's item type. It then walks the nested "catalogstructure" array to link
 * those objects into the root list and into each container's child list. Items are shared
 * references, so one object can sit under several containers. The second constructor gives an
 * empty catalog for a locale, and LogMe prints the tree.
 */
using System.Collections.Generic;
using System.Linq;
using SimpleJSON;
using UnityEngine;

namespace PeldaNor
{
    //------------------------------
    /// <summary>
    /// Class that represents a catalog data model.(For island and content selection - here be dragons, etc)
    /// </summary>
    public class Catalog
    {
        /// <summary>
        /// Holds the root-level items in structure order; each container keeps its own children.
        /// </summary>
        public List<ICatalogItem> CatalogItems { get; private set; }
        
        public int TimeStamp { get; private set; }
        public Locale Locale { get; private set; }

        //----------------------
        // Constructors
        
        public Catalog(string jsonStr, Locale locale) 
        {
            CatalogItems = new List<ICatalogItem>();
            Locale = locale;

            // Every field is read from the response's "result" object.
            JSONNode jsonNode = JSON.Parse(jsonStr)["result"];
            TimeStamp = jsonNode["timestamp"].AsInt;

            JSONArray itemList = jsonNode["catalogitems"].AsArray;
            JSONArray structureList = jsonNode["catalogstructure"].AsArray;

            // If either array is missing, the catalog stays empty, but TimeStamp and Locale are
            // still set.
            if (itemList != null && structureList != null)
            {
                // Build index table, to construct catalog list
                Dictionary<int, ICatalogItem> indexDictionary = new Dictionary<int, ICatalogItem>();
                for (int i = 0; i < itemList.Count; i++)
                {
                    JSONNode item = itemList[i];

                    // The integer is cast without range checks. Any value other than Content or
                    // Container, including unknown ones, falls to the default branch and becomes a
                    // video.
                    CatalogItemType cItemType = (CatalogItemType) item["itemType"].AsInt;
                    int itemId = item["id"].AsInt;
                    // These JSONNode values reach the string constructor parameters through
                    // SimpleJSON's implicit conversion.
                    JSONNode en_title = item["englishTitle"];
                    JSONNode title = item["title"];
                    JSONNode imageURL = item["ImageURL"];
                    JSONNode logoURL = item["LogoImageURL"];
                    JSONNode detailURL = item["detailImageURL"];
                    JSONNode smallURL = item["smallImageURL"];
                    JSONNode description = item["description"];
                    int age = item["age"].AsInt;
                    JSONNode link = item["link"];
                    JSONNode backgroundImageUrl = item["backgroundImageURL"];
                    bool isNew = item["is_new"].AsBool;

                    // Build the correct item depending on the item type
                    switch (cItemType)
                    {
                        case CatalogItemType.Content:
                        {
                            int contentID = item["contentID"].AsInt;
                            // Dictionary.Add throws ArgumentException when two entries share an
                            // id, which aborts the whole constructor.
                            indexDictionary.Add(itemId, new CatalogContent(itemId, title, en_title, imageURL, logoURL,
                                detailURL, smallURL, description, age, contentID, link, isNew));
                            break;
                        }
                        case CatalogItemType.Container:
                        {
                            CatalogContainerType containerType = (CatalogContainerType) item["containerType"].AsInt;
                            bool isThematicChannel = item["is_thematic_channel"].AsBool;

                            // Only containers receive the background image URL and the thematic
                            // flag, and their base link is set to an empty string.
                            indexDictionary.Add(itemId, new CatalogContainer(itemId, title, en_title, imageURL,backgroundImageUrl, logoURL,
                                detailURL, smallURL, description, age, containerType, isThematicChannel, isNew));
                            break;
                        }
                        default:
                            indexDictionary.Add(itemId, new CatalogVideo(itemId, title, en_title, imageURL, logoURL,
                                detailURL, smallURL, description, age, link, isNew));
                            break;
                    }
                }

                // Items listed in "catalogitems" but never referenced by the structure stay out of
                // the tree.
                BuildStructure(indexDictionary, structureList, CatalogItems);
            }
        }

        public Catalog(Locale locale) 
        {
            CatalogItems = new List<ICatalogItem>();
            Locale = locale;
        }

        /// <summary>
        /// Each structure node's "id" is looked up in the table, and an id missing from the table
        /// throws KeyNotFoundException. The item is added unless this same list already holds that
        /// ID, and containers recurse into their "referenceList". Example: [{id:1,
        /// referenceList:[{id:5},{id:5}]},{id:2}] gives root [1,2] and children [5] for container
        /// 1.
        /// </summary>
        private void BuildStructure(Dictionary<int, ICatalogItem> itemTable, JSONArray sList, List<ICatalogItem> cItems)
        {
            // A missing or empty reference list leaves the container empty and ends that branch of
            // the recursion.
            if (sList == null || sList.Count == 0) return;

            for (int i = 0; i < sList.Count; i++)
            {
                JSONNode jsonItem = sList[i];
                
                ICatalogItem cItem = itemTable[jsonItem["id"].AsInt];

                // Do not add the same item more than once.
                if(cItems.Count(x => x.ID == cItem.ID) > 0)
                    continue;
                    
                cItems.Add(cItem);
                if (cItem.ItemType == CatalogItemType.Container)
                {
                    // Among the shown types, only CatalogContainer reports Container, so this cast
                    // holds. The children go into that container's own list.
                    BuildStructure(itemTable, jsonItem["referenceList"].AsArray, ((CatalogContainer) cItem).CatalogItems);
                }
            }
        }

        /// <summary>
        /// Prints the whole tree depth-first, one Debug.LogError line per item.
        /// </summary>
        public void LogMe()
        {
            Log(CatalogItems);
        }

        /// <summary>
        /// The parent label starts as "Island" at the root and becomes the container's English
        /// title for nested items. Because parent is reassigned inside the loop, an empty title
        /// also shows as "Island".
        /// </summary>
        private void Log(List<ICatalogItem> cItems, string parent = null)
        {
            foreach (var item in cItems)
            {
                if(string.IsNullOrEmpty(parent)) { parent = "Island"; }
                Debug.LogError(parent + " -> " + item.ID + ": " + item.ItemType + " name: " + item.EnglishTitle );
                if (item.ItemType == CatalogItemType.Container)
                {
                    Log(((CatalogContainer) item).CatalogItems, item.EnglishTitle);
                }
            }
        }
    }

    //------------------------------
    /// <summary>
    /// Base class for every catalog item
    /// </summary>
    public abstract class BaseCatalogItem : ICatalogItem
    {
        public int ID { get; protected set; }
        public string Title { get; protected set; }
        public string EnglishTitle { get; protected set; }
        public string ImageURL { get; protected set; }
        public string LogoURL { get; protected set; }
        public string SmallImageURL { get; protected set; }
        public string DetailImageURL { get; protected set; }
        public string Description { get; protected set; }
        public string Link { get; protected set; }
        public int Age { get; protected set; }
        public bool IsNew { get; protected set; }


        /// <summary>
        /// Catalog reads this to decide when to cast to CatalogContainer and recurse.
        /// </summary>
        public abstract CatalogItemType ItemType {
            get;
        }

        //------------------
        // Constructor
        protected BaseCatalogItem(int id, string title, string englishTitle, string imageUrl, string logoUrl, string detailUrl, string smallURL, string description, int age, string link, bool isNew)
        {
            ID = id;
            Title = title;
            EnglishTitle = englishTitle;
            ImageURL = imageUrl;
            LogoURL = logoUrl;
            DetailImageURL = detailUrl;
            SmallImageURL = smallURL;
            Description = description;
            Age = age;
            Link = link;
            IsNew = isNew;
        }        
    }

    //------------------------------
    /// <summary>
    /// Represents a catalog content type
    /// </summary>
    public class CatalogContent : BaseCatalogItem
    {
        /// <summary>
        /// This is separate from ID: ID indexes the catalog structure, while ContentID comes from
        /// the item's "contentID" field.
        /// </summary>
        public int ContentID { get; private set; }
        public override CatalogItemType ItemType {
            get { return CatalogItemType.Content; }
        }

        //------------------
        // Constructor
        public CatalogContent(int id, string title, string englishTitle, string imageUrl, string logoUrl, string detailUrl, string smallUrl, string description, int age, int contentID, string link, bool isNew) : base(id, title, englishTitle, imageUrl, logoUrl, detailUrl, smallUrl, description, age, link, isNew)
        {
            ContentID = contentID;
        }        
    }


    //------------------------------
    /// <summary>
    /// Represents a catalog container type
    /// </summary>
    public class CatalogContainer : BaseCatalogItem
    {
        public override CatalogItemType ItemType {
            get { return CatalogItemType.Container; }
        }
        public CatalogContainerType ContainerType { get; private set; }
        
        public List<ICatalogItem> CatalogItems { get; private set; }
        
        public string BackgroundImageUrl;

        /// <summary>
        /// Taken from the JSON "is_thematic_channel" flag.
        /// </summary>
        public bool IsThematiChannel { get; private set; }

        //------------------
        // Constructor
        public CatalogContainer(int id, string title, string englishTitle, string imageUrl, string bgImageUrl, string logoUrl, string detailUrl, string smallUrl, string description, int age, CatalogContainerType cType, bool isThematicChannel, bool isNew) : base(id, title, englishTitle, imageUrl, logoUrl,detailUrl, smallUrl, description, age, string.Empty, isNew)
        {
            CatalogItems = new List<ICatalogItem>();
            ContainerType = cType;
            BackgroundImageUrl = bgImageUrl;
            IsThematiChannel = isThematicChannel;
        }
    }
    
    //------------------------------
    /// <summary>
    /// Represents a catalog video type
    /// </summary>
    public class CatalogVideo : BaseCatalogItem
    {
        public override CatalogItemType ItemType {
            get { return CatalogItemType.Video; }
        }

        public string DownloadURL { get {
                // Replaces every "m3u8" in the link with "mp4". Example: ".../show/index.m3u8"
                // becomes ".../show/index.mp4".
                return Link.Replace("m3u8","mp4");
            }
        }

        public bool IsDRMProtectedVideo
        {
            get
            {
                // This is a plain, case-sensitive prefix check against one fixed host address.
                return Link.StartsWith("https://videossl.drmhost.example");
            }
        }

        public bool Is360
        {
            get
            {
                // True when the link contains "video=360" anywhere, for example as a query
                // parameter.
                return Link.Contains("video=360");
            }
        }

        //------------------
        // Constructor
        public CatalogVideo(int id, string title, string englishTitle, string imageUrl, string logoUrl, string detailUrl, string smallUrl, string description, int age, string link, bool isNew) : base(id, title, englishTitle, imageUrl, logoUrl, detailUrl, smallUrl, description, age, link, isNew)
        {
        }
    }
}
