namespace PeldaNor.Cache
{
	public partial class CacheManager
	{
		private const string StorageSettingKey = "cache_storage_mb";
		private const int DefaultStorageMB = 500;

		/// <summary>
		/// The space (MB) the parent allows the content cache to take, kept in the database.
		/// </summary>
		public int GetStorage()
		{
			return UnitySingleton<DBManager>.Instance.GetSetting(StorageSettingKey, DefaultStorageMB);
		}

		public void SetStorage(int megabytes)
		{
			UnitySingleton<DBManager>.Instance.AddSetting(StorageSettingKey, megabytes);
		}
	}
}
