using UnityEngine;
using PeldaNor.StoryPlayer;

namespace StoryPlayer
{
	/// <summary>
	/// Plays short sounds (button clicks) on an audio source that outlives page changes, so a click
	/// that leaves the page is still heard.
	/// </summary>
	public class StoryPersistentAudioResourcePlayer : MonoBehaviour
	{
		private static StoryPersistentAudioResourcePlayer _instance;

		private AudioSource audioSource;

		private static StoryPersistentAudioResourcePlayer Instance
		{
			get
			{
				if (_instance == null)
				{
					var go = new GameObject("StoryPersistentAudioResourcePlayer");
					DontDestroyOnLoad(go);
					_instance = go.AddComponent<StoryPersistentAudioResourcePlayer>();
				}
				return _instance;
			}
		}

		void Awake()
		{
			audioSource = gameObject.EnsureComponent<AudioSource>();
		}

		/// <summary>
		/// A resource whose clip is not loaded plays nothing.
		/// </summary>
		public static void PlayOneshot(StoryAudioResource resource)
		{
			if (resource == null || resource.Clip == null) return;
			Instance.audioSource.PlayOneShot(resource.Clip);
		}
	}
}
