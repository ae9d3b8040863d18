using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;
using UnityEngine.Networking;

namespace PeldaNor.Cache
{
	/// <summary>
	/// Downloads resources by url and keeps them in a file cache under the temporary cache path;
	/// the files are listed in the database (CachedFile rows) so they survive a restart. Textures
	/// stay in memory until ClearMemCache.
	/// </summary>
	public partial class CacheManager : UnitySingleton<CacheManager>
	{
		private const string CacheFolder = "ResourceCache";

		private ulong _NextID;
		private readonly Dictionary<string, CacheItem> _MemCache = new Dictionary<string, CacheItem>();

		private string CachePath
		{
			get
			{
				string path = Path.Combine(Application.temporaryCachePath, CacheFolder);
				Directory.CreateDirectory(path);
				return path;
			}
		}

		/// <summary>
		/// Starts loading the resource and returns the request id the callbacks receive. A cached
		/// file is read from disk; otherwise the url is downloaded and stored when storeInCache.
		/// </summary>
		public ulong LoadResource(string url, MKExternal.ResourceType type, MKExternal.ResourceCallback onLoaded, MKExternal.FailureCallback onFailure, MKExternal.ProgressCallback onProgress = null, bool storeInCache = true)
		{
			_CancelledUrls.Remove(url);
			ulong id = ++_NextID;
			StartCoroutine(Load(id, url, type, onLoaded, onFailure, onProgress, storeInCache));
			return id;
		}

		/// <summary>
		/// The same load by the cache's own resource type, whose values match MKExternal's.
		/// </summary>
		public ulong LoadResource(string url, ResourceType type, MKExternal.ResourceCallback onLoaded, MKExternal.FailureCallback onFailure, MKExternal.ProgressCallback onProgress = null, bool storeInCache = true)
		{
			return LoadResource(url, (MKExternal.ResourceType)type, onLoaded, onFailure, onProgress, storeInCache);
		}

		public bool IsResourceInCache(string url)
		{
			object path;
			return IsResourceInCache(url, out path);
		}

		public bool IsResourceInCache(string url, out object path)
		{
			path = null;
			if (string.IsNullOrEmpty(url))
				return false;

			var row = UnitySingleton<DBManager>.Instance.GetCachedFile(url);
			if (row == null || !(File.Exists(row.Filename) || Directory.Exists(row.Filename)))
				return false;

			path = row.Filename;
			return true;
		}

		/// <summary>
		/// Frees the resources held in memory; the files stay in the cache.
		/// </summary>
		public void ClearMemCache()
		{
			foreach (var item in _MemCache.Values)
			{
				item.Release();
			}
			_MemCache.Clear();
		}

		private IEnumerator Load(ulong id, string url, MKExternal.ResourceType type, MKExternal.ResourceCallback onLoaded, MKExternal.FailureCallback onFailure, MKExternal.ProgressCallback onProgress, bool storeInCache)
		{
			CacheItem memItem;
			if (_MemCache.TryGetValue(url, out memItem) && memItem.HasLoaded)
			{
				onLoaded?.Invoke(id, memItem.GetResource());
				yield break;
			}

			object cachedPath;
			byte[] bytes = null;
			string file = Path.Combine(CachePath, FileNameFor(url));
			if (IsResourceInCache(url, out cachedPath) && File.Exists((string)cachedPath))
			{
				file = (string)cachedPath;
				bytes = File.ReadAllBytes(file);
			}
			else
			{
				using (var request = UnityWebRequest.Get(url))
				{
					request.SendWebRequest();
					while (!request.isDone)
					{
						if (_CancelledUrls.Remove(url))
							yield break;
						onProgress?.Invoke(id, Mathf.Max(0f, request.downloadProgress));
						yield return null;
					}

					if (request.isNetworkError || request.isHttpError)
					{
						Debug.LogError("Cache: failed to load " + url + ": " + request.error);
						onFailure?.Invoke(id);
						yield break;
					}
					bytes = request.downloadHandler.data;
				}

				if (storeInCache)
				{
					File.WriteAllBytes(file, bytes);
					UnitySingleton<DBManager>.Instance.AddCachedFile(new CachedFile
					{
						Url = url,
						Filename = file,
						ResourceType = (int)type,
						CreatedDate = (uint)DateTimeOffset.UtcNow.ToUnixTimeSeconds(),
						Lastaccess = (uint)DateTimeOffset.UtcNow.ToUnixTimeSeconds(),
						SizeOnDisk = bytes.Length
					});
				}
			}

			onProgress?.Invoke(id, 1f);
			onLoaded?.Invoke(id, ToResource(url, type, bytes, file));
		}

		private object ToResource(string url, MKExternal.ResourceType type, byte[] bytes, string file)
		{
			switch (type)
			{
				case MKExternal.ResourceType.Text:
				case MKExternal.ResourceType.simpleString:
					return Encoding.UTF8.GetString(bytes);
				case MKExternal.ResourceType.Texture2D:
					var texture = new Texture2D(2, 2);
					texture.LoadImage(bytes);
					_MemCache[url] = new TextureCacheItem(url, texture, file, bytes.Length);
					return texture;
				default:
					return file;
			}
		}

		private static string FileNameFor(string url)
		{
			using (var md5 = MD5.Create())
			{
				var hash = md5.ComputeHash(Encoding.UTF8.GetBytes(url));
				return BitConverter.ToString(hash).Replace("-", "").ToLowerInvariant() + Path.GetExtension(new Uri(url, UriKind.RelativeOrAbsolute).IsAbsoluteUri ? new Uri(url).AbsolutePath : url);
			}
		}
	}
}
