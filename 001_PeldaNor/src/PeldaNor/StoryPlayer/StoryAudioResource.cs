/*
 * A sound resource whose clip exists only at run time. Because the clip is not serialized,
 * IsLoaded is false after deserialization until a clip is assigned, and Unload drops that
 * reference.
 */
using UnityEngine;
using System;
using StoryPlayer;

namespace PeldaNor.StoryPlayer {
    [System.Serializable]
    public class StoryAudioResource: StoryResource
    {
		[NonSerialized]
		public AudioClip Clip;

        public override bool IsLoaded
        {
            get { return Clip != null; }
        }

        public override void Unload()
        {
            Clip = null;
        }

        public override StoryResourceKind Kind
        {
            get
            {
                return StoryResourceKind.Sound;
            }
        }
        
    }
}
