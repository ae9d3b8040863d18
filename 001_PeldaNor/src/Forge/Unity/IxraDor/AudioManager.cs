/*
 * Keeps one audio player that survives scene loads. The Instance getter creates it on demand, and
 * Awake keeps the first one and destroys later copies. Clips are looked up by enum in the
 * serialized binding array. Each effect gets a fresh AudioSource that is removed once the clip has
 * played, and each music channel reuses one looping source made on first use.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Forge.Unity.IxraDor
{
    /// <summary>
    /// Plays the game's clips: one-shot effects on their own object, destroyed when the clip ends,
    /// and looping music on one source per channel.
    /// </summary>
    public class AudioManager : MonoBehaviour
    {
        public enum MusicChannelTypeEnum
        {
            Music,
            Ambient
        }

        [Serializable]
        public class ClipBinding
        {
            public AudioClipEnum type;
            public AudioClip clip;
        }

        [SerializeField]
        private ClipBinding[] clips = new ClipBinding[0];

        private readonly Dictionary<MusicChannelTypeEnum, AudioSource> musicChannels = new Dictionary<MusicChannelTypeEnum, AudioSource>();

        private static AudioManager instance;

        /// <summary>
        /// Created on first use when the scene holds none.
        /// </summary>
        public static AudioManager Instance
        {
            get
            {
                // A manager built here has an empty clips array, so every lookup returns null and
                // nothing plays through it.
                if (instance == null)
                {
                    instance = new GameObject("AudioManager").AddComponent<AudioManager>();
                }

                return instance;
            }
        }

        private void Awake()
        {
            // A later manager, such as one in a newly loaded scene, destroys itself so that the
            // first one and its channels are kept.
            if (instance != null && instance != this)
            {
                Destroy(gameObject);
                return;
            }

            instance = this;
            DontDestroyOnLoad(gameObject);
        }

        private void OnDestroy()
        {
            if (instance == this)
            {
                instance = null;
            }
        }

        /// <summary>
        /// Linear scan. The first binding of a type wins, later duplicates are ignored, and a type
        /// with no binding gives null.
        /// </summary>
        private AudioClip GetClip(AudioClipEnum type)
        {
            foreach (ClipBinding binding in clips)
            {
                if (binding.type == type)
                {
                    return binding.clip;
                }
            }

            return null;
        }

        public void PlayAndDestroySFX(AudioClipEnum type, float volume = 1f, float pitch = 1f)
        {
            AudioClip clip = GetClip(type);
            if (clip == null)
            {
                return;
            }

            var sfx = new GameObject("SFX_" + type);
            sfx.transform.SetParent(transform, false);
            AudioSource source = sfx.AddComponent<AudioSource>();
            source.clip = clip;
            source.volume = volume;
            source.pitch = pitch;
            source.Play();
            // The lifetime is scaled by pitch: a 2 s clip at pitch 2 lasts 1 s, and at 0.5 it
            // lasts 4 s. The 0.01 floor keeps pitch 0 from dividing by zero, which gives that 2 s
            // clip 200 s, and Abs covers a negative pitch.
            Destroy(sfx, clip.length / Mathf.Max(0.01f, Mathf.Abs(pitch)));
        }

        public void PlayMusic(MusicChannelTypeEnum channel, AudioClipEnum type, float volume)
        {
            AudioSource source = GetChannel(channel);
            // When no binding exists, the clip is set to null and Play is skipped.
            source.clip = GetClip(type);
            source.loop = true;
            source.volume = volume;
            if (source.clip != null)
            {
                source.Play();
            }
        }

        /// <summary>
        /// Creates the channel if needed. A volume set before PlayMusic lasts only until PlayMusic
        /// writes its own volume argument.
        /// </summary>
        public void SetMusicChannelVolume(MusicChannelTypeEnum channel, float volume)
        {
            GetChannel(channel).volume = volume;
        }

        private AudioSource GetChannel(MusicChannelTypeEnum channel)
        {
            AudioSource source;
            // The channel is rebuilt when its entry is missing or its source has been destroyed,
            // which Unity's null check reports as null.
            if (!musicChannels.TryGetValue(channel, out source) || source == null)
            {
                var channelObject = new GameObject("Channel_" + channel);
                channelObject.transform.SetParent(transform, false);
                source = channelObject.AddComponent<AudioSource>();
                source.playOnAwake = false;
                musicChannels[channel] = source;
            }

            return source;
        }
    }
}
