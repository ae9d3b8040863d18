/*
 * Describes one catalog section as an ordered list of item ids that are resolved against the
 * origin catalog on demand. The items property caches the resolved list. While the internet
 * checker reports no connection, items returns a second list, reordered by weight so that content
 * already in the cache comes first. That reordered list is dropped as soon as a connection is seen
 * again. Weights come from GetOrderedList and, for nested sections, from GetSubItemWeight, which
 * walks child sections recursively.
 */
using System;
using System.Collections.Generic;
using PeldaNor.Cache;

namespace PeldaNor
{
	public class CatalogSection
	{
		public string id;
		public List<string> itemIds;
		private List<CatalogItem> itemsCached;

		private List<CatalogItem> noNetItemsCached;
		public PeldaNor.ContentManager.Catalog originCatalog;

		public string soundLinkURL;
		public string backgroundImageURL;
		public string englishTitle;

		public enum SectionType
		{
			Home,
			HomeParents,
			Video,
			BedTimeStories,
			Drawings,
			Games,
			Planet,
			Surprisery,
            Custom
		}

        public SectionType sectionType;

		public CatalogSection ()
		{
			this.itemIds = new List<string> ();
		}

        public CatalogSection(PeldaNor.ContentManager.Catalog originCatalog, string id, SectionType sectionType, string englishTitle)
        {
            this.itemIds = new List<string>();
            this.id = id;
            this.originCatalog = originCatalog;
            this.sectionType = sectionType;
			this.englishTitle = englishTitle;
        }

		/// <summary>
		/// itemsCached is filled on the first read and reused afterwards. The offline ordering is
		/// computed once per offline period, because each online read resets noNetItemsCached to
		/// null.
		/// </summary>
		public List<CatalogItem> items {
			get{
				if(Singleton<InternetChecker>.Instance.HasInternet) {
					if(this.itemsCached == null) {
						this.itemsCached = this.originCatalog.GetItemsWithIds (this.itemIds);
					}

					this.noNetItemsCached = null;
					return this.itemsCached;

				} else {
					if(this.noNetItemsCached == null) {

						if(this.itemsCached == null) {
							this.itemsCached = this.originCatalog.GetItemsWithIds (this.itemIds);
						}
						this.noNetItemsCached = GetOrderedList(this.itemsCached);
					}
					return this.noNetItemsCached;
				}
			}
		}

        public List<CatalogItem> videoItems
        {
            get
            {
                var items = this.items;

                return items.Filter(delegate (CatalogItem item)
                {
                    return item.isVideoContent;
                }).ToList();
            }
        }

		/// <summary>
		/// Counts the raw ids rather than the resolved items, so reading it triggers neither
		/// resolution nor the offline reordering.
		/// </summary>
		public int numberOfItems {	
			get {
				return this.itemIds.Count;
			}
		}

		/// <summary>
		/// Follows the id order, not the offline order that items may return.
		/// </summary>
		public CatalogItem ItemAtIndex(int index) {
			return this.originCatalog.GetItemWithId (this.itemIds [index]);
		}

		public int IndexOfItem(CatalogItem item) {
			return this.itemIds.IndexOf (item.id);
		}

		public bool isHomeSection {
			get {
				return this.id == "home";
			}
		}

		public bool isVideoSection {
			get {
				return this.id == "video";
			}
		}

		public bool isGamesSection {
			get {
				return this.id == "games";
			}
		}

		public bool isDrawingSection {
			get {
				return this.id == "drawings";
			}
		}

		public bool isStoriesSection {
			get {
				return this.id == "bedTimeStories";
			}
		}

        public bool isThematicChannel
        {
            get
            {
                return this.sectionType == SectionType.Custom;
            }
        }

	    public string DisplayTitle
	    {
			get 
			{
				if (this.isStoriesSection)
					return MKLanguageManager.Instance.GetTextValue ("HOME_BUTTON_SECTION_STORIES");
				else if (this.isVideoSection)
					return MKLanguageManager.Instance.GetTextValue ("HOME_BUTTON_SECTION_VIDEOS");
				else if (this.isGamesSection)
					return MKLanguageManager.Instance.GetTextValue ("HOME_BUTTON_SECTION_PLAY_AND_LEARN");
				else if (this.isDrawingSection)
					return MKLanguageManager.Instance.GetTextValue ("HOME_BUTTON_SECTION_CREATOR");
				else if (this.sectionType == SectionType.Planet)
					return MKLanguageManager.Instance.GetTextValue ("HOME_BUTTON_SECTION_PLANET");
				else if (this.sectionType == SectionType.Surprisery)
					return MKLanguageManager.Instance.GetTextValue ("SORPRESARIO_HP_TITLE");
				else
					return this.englishTitle;
			}
	    }
		
		/// <summary>
		/// Worked weights: a cached content item scores 10 and an uncached one 0. A drawings
		/// reference scores 9999 so it leads, while planet (-9998) and surprisery (-10000) trail.
		/// Any other section reference scores 10 per cached content item anywhere beneath it, so a
		/// channel with three cached videos scores 30 and sorts above a single cached video. A
		/// reference whose section is missing scores 0.
		/// </summary>
		private List<CatalogItem> GetOrderedList(List<CatalogItem> items) {

			List<ItemWeight> weightItems = new List<ItemWeight>();
			for (int i = 0; i < items.Count; i++) {
				int weight = 0; 

				CatalogItem item = items [i];

				if (item.itemType == CatalogItem.ItemType.Content) {
					//If is downloaded then weight is 10
					if (!string.IsNullOrEmpty (item.downloadURL) && CacheManager.Instance.IsResourceInCache (item.downloadURL))
						weight = 10;
					else
						weight = 0;
				} else {

					if (item.isReferenceToSurpriserySection) {
						weight = -10000;
					} else if (item.isReferenceToDrawingsSection) {
						weight = 9999;
					} else if (item.isReferenceToPlanetSection) {
						weight = -9998;
					} else if(item.section != null) {
						weight = GetSubItemWeight(item.section);
					}
				}

				weightItems.Add (new ItemWeight { Item = item,Weight = weight });
			}

			// ItemWeightSort orders by descending weight. List.Sort is not stable, so items with
			// equal weight have no guaranteed relative order.
			weightItems.Sort (new ItemWeightSort());

			items = new List<CatalogItem> ();
			for (int i = 0; i < weightItems.Count; i++) {
				items.Add (weightItems [i].Item);
			}

			return items;
		}

		/// <summary>
		/// Reads section.items on each child, so nested sections get resolved and cached as a side
		/// effect. The recursion ends only if no section refers back to one of its ancestors.
		/// </summary>
		private int GetSubItemWeight(CatalogSection section) {
			int weight = 0;

			if(section == null || section.items == null) {
				return 0;
			}

			for(int i = 0;i<section.items.Count;i++) {
				CatalogItem item = section.items [i];
				if (item.isSection) {
					weight += GetSubItemWeight (item.section);
				} else if (!string.IsNullOrEmpty (item.downloadURL) && CacheManager.Instance.IsResourceInCache (item.downloadURL)) {
					weight += 10;
				}
			}

			return weight;
		}
		
		class ItemWeightSort : IComparer<ItemWeight>
		{
			public int Compare(ItemWeight c1, ItemWeight c2)
			{
				if (c1.Weight < c2.Weight)
				{
					return 1;
				}
				else if (c1.Weight == c2.Weight)
				{
					return 0;
				}
				else
				{
					return -1;
				}
			}
		}

		struct ItemWeight
		{
			public CatalogItem Item;
			public int Weight;
		}
    }
}
