/*
 * Sets the material of the RawImage on this GameObject from the item of the linked
 * CatalogItemRenderer and the current connectivity.
 */
using UnityEngine;
using UnityEngine.UI;
using Flux;
using PeldaNor.Flux;

namespace PeldaNor
{
	public class NoNetMaterialToggler : MonoBehaviour, IFluxStoreObserver
	{
		public Material NoNetMaterial;

		private RawImage _Image;

		public CatalogItemRenderer CatItemRenderer;

		// Use this for initialization
		void Start ()
		{
		}

		void OnEnable()
		{
		}

		public void Refresh(IFluxEvent refreshEvent)
		{
		}

		/// <summary>
		/// Follows the same rules as CatalogItemRenderer's material choice, except that an offline
		/// section reference with cached content keeps its current material instead of having it
		/// cleared. The RawImage is looked up on first use.
		/// </summary>
		private void InvalidateMaterial()
		{
			if (_Image == null)
				_Image = GetComponent<RawImage>();

			if (!InternetChecker.Instance.HasInternet)
			{
				CatalogItem item = CatItemRenderer.Item;

				if (item.itemType == CatalogItem.ItemType.Content)
				{
					if (!string.IsNullOrEmpty(item.downloadURL) && !Cache.CacheManager.Instance.IsResourceInCache(item.downloadURL))
						_Image.material = NoNetMaterial;
					else
						_Image.material = null;
				}
				else if (item.section != null)
				{
					bool sectionHasContext = GetSubItemContent(item.section);

					if (!sectionHasContext)
						_Image.material = NoNetMaterial;
				}
			}
			else
				_Image.material = null;
		}

		/// <summary>
		/// Returns true at the first cached download URL found anywhere below the section,
		/// searching nested sections depth first.
		/// </summary>
		bool GetSubItemContent(CatalogSection section)
		{
			bool hasContent = false;

			if (section.items == null)
				return false;

			for (int i = 0; i < section.items.Count; i++)
			{
				CatalogItem secItem = section.items[i];

				if(secItem.isSection)
					hasContent = GetSubItemContent(secItem.section);
				else if (!string.IsNullOrEmpty(secItem.downloadURL))
				{
					if (Cache.CacheManager.Instance.IsResourceInCache(secItem.downloadURL))
						hasContent = true;
				}

				if (hasContent)
					return true;
			}	

			return false;
		}
	}
}
