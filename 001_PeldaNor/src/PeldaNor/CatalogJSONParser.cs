/*
 * Turns the catalog JSON response into a Catalog for one locale. Parse reads the "result" node and
 * returns null when it has no "home" section. It then fills the catalog's item dictionaries from
 * three arrays, the six fixed sections from their named nodes, and custom sections from the
 * thematic channels. Sections store only item ids, while the items go into dictionaries keyed by
 * id. Json and Result keep the last input and the last catalog built.
 */
using SimpleJSON;
using System.Collections.Generic;
using UnityEngine;

namespace PeldaNor
{
	public class CatalogJSONParser : IParse<Catalog>
	{		
		private Locale locale;
		
		public CatalogJSONParser(Locale locale) {
			this.locale = locale;
		}
		
		public string Json { get; private set; }
		public Catalog Result { get; private set; }
		
		public Catalog Parse(string jsonStr) {
			this.Json = jsonStr;
			
			JSONNode N = JSON.Parse(jsonStr);

			// When "home" is missing, the method returns null with Json already stored and Result
			// unchanged from any earlier parse.
			JSONNode result = N["result"];
			if(result["home"] == null)
				return null;

			Catalog catalog = new Catalog(locale);
			catalog.timestamp = result["timestamp"].AsInt;
			// Catalog items and thematic channels both go into userItems, so a channel whose id
			// matches a catalog item is warned about and skipped; parent items have their own
			// dictionary.
			parseCatalogItemsFromJSON(result["catalogItems"].AsArray, catalog, ref catalog.userItems);
			parseCatalogItemsFromJSON(result["thematicChannels"].AsArray, catalog, ref catalog.userItems);
			parseCatalogItemsFromJSON(result["parentItems"].AsArray, catalog, ref catalog.parentItems);
						
			parseSectionFromJSONNode(result["home"], catalog, CatalogSection.SectionType.Home, ref catalog.homeSection);
			parseSectionFromJSONNode(result["video"], catalog, CatalogSection.SectionType.Video, ref catalog.videoSection);
			parseSectionFromJSONNode(result["bedTimeStories"], catalog, CatalogSection.SectionType.BedTimeStories, ref catalog.bedTimeStoriesSection);
			parseSectionFromJSONNode(result["drawings"], catalog, CatalogSection.SectionType.Drawings, ref catalog.drawingsSection);
			parseSectionFromJSONNode(result["games"], catalog, CatalogSection.SectionType.Games, ref catalog.gamesSection);
			parseSectionFromJSONNode(result["homeParents"], catalog, CatalogSection.SectionType.HomeParents, ref catalog.homeParentsSection);

			// Thematic channels are parsed a second time here, this time as custom sections keyed
			// by their id.
			parseCustomSectionsFromJSON(result["thematicChannels"].AsArray, catalog, ref catalog.customSections);

			this.Result = catalog;

			return catalog;
		}
				
		/// <summary>
		/// The first occurrence of an id wins and later duplicates only log a warning. Each item is
		/// pointed back at the catalog being built.
		/// </summary>
		private void parseCatalogItemsFromJSON(JSONArray jsonArray, Catalog originCatalog, ref Dictionary<string, CatalogItem> items) {
			for (int j = 0; j < jsonArray.Count; j++) {
				CatalogItem item = parseCatalogitemFromJSONNode(jsonArray[j]);
				item.originCatalog = originCatalog;
				if(items.ContainsKey(item.id))
					Debug.LogWarning("Item already exists in catalog " + item.id);
				else
					items.Add(item.id, item);
			}
		}

		private Dictionary<string, CatalogItem> parseCatalogItemsFromJSON(JSONArray jsonArray, Catalog originCatalog ) {
			Dictionary<string, CatalogItem> items = new Dictionary<string, CatalogItem>();
			for (int j = 0; j < jsonArray.Count; j ++) {
				CatalogItem item = parseCatalogitemFromJSONNode(jsonArray[j]);
				item.originCatalog = originCatalog;
				items.Add(item.id, item);
			}

			return items;
		}

		/// <summary>
		/// A node with an "items" key becomes a section. Any other node becomes content, whose
		/// subtype is the integer "type" cast to ItemSubType. A link URL, when present, is trimmed
		/// of surrounding whitespace.
		/// </summary>
		private CatalogItem parseCatalogitemFromJSONNode(JSONNode jsonNode) {
			
			CatalogItem item = new CatalogItem();
			
			item.englishTitle = (string) jsonNode["englishTitle"];
			item.title = (string) jsonNode["title"];
			item.imageURL = (string) jsonNode["bigImage"];
			item.id = (string) jsonNode["id"];
			item.linkURL = (string) jsonNode["link"];

			if(!string.IsNullOrEmpty(item.linkURL))
				item.linkURL = item.linkURL.Trim();

			item.linkKBMURL = (string)jsonNode["linkKBM"];
			item.urlExternal = (string)jsonNode["urlExternal"];
						
			if(jsonNode["items"] != null)
				item.itemType = CatalogItem.ItemType.Section;
			else {
				item.itemType = CatalogItem.ItemType.Content;
				item.itemSubType = (CatalogItem.ItemSubType) jsonNode["type"].AsInt;
			}
			
			return item;
		}
			
		/// <summary>
		/// Fills a section object passed in by the caller. The id, background image and English
		/// title are set only when their keys exist, so the section's existing values stay
		/// otherwise.
		/// </summary>
		private void parseSectionFromJSONNode(JSONNode jsonNode, Catalog originCatalog, CatalogSection.SectionType sectionType, ref CatalogSection section) {
			section.itemIds = parseItemIdsFromJSON(jsonNode["items"].AsArray);
			DebugAGExtensionMethods.Log(this, "Item ids " + section.itemIds.Count);
			section.soundLinkURL = (string) jsonNode["sound_link"];
			section.originCatalog = originCatalog;

			if(jsonNode["id"] != null)
				section.id = (string) jsonNode["id"];

			if(jsonNode["backgroundImage"] != null)
				section.backgroundImageURL = (string) jsonNode["backgroundImage"];

			if(jsonNode["englishTitle"] != null)
				section.englishTitle = (string) jsonNode["englishTitle"];

			section.sectionType = sectionType;
		}

		private List< string > parseItemIdsFromJSON(JSONArray jsonArray) {
			List< string > itemIds = new List< string >();
			for (int j = 0; j < jsonArray.Count; j ++)
				itemIds.Add((string) jsonArray[j]["id"]);
			
			return itemIds;
		}

		/// <summary>
		/// Each channel gets a fresh section added under its id; Dictionary.Add throws if an id
		/// repeats.
		/// </summary>
		private void parseCustomSectionsFromJSON(JSONArray jsonArray, Catalog originCatalog, ref Dictionary<string, CatalogSection> sections) {
			for (int j = 0; j < jsonArray.Count; j ++) {
				CatalogSection section = new CatalogSection();
				parseSectionFromJSONNode(jsonArray[j], originCatalog, CatalogSection.SectionType.Custom, ref section);
				sections.Add(section.id, section);
			}
		}
	}
}
