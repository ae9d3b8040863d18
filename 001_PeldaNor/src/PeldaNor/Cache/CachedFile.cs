/*
 * Row shape for the cache database: one row per URL, with the resource type and times stored as
 * integers.
 */
using UnityEngine;
using SimpleSQL;

namespace PeldaNor.Cache
{
	public class CachedFile
	{
		[PrimaryKey]
		public string Url { get; set; }
		public string Filename { get; set; }
		public int ResourceType { get; set; }
		public uint Lastaccess { get; set; }
		public uint CreatedDate { get; set; }
		public int SizeOnDisk { get; set; }
		public int SizeOnMemory { get; set; }
	}
}
