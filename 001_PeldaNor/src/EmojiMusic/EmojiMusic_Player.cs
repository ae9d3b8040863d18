/*
 * Plays one track at a time through an AudioSource added in Awake and reports play, pause, stop,
 * abrupt stop and end through static events. Offline tracks are decrypted into a temp file in the
 * music folder, loaded with WWW and played; other tracks go to RequestManager.StreamTrack, which
 * is given this player. Stop and PlayOffline unload and destroy the previous clip. Update raises
 * onEnd once near the end of a clip, and the cooldown flag holds it back until Play clears it.
 */
using System.Collections;
using System;
using System.IO;
using UnityEngine;
using EmojiMusic.AvoEx;

namespace EmojiMusic
{
	public class EmojiMusic_Player : TaltaZo.Singleton<EmojiMusic_Player>
	{
		/// <summary>
		/// Fades scale volume between zero and this value, while Awake starts the volume at 1.
		/// </summary>
		const float MAX_VOLUME = 0.8f;

		AudioSource audioSource;
		EmojiMusic_Track currentTrack;

		float startTime;
		/// <summary>
		/// Set once onEnd has fired for the current clip; cleared by Play.
		/// </summary>
		bool cooldown;

		/// <summary>
		/// Only one clip load runs at a time; a new LoadClip stops the previous one.
		/// </summary>
		Coroutine loadClip_routine;

		// Events
		public static event EventHandler<EmojiMusic_PlayerEvent> onPlay;
		public static event EventHandler<EmojiMusic_PlayerEvent> onStop;
		public static event EventHandler<EmojiMusic_PlayerEvent> onStopAbrupt;
		public static event EventHandler<EmojiMusic_PlayerEvent> onPause;
		public static event EventHandler<EmojiMusic_PlayerEvent> onEnd;

		static void RunEvent (EventHandler<EmojiMusic_PlayerEvent> evt, EmojiMusic_PlayerEvent args)
		{
			if (evt != null) {
				// The player singleton is always the sender.
				evt (EmojiMusic_Player.instance, args);
			}
		}

		public void PlayTrack (EmojiMusic_Track track = null)
		{
			if (track.IsAvailableOffline()) {
				PlayOffline (track);
			} else {
					TaltaZo.Singleton<RequestManager>.instance.StreamTrack (track, this);
			}
		}

        public void PlayClip(AudioClip clip, EmojiMusic_Track track = null)
        {
            // A clip that has already ended (cooldown set) is not stopped here, so onStop is not
            // raised after onEnd.
            if (audioSource.isPlaying && !cooldown)
            {
                Stop();
            }

            currentTrack = track;

            audioSource.clip = clip;
            Play();
        }
        public void Play()
		{
			audioSource.Play ();
			cooldown = false;
			startTime = Time.realtimeSinceStartup;
			RunEvent (onPlay, new EmojiMusic_PlayerEvent { track = currentTrack });
		}

		public void Pause ()
		{
			// Raised before pausing so timePlayed holds the current position.
			RunEvent (onPause, new EmojiMusic_PlayerEvent { timePlayed = audioSource.time, track = currentTrack });
			audioSource.Pause ();
		}

		public void Resume ()
		{
			audioSource.UnPause ();
		}

		public void Stop ()
		{
			// onStop needs a current track, but the clip is unloaded and destroyed regardless; any
			// exception there, such as a missing clip, is ignored.
			if (currentTrack != null) {
				RunEvent (onStop, new EmojiMusic_PlayerEvent { timePlayed = audioSource.time, track = currentTrack });
			}
			audioSource.Stop ();
			
			try
			{
				AudioClip _clip = audioSource.clip;
				audioSource.clip = null;
				_clip.UnloadAudioData();
				DestroyImmediate(_clip, false);
				_clip = null;
			} catch (Exception) {
			}
		}

		public float GetProgress ()
		{
			if (audioSource.clip != null) {
				
				// Clamped to 0..1; 30 s into a 120 s clip gives 0.25. A zero-length clip yields
				// NaN, which returns 0.
				float progress = (float)Math.Max (Math.Min (audioSource.time / audioSource.clip.length, 1), 0);

				if (!float.IsNaN (progress)) {
					return progress;
				}
				
				return 0;
			}

			return 0;
		}

		public bool IsPlaying ()
		{
			return audioSource.isPlaying;
		}

		public bool IsRepeating ()
		{
			return audioSource.loop;
		}

		public void SetRepeating (bool enable)
		{
			audioSource.loop = enable;
		}

		public void FadeIn (float fadeTime = 1f, float delay = 0f)
		{
			StartCoroutine (Fade_routine (true, fadeTime, delay, false));
		}

