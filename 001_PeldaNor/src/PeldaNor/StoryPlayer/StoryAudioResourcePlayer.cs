/*
 * Plays story sounds on one AudioSource, fading in from silence over 0.3 seconds with DOTween and
 * crossfading when the resource changes.
 */
using UnityEngine;
using DG.Tweening;
using StoryPlayer;

namespace PeldaNor.StoryPlayer
{
	public class StoryAudioResourcePlayer: MonoBehaviour {

        StoryAudioResource currentResource;
		AudioSource AudioSource;

		void Awake()
		{
			AudioSource = gameObject.EnsureComponent<AudioSource>();
		}

		public void PlayAudio(StoryAudioResource resource)
		{
			currentResource = resource;
			AudioSource.enabled = true;
			AudioSource.clip = resource.Clip;
			AudioSource.volume = 0;
			AudioSource.Play();
			AudioSource.DOFade(1,0.3f);
		}

		public void Stop()
		{
			AudioSource.Stop();
		}

		public void FadeOut()
		{
			AudioSource.DOFade(0,0.3f);
		}

		public void FadeTo(StoryAudioResource resource)
		{
			// A resource with the same URL as the current one causes no restart, so repeated calls
			// for the same music keep it playing.
			if (currentResource != null && resource.URL == currentResource.URL)
				return;

			// The stop and the restart with the new resource happen only after the 0.3-second
			// fade-out completes.
			AudioSource.DOFade(0,0.3f).OnComplete(() => {
				AudioSource.Stop();
				this.PlayAudio(resource);
			});
		}
	}
}
