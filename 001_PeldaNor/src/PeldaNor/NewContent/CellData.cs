/*
 * Defines the records the new-content scroller displays: a header with a category string, a row
 * holding a fixed array of item entries, and item and section records that pair catalog items with
 * their section.
 */
using System.Collections.Generic;

namespace PeldaNor.NewContent
{
    public class CellData
    {
    }

    public class RowData : CellData
    {
        public readonly ItemData[] Items;

        public RowData(ItemData[] items)
        {
            Items = items;
        }
    }

    public class HeaderData : CellData
    {
        public readonly string Category;

        public HeaderData(string category)
        {
            Category = category;
        }
    }

    public class ItemData : CellData
    {
        public ICatalogItem CatalogItem;
        public ICatalogItem SectionItem;
    }

    public class SectionData : CellData
    {
        public ICatalogItem Section;
        public List<ICatalogItem> Items;
    }
}
