/*
 * Kinds of resource the cache layer distinguishes between.
 */
namespace PeldaNor.Cache
{
	public enum ResourceType {
		TEXT,
		TEXTURE,
		AUDIO,
		FOLDER,
		VIDEO
	}
}
