/*
 * Asset that pairs a clip with a loop flag, volume and pitch for playback; volume and pitch both
 * default to 1.
 */
using UnityEngine;

namespace Cynero.MK.Planet
{
	[CreateAssetMenu(fileName = "AudioClipSetting", menuName = "AudioClipSetting", order = 1)]
	public class AudioClipSetting : ScriptableObject
	{
		public AudioClip Clip;
		public bool Loop;
		public float Volume = 1f;
		public float Pitch = 1f;
	}
}
