/*
 * Links a surprise to content by type, item ID, item name and surprise ID.
 */
namespace PeldaNor
{
    public class SurpriseContentLink
    {
        public enum LinkType
        {
            CatalogItem = 0,
            MKInternalGame = 1,
            MKInternalDrawing = 2,
            Library = 3,
            /// <summary>
            /// An alias of CatalogItem with the same value, 0.
            /// </summary>
            Catalog = CatalogItem
        }

        public LinkType Type;
        
        public string ItemId { get; set; }

        public string ItemName { get; set; }

        public int SurpriseID { get; set; }
    }
}
