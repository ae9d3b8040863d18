/*
 * Cache entry for a downloaded video kept as a directory on disk. It holds nothing in memory: it
 * loads nothing, reports zero memory size, and deletes its directory recursively when removed from
 * disk.
 */
using UnityEngine;
using System;
using System.IO;

namespace PeldaNor.Cache
{
	public sealed class VideoCacheItem : CacheItem
	{
		/// <summary>
		/// New entry: the file path is passed to the base twice and the memory size is zeroed.
		/// </summary>
		public VideoCacheItem (string url, string fileFullPath, int fileSize)
		     : base (url, fileFullPath, fileFullPath, fileSize)
		{
			SizeOnMemory = 0;
		}

		public VideoCacheItem (
		       string url, string fileFullPath, int fileSize, int memSize, 
		       System.DateTime lastAccess, System.DateTime createdDate)
		     : base (url, fileFullPath, fileSize, memSize, lastAccess, createdDate)
		{
			// Restored entry: the resource is the path string itself.
			m_Resource = fileFullPath;
		}

		public override MKExternal.ResourceType ResourceType {
			get {
				return MKExternal.ResourceType.VIDEO;
			}
		}

		protected override int Lifetime {
			get {
				return (int)(0);
			}
		}

		public override void Release ()
		{
			base.Release ();
		}

		protected override object LoadResource ()
		{
			return null;
		}

		protected override int CalcMemSize ()
		{
			return 0;
		}

		protected override void DeleteFromDisk ()
		{
			if (Directory.Exists (FileFullPath)) {
				Directory.Delete (FileFullPath, true);
			}
		}
	}
}
