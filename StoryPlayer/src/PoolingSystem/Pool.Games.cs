using UnityEngine;

namespace PoolingSystem
{
	/// <summary>
	/// What the games call on a pool with a component of the prefab in place of its GameObject.
	/// </summary>
	public partial class Pool
	{
		public T Spawn<T>(T prefab) where T : Component
		{
			return Spawn(prefab, prefab.transform.position, prefab.transform.rotation);
		}

		public T Spawn<T>(T prefab, Vector3 position, Quaternion rotation) where T : Component
		{
			GameObject go = Spawn(prefab.gameObject, position, rotation);
			return go != null ? go.GetComponent<T>() : null;
		}

		/// <summary>
		/// The copy goes back to the pool after duration seconds.
		/// </summary>
		public T SpawnForDuration<T>(T prefab, float duration) where T : Component
		{
			return SpawnForDuration(prefab, prefab.transform.position, prefab.transform.rotation, duration);
		}

		public T SpawnForDuration<T>(T prefab, Vector3 position, Quaternion rotation, float duration) where T : Component
		{
			T spawned = Spawn(prefab, position, rotation);
			if (spawned != null)
				Despawn(spawned.gameObject, duration);
			return spawned;
		}

		public void Despawn(Component component)
		{
			Despawn(component, 0f);
		}

		public void Despawn(Component component, float delay)
		{
			if (component != null)
				Despawn(component.gameObject, delay);
		}
	}
}
