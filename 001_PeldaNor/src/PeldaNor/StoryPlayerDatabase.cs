/*
 * Keeps per-story progress in a JSON file under the device's persistent data path. The singleton
 * loads the file on first access. Reads fall back to a fresh progress object for unknown ids, and
 * every save rewrites the whole file.
 */
using System.IO;
using StoryPlayer;
using UnityEngine;

namespace PeldaNor
{
	/// <summary>
	/// A serializable dictionary type, so JsonUtility can write the map from story id to progress.
	/// </summary>
	[System.Serializable]
	class StoryProgressMap : SDictionary<string, StoryProgress> {}


	[System.Serializable]
	class StoryPlayerDatabaseContent
	{
		public StoryProgressMap storyProgressMap;
	}

	/// <summary>
	/// Stores progress data to disk
	/// </summary>
	public class StoryPlayerDatabase
	{
		private static StoryPlayerDatabase  _instance;
		public static  StoryPlayerDatabase Instance
		{
			get
			{
				if (_instance == null)
				{
					_instance = new StoryPlayerDatabase();
					// Loading happens once, on the first access to Instance.
					_instance.LoadFromDisk();
				}

				return _instance;
			}
		}
		
		private string StoragePath => System.IO.Path.Combine(DeviceUtils.PersistentInternalDataPath,"story_player_db.json");

		private StoryPlayerDatabaseContent _content;

		public StoryProgress LoadStoryProgress(string id)
		{
			if (!_content.storyProgressMap.ContainsKey(id))
			{
				// An unknown id yields a new StoryProgress, which is not stored until
				// SaveStoryProgress is called with it.
				return new StoryProgress();
			}
			
			return _content.storyProgressMap[id];
		}
		
		public void SaveStoryProgress(string id, StoryProgress progress)
		{
			// Overwrites any existing entry for the id before the file is rewritten.
			_content.storyProgressMap[id] = progress;
			SaveToDisk();
		}

		private void LoadFromDisk()
		{
			// When no file exists yet, an empty JSON object is parsed instead.
			string contentString = "{}";
			if (File.Exists(StoragePath))
			{
				contentString = File.ReadAllText(StoragePath);
			}
			_content            = JsonUtility.FromJson<StoryPlayerDatabaseContent>(contentString);
		}

		private void SaveToDisk()
		{
			File.WriteAllText(StoragePath, JsonUtility.ToJson(_content));
		}
	}
}