		public void FadeOut (float fadeTime = 1f, float delay = 0f, bool stopInTheEnd = true)
		{
			StartCoroutine (Fade_routine (false, fadeTime, delay, stopInTheEnd));
		}

		IEnumerator Fade_routine (bool fadeIn, float fadeTime, float delay, bool stopInTheEnd)
		{
			if (delay > 0f) {
				yield return new WaitForSeconds (delay);
			}

			float progress = 0;

			// Volume moves by deltaTime/fadeTime per frame; with fadeTime 2 at 60 fps that is
			// about 0.0083 per frame, about 120 frames. The line after the loop sets the exact end
			// volume.
			while (progress < 1f) {
				audioSource.volume = MAX_VOLUME * (fadeIn ? progress : 1f - progress);
				progress += Time.deltaTime / fadeTime;
				yield return null;
			}

			audioSource.volume = MAX_VOLUME * (fadeIn ? 1 : 0);

			if (stopInTheEnd) {
				Stop ();
			}
		}

		void PlayOffline (EmojiMusic_Track track) {

		if (audioSource.clip != null) {
				audioSource.Stop ();

				try
				{
					AudioClip _clip = audioSource.clip;
					audioSource.clip = null;
					_clip.UnloadAudioData();
					DestroyImmediate(_clip, false);
					_clip = null;
				} catch (Exception) {
				}
			}

			currentTrack = track;

		string path;
			try {
				// The local file is encrypted, so it is decrypted into a fixed temp file; a
				// failure is only logged, and loading still tries the temp path.
				byte[] data = AesEncryptor.Decrypt (File.ReadAllBytes (track.GetTrackLocalPath ()));

                File.WriteAllBytes(Path.Combine(EmojiMusic_DataManager.musicFolder, "temp"), data);
			} catch (Exception e) {
				Debug.Log (e);
			}
			path = Path.Combine (EmojiMusic_DataManager.musicFolder, "temp");
			path = "file://" + path;

			this.LoadClip (path, delegate(AudioClip clip) {

				// A failed load deletes the local copy and falls back to streaming, or dispatches
				// a music error without internet. Either way the temp file is then deleted and the
				// clip is assigned and played.
				if (clip.loadState != AudioDataLoadState.Loaded) {
					try {
						File.Delete (track.GetTrackLocalPath ());
						if (TaltaZo.Singleton<COM.EmojiMusic_InternetChecker>.instance.HasInternet)
							TaltaZo.Singleton<RequestManager>.instance.StreamTrack (track, this);
						else
							FluxUnity.FluxDispatcher<EmojiMusic_Dispatcher>.Instance.Dispatch (new EmojiMusic_ErrorMusic ());
					} catch (Exception e) {
						Debug.Log (e);
					}
				}

				try {

					File.Delete (Path.Combine (EmojiMusic_DataManager.musicFolder, "temp"));
					Debug.Log ("Temp File Deleted");

				} catch (Exception) {

				}

				audioSource.clip = clip;
				audioSource.clip.name = "music.mp3";
				audioSource.Stop ();
				audioSource.time = 0;
				Play ();
			});
		}

		public void LoadClip (string fileName, Action<AudioClip> onLoadingCompleted)
		{
			if (loadClip_routine != null) {
				StopCoroutine (loadClip_routine);
			}

			loadClip_routine = StartCoroutine (LoadClipCoroutine (fileName, onLoadingCompleted));
		}

		IEnumerator LoadClipCoroutine (string file, Action<AudioClip> onLoadingCompleted)
		{
			// Waits 0.2 s before opening the request.
			yield return new WaitForSeconds (0.2f);

			WWW request = new WWW (file);

			yield return request;

			if (onLoadingCompleted != null) {
				// The clip is requested as 3D, streamed MPEG.
				onLoadingCompleted (request.GetAudioClip (true, true, AudioType.MPEG));
			}

			request.Dispose ();
			loadClip_routine = null;
		}

		void Awake ()
		{
			audioSource = gameObject.AddComponent<AudioSource> ();
			audioSource.playOnAwake = false;
			audioSource.loop = false;
			audioSource.volume = 1f;
		}

		void Update ()
		{
			// Progress at or above 0.999 counts as the end; a looping source never raises onEnd.
			if (GetProgress() >= 0.999f && !cooldown && !audioSource.loop) {
				RunEvent (onEnd, new EmojiMusic_PlayerEvent { timePlayed = audioSource.clip.length, track = currentTrack });
				cooldown = true;
			}
		}

		void OnApplicationQuit ()
		{
			// onStopAbrupt fires only when quitting while a track plays that has not yet ended.
			if (currentTrack != null && !cooldown && audioSource.isPlaying) {
				RunEvent (onStopAbrupt, new EmojiMusic_PlayerEvent { timePlayed = audioSource.time, track = currentTrack });
			}
		}
	}
}
