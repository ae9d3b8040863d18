/*
 * Holds one catalog entry, which is either playable content or a reference to a section, and
 * derives from its fields how it is opened and where it is fetched from. A section reference
 * resolves through originCatalog using the item's own id, and the isReferenceTo flags compare that
 * id with fixed section ids. Non-video, non-parent content is split by its links: a KBM link marks
 * KAM content, a linkURL ending in .json marks story-player content, and any other linkURL without
 * a KBM link marks HTML content.
 */
using System;
using System.IO;

namespace PeldaNor
{
	public class CatalogItem
	{
		public string id;

		public PeldaNor.ContentManager.Catalog originCatalog;

		public string title;
		public string englishTitle;

		public long lastUpdate;
		public string imageURL;

		public enum ItemType {
			Content,
			Section
		}

		public enum ItemSubType {
			Video,
			Story,
			Parent,
			Game,
			Drawing
		}

		public ItemType itemType;
		public ItemSubType itemSubType;

		public string linkURL;
		public string linkKBMURL;
		public string text;
		public string urlExternal;

		public bool isSection {
			get {
				return this.itemType == ItemType.Section;
			}
		}

		public bool isContent {
			get {
				return this.itemType == ItemType.Content;
			}
		}

		/// <summary>
		/// Looked up again on every access. It is null when the origin catalog has no section with
		/// this id, which isReferenceToThematicChannel checks before reading it.
		/// </summary>
		public CatalogSection section {
			get {
				return this.originCatalog.getSectionWithID (this.id);
			}
		}

		public bool isReferenceToSurpriserySection {
			get {
				return this.isSection && this.id == "surprisery";
			}
		}

		public bool isReferenceToGamesSection {
			get {
				return this.isSection && this.id == "games";
			}
		}

		public bool isReferenceToVideosSection {
			get {
				return this.isSection && this.id == "video";
			}
		}

		public bool isReferenceToDrawingsSection {
			get {
				return this.isSection && this.id == "drawings";
			}
		}

		public bool isReferenceToPlanetSection {
			get {
				return this.isSection && this.id == "planet";
			}
		}

		public bool isReferenceToStoriesSection {
			get {
				return this.isSection && this.id == "bedTimeStories";
			}
		}

		public bool isReferenceToThematicChannel {

			get {
				return this.isSection && this.section != null && this.section.isThematicChannel;
			}
		}

		public bool isVideoContent {
			get {
				return this.itemType == ItemType.Content && this.itemSubType == ItemSubType.Video;
			}
		}

		public bool isKAMContent {
			get {
				return this.itemType == ItemType.Content && this.linkKBMURL != null && itemSubType != ItemSubType.Video && itemSubType != ItemSubType.Parent;
			}
		}

		public bool isStoryPlayerContent {
			get {
				// Path.GetExtension returns the extension with its leading dot, and the comparison
				// is case-sensitive, so a link ending in .JSON does not qualify.
				return this.itemType == ItemType.Content && this.linkURL != null && Path.GetExtension (this.linkURL) == ".json" && itemSubType != ItemSubType.Video && itemSubType != ItemSubType.Parent;
			}
		}

		public bool isHTMLContent {
			get {

				string ext = Path.GetExtension (this.linkURL);
				return this.itemType == ItemType.Content && itemSubType != ItemSubType.Video && itemSubType != ItemSubType.Parent && this.linkKBMURL == null && this.linkURL != null && ext != ".json";
			}
		}			

		public bool isLinkToExternalContent {
			get {
				return this.itemType == ItemType.Content && this.itemSubType == ItemSubType.Parent && this.urlExternal != null;
			}
		}	

		/// <summary>
		/// A KBM link always takes priority. For video, every occurrence of m3u8 in the link is
		/// replaced with mp4, so a link ending in /clip.m3u8 becomes /clip.mp4. streamingURL keeps
		/// the original link.
		/// </summary>
		public string downloadURL {
			get {
				if (this.linkKBMURL != null) {
					return this.linkKBMURL;
				} else if (this.isVideoContent) {

					if (this.linkURL == null)
						return null;

					string url = this.linkURL;
					string newURL = url.Replace ("m3u8", "mp4");
					return newURL;
				} else {
					return this.linkURL;
				}
			}
		}

		public string streamingURL {
			get {
				return this.linkURL;
			}
		}

		public bool IsDRMProtectedVideo {
			get {
				return this.linkURL.StartsWith ("https://videossl.brandcontent.example");
			}
		}

		/// <summary>
		/// True only for the fixed id kam_debug, whatever the item's type.
		/// </summary>
		public bool isKAMDebugContent {
			get {
				return this.id == "kam_debug";
			}
		}

		public override string ToString ()
		{
			return string.Format ("[CatalogItem: id={0}, type={1}, subType={2}]", id, itemType.ToString(),itemSubType.ToString());
		}
	}
}
