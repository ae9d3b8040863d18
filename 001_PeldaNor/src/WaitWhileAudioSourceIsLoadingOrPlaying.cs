/*
 * Yield instruction that waits until an AudioSource starts producing samples and then until it
 * stops playing. The extension method below builds one.
 */
using UnityEngine;

public class WaitWhileAudioSourceIsLoadingOrPlaying : CustomYieldInstruction
{
	bool finishedLoading;
	AudioSource audioSource;
	public WaitWhileAudioSourceIsLoadingOrPlaying(AudioSource source)
	{
		audioSource = source;
	}
	public override bool keepWaiting
	{
		get
		{
			// While timeSamples is still zero the source counts as loading, even if isPlaying is
			// false. Once samples have been seen, the flag stays set.
			if (!finishedLoading)
			{
				if (audioSource.timeSamples > 0)
				{
					finishedLoading = true;
				}
				else
				{
					return true;
				}
			}
			return audioSource.isPlaying;
		}
	}
}

public static class AudioSourceExtensions
{
	public static CustomYieldInstruction WaitWhileLoadingOrPlaying(this AudioSource source)
	{
		return new WaitWhileAudioSourceIsLoadingOrPlaying(source);
	}
}
