/*
 * Checks whether a catalog item's cached download is usable: non-HTML items need only a cache
 * entry, while HTML items also need a descriptor file.
 */
using System.IO;

namespace PeldaNor
{
    using Cache;

    public class ContentValidator
    {
        public static bool IsCachedContentValid(CatalogItem item)
        {
            if (!Singleton<CacheManager>.Instance.IsResourceInCache(item.downloadURL))
                return false;

            if (!item.isHTMLContent)
                return true;

            object pathObj;
            if (Singleton<CacheManager>.Instance.IsResourceInCache(item.downloadURL, out pathObj))
            {
                // The cache lookup's out value is cast to a string and treated as the folder that
                // must hold the descriptor.
                var descriptorPath = Path.Combine((string)pathObj, "descriptor.json");
                return File.Exists(descriptorPath);
            }

            return false;
        }
    }
}
