/*
 * Callback shapes for cache loads, each keyed by a ulong resource id.
 */
using PeldaNor;

namespace PeldaNor.Cache
{
	public delegate void ResourceCallback( ulong id, object resource );
	public delegate void ProgressCallback( ulong id, float progress );
	public delegate void FailureCallback( ulong id );
}
