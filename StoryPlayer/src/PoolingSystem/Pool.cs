using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace PoolingSystem
{
	/// <summary>
	/// How one prefab is pooled: how many copies are made up front and whether the count is capped.
	/// </summary>
	[Serializable]
	public partial class PoolOptions
	{
		public GameObject Prefab;
		public int PreLoad;
		public bool Limit;
		public int MaxCount;
		public NotificationType Notification;
	}

	/// <summary>
	/// A pool of reusable GameObjects kept as inactive children of the pool's object. Spawn hands out
	/// an idle copy of the prefab (making one when none is idle), Despawn takes it back.
	/// </summary>
	public partial class Pool : MonoBehaviour
	{
		public List<PoolOptions> PoolOptionsContainer = new List<PoolOptions>();

		private readonly Dictionary<GameObject, Stack<GameObject>> _Idle = new Dictionary<GameObject, Stack<GameObject>>();
		private readonly Dictionary<GameObject, GameObject> _PrefabOf = new Dictionary<GameObject, GameObject>();
		private readonly Dictionary<GameObject, int> _LiveCount = new Dictionary<GameObject, int>();

		/// <summary>
		/// Makes the PreLoad copies of every listed prefab.
		/// </summary>
		public void PreLoad()
		{
			foreach (PoolOptions options in PoolOptionsContainer)
			{
				if (options.Prefab == null)
					continue;

				Stack<GameObject> idle = GetIdle(options.Prefab);
				while (idle.Count < options.PreLoad)
				{
					GameObject go = Create(options.Prefab);
					go.SetActive(false);
					idle.Push(go);
				}
			}
		}

		public GameObject Spawn(GameObject prefab)
		{
			return Spawn(prefab, prefab.transform.position, prefab.transform.rotation);
		}

		/// <summary>
		/// Returns null when the prefab's options cap the count and that many copies are out.
		/// </summary>
		public GameObject Spawn(GameObject prefab, Vector3 position, Quaternion rotation)
		{
			PoolOptions options = GetOptions(prefab);
			int live;
			_LiveCount.TryGetValue(prefab, out live);
			if (options.Limit && options.MaxCount > 0 && live >= options.MaxCount)
			{
				Debug.LogWarning("Pool limit reached for " + prefab.name);
				return null;
			}

			Stack<GameObject> idle = GetIdle(prefab);
			GameObject go = null;
			while (go == null && idle.Count > 0)
			{
				go = idle.Pop();
			}
			if (go == null)
			{
				go = Create(prefab);
			}

			go.transform.SetParent(null, false);
			go.transform.position = position;
			go.transform.rotation = rotation;
			go.SetActive(true);
			_LiveCount[prefab] = live + 1;
			Notify(go, options.Notification, "OnSpawn");
			return go;
		}

		public void Despawn(GameObject go)
		{
			Despawn(go, 0f);
		}

		/// <summary>
		/// Objects the pool did not make are destroyed instead.
		/// </summary>
		public void Despawn(GameObject go, float delay)
		{
			if (go == null)
				return;

			if (delay > 0f)
			{
				StartCoroutine(DelayedDespawn(go, delay));
				return;
			}

			GameObject prefab;
			if (!_PrefabOf.TryGetValue(go, out prefab))
			{
				Destroy(go);
				return;
			}

			Stack<GameObject> idle = GetIdle(prefab);
			if (!go.activeSelf && idle.Contains(go))
				return;

			Notify(go, GetOptions(prefab).Notification, "OnDespawn");
			go.SetActive(false);
			go.transform.SetParent(transform, false);
			idle.Push(go);
			_LiveCount[prefab] = Math.Max(0, _LiveCount[prefab] - 1);
		}

		private IEnumerator DelayedDespawn(GameObject go, float delay)
		{
			yield return new WaitForSeconds(delay);
			Despawn(go, 0f);
		}

		private GameObject Create(GameObject prefab)
		{
			GameObject go = Instantiate(prefab, transform);
			go.name = prefab.name;
			_PrefabOf[go] = prefab;
			return go;
		}

		private Stack<GameObject> GetIdle(GameObject prefab)
		{
			Stack<GameObject> idle;
			if (!_Idle.TryGetValue(prefab, out idle))
			{
				idle = new Stack<GameObject>();
				_Idle.Add(prefab, idle);
			}
			return idle;
		}

		/// <summary>
		/// A prefab spawned without options is pooled with the defaults.
		/// </summary>
		private PoolOptions GetOptions(GameObject prefab)
		{
			PoolOptions options = PoolOptionsContainer.Find(o => o.Prefab == prefab);
			if (options == null)
			{
				options = new PoolOptions { Prefab = prefab, Notification = NotificationType.Interface };
				PoolOptionsContainer.Add(options);
			}
			return options;
		}

		private static void Notify(GameObject go, NotificationType type, string message)
		{
			switch (type)
			{
				case NotificationType.Interface:
					foreach (IPoolObject p in go.GetComponents<IPoolObject>())
					{
						if (message == "OnSpawn") p.OnSpawn(); else p.OnDespawn();
					}
					break;
				case NotificationType.SendMessage:
					go.SendMessage(message, SendMessageOptions.DontRequireReceiver);
					break;
				case NotificationType.BroadcastMessage:
					go.BroadcastMessage(message, SendMessageOptions.DontRequireReceiver);
					break;
			}
		}
	}
}
