/*
 * Plain data for one surprise: its family, display fields, image strings, unlock flag and content
 * links.
 */
using System.Collections.Generic;

namespace PeldaNor
{
    public class SurpriseItem
    {
        public SurpriseFamily Family
        {
            get;
            set;
        }

        public int lastUpdate { get; set; }

        public int id { get; set; }
        public string title { get; set; }
        public string description { get; set; }
        public string image { get; set; }
        public string imageDetail { get; set; }
        public bool unlocked { get; set; }
        public List<SurpriseContentLink> contentLinks { get; set; }

        public bool IsLinkedToContent
        {
            // True when at least one link exists; contentLinks must be set before this is read.
            get { return contentLinks.Count > 0; }
        }
    }
}
