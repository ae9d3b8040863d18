/*
 * Wraps one resource downloaded from a URL, along with its file on disk, its sizes and its access
 * times. An item is built in one of two ways: with a resource already loaded, which marks it
 * loaded at once, or from stored metadata with no resource, which SetResource fills in later.
 * GetResource refreshes the access time, Release clears the loaded flag, and Delete releases the
 * item before removing its file. HasExpired measures age from the creation time against the
 * subclass Lifetime, counted in seconds.
 */
using System;
using System.IO;
using UnityEngine;

namespace PeldaNor.Cache
{
	#region ICacheItem
	public abstract class CacheItem : ICacheItem
	{
		#region Member variables
		protected object m_Resource;
		#endregion

		#region Properties
		public bool HasLoaded { get; private set; }
		public DateTime LastAccess { get; private set; }
		public DateTime CreatedDate { get; private set; }
		public int SizeOnMemory { get; protected set; }
		public int SizeOnDisk { get; protected set; }
		public abstract MKExternal.ResourceType ResourceType { get; }
		public string URL { get; private set; }
		protected abstract int Lifetime { get; }
		public string FileFullPath { get; private set; }

		#endregion

		#region Constructors
		/// <summary>
		/// A null resource throws before any other field is set. Creation and access times start at
		/// the same moment, and the subclass constructor sets SizeOnMemory.
		/// </summary>
		public CacheItem(string url, object resource, string fileFullPath, int fileSize)
		{
			this.URL = url;
			if (resource != null)
				this.HasLoaded = true;
			else
				throw new System.InvalidOperationException("Tried to create a CacheItem with nulled resource.");
			this.m_Resource = resource;
			this.CreatedDate = LastAccess = System.DateTime.Now;
			FileFullPath = fileFullPath;
			this.SizeOnDisk = fileSize;
		}

		/// <summary>
		/// Rebuilds an item from stored metadata: it starts unloaded, with the saved times and
		/// sizes, until SetResource supplies the object.
		/// </summary>
		public CacheItem(string url, string fileFullPath, int fileSize, int memSize, DateTime lastAccess, DateTime dateCreated)
		{
			this.URL = url;
			this.HasLoaded = false;
			this.m_Resource = null;
			this.LastAccess = lastAccess;
			this.CreatedDate = dateCreated;
			FileFullPath = fileFullPath;
			this.SizeOnMemory = memSize;
			this.SizeOnDisk = fileSize;
		}

		#endregion

		#region Core methods
		/// <summary>
		/// Return the cached object.
		/// </summary>
		/// <returns>The object.</returns>
		public object GetResource()
		{
			// Items rebuilt from metadata throw here until SetResource has run. A successful read
			// counts as an access.
			if (m_Resource == null)
				throw new System.InvalidOperationException("Trying to access an uninitialized resource from url " + URL);
			LastAccess = System.DateTime.Now;
			return m_Resource;
		}

		/// <summary>
		/// Marks the item loaded but leaves SizeOnMemory and LastAccess unchanged.
		/// </summary>
		public virtual void SetResource(object resource)
		{
			if (resource == null)
				throw new System.InvalidOperationException("Trying to initialize a resource with a null value.");

			HasLoaded = true;
			this.m_Resource = resource;
		}

		public void Delete()
		{
			Release();
			DeleteFromDisk();
		}

		public virtual void Release()
		{
			HasLoaded = false;

		}

		protected virtual void DeleteFromDisk()
		{
			if (File.Exists(FileFullPath))
			{
				File.Delete(FileFullPath);
			}
		}

		protected abstract object LoadResource();

		/// <summary>
		/// HasLoaded is not touched here. Memory size is recomputed only for a non-null resource,
		/// and the access time moves only when updateAccess is true.
		/// </summary>
		public void Update(object resource, string filename, int size, bool updateAccess = false)
		{
			this.m_Resource = resource;
			FileFullPath = filename;
			SizeOnDisk = size;
			if (resource != null)
				this.SizeOnMemory = CalcMemSize();
			
			if (updateAccess)
				LastAccess = DateTime.Now;
		}

		protected abstract int CalcMemSize();

		/// <summary>
		/// A Lifetime of zero or less never expires. With Lifetime 5 and an item created 6 seconds
		/// ago, this returns true.
		/// </summary>
		public bool HasExpired()
		{
			if (Lifetime > 0)
			{

				if ((System.DateTime.Now - CreatedDate) > System.TimeSpan.FromSeconds(Lifetime))
					return true;
				else
					return false;
			}
			else return false;
		}
		#endregion
	}

	#endregion
}
