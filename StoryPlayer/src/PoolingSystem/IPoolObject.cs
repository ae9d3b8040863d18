namespace PoolingSystem
{
	/// <summary>
	/// Inherit to get the OnSpawn() and OnDespawn() callbacks in the group manager component's "Main" Gameobject
	/// </summary>
	public interface IPoolObject
	{
		/// <summary>
		/// This GameObject has been spawned
		/// </summary>
		void OnSpawn();

		/// <summary>
		/// This GameObject has been despawned
		/// </summary>
		void OnDespawn();
	}

	/// <summary>
	/// How spawn and despawn are reported to pooled objects; None sends no notification.
	/// </summary>
	public enum NotificationType
	{
		None,
		Interface,
		SendMessage,
		BroadcastMessage
	};
}
