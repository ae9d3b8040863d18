using System.Collections.Generic;
using UnityEngine;

namespace PoolingSystem
{
	/// <summary>
	/// The named pools of the running game. A pool is a Pool object made on first use (under the
	/// given parent, else at the root); a pool whose object was destroyed with its scene is made
	/// again.
	/// </summary>
	public static class PoolManager
	{
		private static readonly Dictionary<string, Pool> _Pools = new Dictionary<string, Pool>();

		/// <summary>
		/// The pools by name: Pools["Effects"] gives that pool, making it when missing.
		/// </summary>
		public static PoolTable Pools { get; } = new PoolTable();

		public class PoolTable
		{
			public Pool this[string poolName] { get { return GetPool(poolName); } }
		}

		public static bool ContainsPool(string poolName)
		{
			Pool pool;
			return _Pools.TryGetValue(poolName, out pool) && pool != null;
		}

		public static Pool GetPool(string poolName)
		{
			return GetPool(poolName, null);
		}

		private static Pool GetPool(string poolName, Transform parent)
		{
			Pool pool;
			if (!_Pools.TryGetValue(poolName, out pool) || pool == null)
			{
				var go = new GameObject("Pool " + poolName);
				if (parent != null)
					go.transform.SetParent(parent, false);
				pool = go.AddComponent<Pool>();
				_Pools[poolName] = pool;
			}
			return pool;
		}

		/// <summary>
		/// Makes the pool (or finds it) and readies count copies of the prefab; maxCount above 0
		/// caps how many can be out at once.
		/// </summary>
		public static Pool CreatePool(string poolName, GameObject prefab, int count = 0, bool recycle = false, int maxCount = 0, Transform parent = null)
		{
			Pool pool = GetPool(poolName, parent);
			CreatePoolOptionsContainer(pool, prefab, count, recycle, maxCount);
			return pool;
		}

		public static Pool CreatePool<T>(string poolName, T prefab, int count = 0, bool recycle = false, int maxCount = 0, Transform parent = null) where T : Component
		{
			return CreatePool(poolName, prefab.gameObject, count, recycle, maxCount, parent);
		}

		/// <summary>
		/// Adds the prefab's options to the pool (or raises its preload) and preloads the copies.
		/// </summary>
		public static void CreatePoolOptionsContainer(Pool pool, GameObject prefab, int count, bool recycle, int maxCount)
		{
			PoolOptions options = pool.PoolOptionsContainer.Find(o => o.Prefab == prefab);
			if (options == null)
			{
				options = new PoolOptions { Prefab = prefab, Notification = NotificationType.Interface };
				pool.PoolOptionsContainer.Add(options);
			}
			options.PreLoad = Mathf.Max(options.PreLoad, count);
			options.Limit = maxCount > 0;
			options.MaxCount = maxCount;
			pool.PreLoad();
		}
	}

}
