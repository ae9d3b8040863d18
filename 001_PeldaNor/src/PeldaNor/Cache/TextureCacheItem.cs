/*
 * Concrete cache items for textures, folders, generic files, text and audio. Each one fixes a
 * resource type and a lifetime in seconds, and some also fix a file extension. Each has two
 * constructors that match the base: one for a freshly loaded resource and one for rebuilding from
 * stored metadata. Folder and generic file items use the path itself as the resource, so a
 * restored one is marked loaded at once and releasing it keeps it loaded. A comparer orders items
 * by last access.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace PeldaNor.Cache
{
	public sealed class TextureCacheItem : CacheItem
	{
		public static string Extension
		{
			get { return ".img"; }
		}

		public override MKExternal.ResourceType ResourceType
		{
			get { return MKExternal.ResourceType.Texture2D; }
		}
		protected override int Lifetime
		{
			// Five seconds, counted by HasExpired from the creation time.
			get { return 5; }
		}

		public TextureCacheItem(string url, Texture2D resource, string fileFullPath, int fileSize)
			: base(url, resource, fileFullPath, fileSize)
		{
			// Four bytes per pixel, so a 256×256 texture counts as 262,144 bytes.
			this.SizeOnMemory = resource.width * resource.height * 4;
		}

		public TextureCacheItem(string url, string fileFullPath, int fileSize, int memSize, DateTime lastAccess, DateTime createdDate)
			: base(url, fileFullPath, fileSize, memSize, lastAccess, createdDate)
		{
		}

		/// <summary>
		/// The base clears the loaded flag, then the texture reference is dropped, so GetResource
		/// throws until SetResource runs again.
		/// </summary>
		public override void Release()
		{
			base.Release();

			if (m_Resource != null)
			{

				m_Resource = null;
			}
		}

		protected override object LoadResource()
		{
			return null;
		}

		protected override int CalcMemSize()
		{
			this.SizeOnMemory = ((Texture2D)m_Resource).width * ((Texture2D)m_Resource).height * 4;
			return SizeOnMemory;
		}
	}

	public sealed class FolderCacheItem : CacheItem
	{
		public override MKExternal.ResourceType ResourceType
		{
			get { return MKExternal.ResourceType.Folder; }
		}
		protected override int Lifetime
		{
			// A zero lifetime means HasExpired is always false.
			get { return 0; }
		}

		/// <summary>
		/// The folder path is passed as the resource, so the item counts as loaded from the start.
		/// </summary>
		public FolderCacheItem(string url, string folderPath, string fileFullPath, int fileSize)
			: base(url, folderPath, fileFullPath, fileSize)
		{
			this.SizeOnMemory = 0;
		}

		public FolderCacheItem(string url, string fileFullPath, int fileSize, int memSize, DateTime lastAccess, DateTime createdDate)
			: base(url, fileFullPath, fileSize, memSize, lastAccess, createdDate)
		{
			// Using the path as the resource makes a restored folder usable without a load step.
			SetResource(fileFullPath);
		}

		/// <summary>
		/// This empty override leaves HasLoaded true, because the resource is only a path.
		/// </summary>
		public override void Release()
		{

		}

		protected override object LoadResource()
		{
			return null;
		}

		protected override int CalcMemSize()
		{
			return 0;
		}

		/// <summary>
		/// Removes the whole directory tree recursively rather than a single file.
		/// </summary>
		protected override void DeleteFromDisk()
		{
			if (System.IO.Directory.Exists(this.FileFullPath))
				System.IO.Directory.Delete(this.FileFullPath, true);
		}
	}

	public sealed class GenericFileCacheItem : CacheItem
	{
		public override MKExternal.ResourceType ResourceType
		{
			get { return MKExternal.ResourceType.GenericFile; }
		}
		protected override int Lifetime
		{
			get { return 0; }
		}

		/// <summary>
		/// The same path serves as both the resource and the file path.
		/// </summary>
		public GenericFileCacheItem(string url, string fileFullPath, int fileSize)
			: base(url, fileFullPath, fileFullPath, fileSize)
		{
			this.SizeOnMemory = 0;
		}

		public GenericFileCacheItem(string url, string fileFullPath, int fileSize, int memSize, DateTime lastAccess, DateTime createdDate)
			: base(url, fileFullPath, fileSize, memSize, lastAccess, createdDate)
		{
			SetResource(fileFullPath);
		}

		public override void Release()
		{

		}

		protected override object LoadResource()
		{
			return null;
		}

		protected override int CalcMemSize()
		{
			return 0;
		}

		protected override void DeleteFromDisk()
		{
			if (System.IO.Directory.Exists(this.FileFullPath))
				System.IO.Directory.Delete(this.FileFullPath, true);
		}
	}

	public sealed class TextCacheItem : CacheItem
	{
		public static string Extension
		{
			get { return ".txt"; }
		}
		protected override int Lifetime
		{
			get { return 1; }
		}

		public override MKExternal.ResourceType ResourceType
		{
			get { return MKExternal.ResourceType.Text; }
		}

		public TextCacheItem(string url, string resource, string fileFullPath, int fileSize) : base(url, resource, fileFullPath, fileSize)
		{
			this.SizeOnMemory = 0;
		}

		/// <summary>
		/// Memory size is fixed at zero, and the item starts unloaded.
		/// </summary>
		public TextCacheItem(string url, string fileFullPath, int fileSize, DateTime lastAccess, DateTime createdDate) : base(url, fileFullPath, fileSize, 0, lastAccess, createdDate)
		{
		}

		protected override object LoadResource()
		{
			return null;
		}

		public override void Release()
		{
			base.Release();
		}

		protected override int CalcMemSize()
		{
			return 0;
		}
	}

	public sealed class AudioCacheItem : CacheItem
	{
		public override MKExternal.ResourceType ResourceType
		{
			get { return MKExternal.ResourceType.AudioClip; }
		}
		protected override int Lifetime
		{
			// Ten seconds, counted from creation.
			get { return 10; }
		}
		public static string Extension
		{
			get { return ".mp3"; }
		}

		public AudioCacheItem(string url, AudioClip resource, string fileFullPath, int fileSize)
			: base(url, resource, fileFullPath, fileSize)
		{
			this.SizeOnMemory = 0;
		}

		public AudioCacheItem(string url, string fileFullPath, int fileSize, DateTime lastAccess, DateTime createdDate)
			: base(url, fileFullPath, fileSize, 0, lastAccess, createdDate)
		{

		}

		public override void Release()
		{
			base.Release();

			if (m_Resource != null)
			{
				m_Resource = null;
			}
		}

		protected override object LoadResource()
		{
			return null;
		}

		protected override int CalcMemSize()
		{
			return 0;
		}
	}

	#region Comparer class

	/// <summary>
	/// Sorts in ascending order of last access, so the least recently used item comes first.
	/// </summary>
	struct CacheItemAccessItemDateComparer : IComparer<ICacheItem>
	{
		public int Compare(ICacheItem x, ICacheItem y)
		{
			return x.LastAccess.CompareTo(y.LastAccess);
		}
	}
	#endregion
}
