/*
 * Turns a catalog into sections and filters them down to the items still to be shown as new.
 * GetCatalogAllData makes one section per top-level item, and GetCatalogNewData narrows those
 * sections against a list of viewed ids. ParseIdsFromSectionData flattens sections back into ids.
 */
using System.Collections.Generic;
using PeldaNor.NewContent;

namespace PeldaNor
{
    public static class CatalogHelper
    {
        /// <summary>
        /// A container contributes only its direct children; nested containers are not expanded.
        /// Any other item becomes a section whose Section and single item are the same object.
        /// </summary>
        public static List<SectionData> GetCatalogAllData(Catalog catalog)
        {
            List<SectionData> newDataSorted = new List<SectionData>();

            foreach (var catalogItem in catalog.CatalogItems)
            {
                SectionData sectionData = new SectionData();
                sectionData.Section = catalogItem;

                if (catalogItem.ItemType == CatalogItemType.Container)
                {
                    CatalogContainer container = (CatalogContainer) catalogItem;
                    sectionData.Items = new List<ICatalogItem>(container.CatalogItems);
                }
                else 
                {
                    sectionData.Items = new List<ICatalogItem> {catalogItem};
                }
                
                newDataSorted.Add(sectionData);
            }

            return newDataSorted;
        }

        /// <summary>
        /// Keeps section order and repeats an id for each occurrence, so an id found in two
        /// sections appears twice.
        /// </summary>
        public static List<int> ParseIdsFromSectionData(List<SectionData> sectionData)
        {
            List<int> ids = new List<int>();
            foreach (var section in sectionData)
            {
                foreach (var item in section.Items)
                {
                    ids.Add(item.ID);
                }
            }
            return ids;
        }
        
        /// <summary>
        /// An item is kept when IsNew is set and its id is not in viewedItems, and a null
        /// viewedItems counts as nothing viewed. Sections left with no items are dropped, so the
        /// result can have fewer sections than the input.
        /// </summary>
        public static List<SectionData> GetCatalogNewData(List<SectionData> sections, List<int> viewedItems)
        {
            var newContentData = new List<SectionData>();
            foreach (var section in sections)
            {
                var data = new SectionData();
                data.Section = section.Section;
                data.Items = new List<ICatalogItem>();
                
                foreach (var item in section.Items)
                {
                    bool alreadyViewed = viewedItems != null && viewedItems.Contains(item.ID);
                    if (item.IsNew && !alreadyViewed)
                    {
                        data.Items.Add(item);
                    }
                }

                if (data.Items.Count > 0)
                {
                    newContentData.Add(data);
                }
            }
            return newContentData;
        }
    }
}
