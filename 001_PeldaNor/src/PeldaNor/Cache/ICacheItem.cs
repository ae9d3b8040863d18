using System;

namespace PeldaNor.Cache
{
	/// <summary>
	/// A cached resource, ordered by its last access when the cache is trimmed.
	/// </summary>
	public interface ICacheItem
	{
		DateTime LastAccess { get; }
	}
}
