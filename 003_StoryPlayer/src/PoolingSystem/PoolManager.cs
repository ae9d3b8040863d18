using System.Collections.Generic;
using UnityEngine;

namespace PoolingSystem
{
	/// <summary>
	/// The named pools of the games. A pool is a Pool object under the parent given at creation (a game's
	/// recycle bin), so it goes with its game; Pools[name] and GetPool make the pool when it does not exist.
	/// </summary>
	public static class PoolManager
	{
		public class PoolTable
		{
			private readonly Dictionary<string, Pool> _Pools = new Dictionary<string, Pool>();

			public Pool this[string name]
			{
				get { return GetPool(name); }
			}

			internal bool TryGet(string name, out Pool pool)
			{
				return _Pools.TryGetValue(name, out pool) && pool != null;
			}

			internal void Set(string name, Pool pool)
			{
				_Pools[name] = pool;
			}
		}

		public static readonly PoolTable Pools = new PoolTable();

		public static bool ContainsPool(string name)
		{
			Pool pool;
			return Pools.TryGet(name, out pool);
		}

		public static Pool GetPool(string name)
		{
			return GetPool(name, null);
		}

		private static Pool GetPool(string name, Transform parent)
		{
			Pool pool;
			if (!Pools.TryGet(name, out pool))
			{
				var go = new GameObject("Pool " + name);
				if (parent != null)
					go.transform.SetParent(parent, false);
				pool = go.AddComponent<Pool>();
				Pools.Set(name, pool);
			}
			return pool;
		}

		/// <summary>
		/// Makes count copies of prefab up front; recycle caps the live copies at maxCount.
		/// </summary>
		public static Pool CreatePool(string name, GameObject prefab, int count, bool recycle, int maxCount = 0, Transform parent = null)
		{
			Pool pool = GetPool(name, parent);
			CreatePoolOptionsContainer(pool, prefab, count, recycle, maxCount);
			return pool;
		}

		public static Pool CreatePool<T>(string name, T prefab, int count, bool recycle, int maxCount = 0, Transform parent = null) where T : Component
		{
			return CreatePool(name, prefab.gameObject, count, recycle, maxCount, parent);
		}

		public static void CreatePoolOptionsContainer(Pool pool, GameObject prefab, int count, bool recycle, int maxCount)
		{
			PoolOptions options = pool.PoolOptionsContainer.Find(o => o.Prefab == prefab);
			if (options == null)
			{
				options = new PoolOptions { Prefab = prefab, Notification = NotificationType.Interface };
				pool.PoolOptionsContainer.Add(options);
			}
			options.PreLoad = count;
			options.Limit = recycle;
			options.MaxCount = maxCount;
			pool.PreLoad();
		}
	}
}
