/*
 * Fetches story sounds and images by URL; the Preload calls only signal success or failure, while
 * the Load calls also return the AudioClip or Texture2D.
 */
using System;
using UnityEngine;

namespace PeldaNor.StoryPlayer
{
	public interface IStoryPlayerResourceFetcher 
	{

		void PreloadSound(string url, Action OnSucess, Action OnFailure);
		void PreloadImage(string url, Action OnSucess, Action OnFailure);
		void LoadSound(string url, Action<AudioClip> OnSucess, Action OnFailure);
		void LoadImage(string url, Action<Texture2D> OnSucess, Action OnFailure);



	}
}
