using System.Collections.Generic;
using System.IO;

namespace PeldaNor.Cache
{
	/// <summary>
	/// Cancelling a download in progress, and dropping a cached copy so that the next load
	/// downloads the resource again.
	/// </summary>
	public partial class CacheManager
	{
		private readonly HashSet<string> _CancelledUrls = new HashSet<string>();

		/// <summary>
		/// Stops the download of this url that is running; its callbacks are not called.
		/// </summary>
		public void CancelResource(string url)
		{
			if (!string.IsNullOrEmpty(url))
				_CancelledUrls.Add(url);
		}

		public void RemoveResourceFromCacheOnly(string url)
		{
			CacheItem memItem;
			if (_MemCache.TryGetValue(url, out memItem))
			{
				memItem.Release();
				_MemCache.Remove(url);
			}
			object path;
			if (IsResourceInCache(url, out path) && File.Exists((string)path))
				File.Delete((string)path);
		}
	}
}
