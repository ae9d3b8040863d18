using UnityEngine;
using System.Collections.Generic;

namespace PeldaNor
{
    /// <summary>
    /// Can be used to play a list of content items in a catalog item, typically reach stories or videos
    /// </summary>
    public class CatalogItemContentPlayList
    {
        /// <summary>
        /// Index into Items for the item currently playing. Nothing here keeps it inside the range
        /// of Items.
        /// </summary>
        public int CurrentItemIndex;
        public List<CatalogItem> Items = new List<CatalogItem>();

    }
}
