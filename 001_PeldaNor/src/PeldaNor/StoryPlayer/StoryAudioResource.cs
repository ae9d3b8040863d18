using UnityEngine;
using System;

namespace PeldaNor.StoryPlayer {
    [System.Serializable]
    public class StoryAudioResource: StoryResource
    {
		/// <summary>
		/// Loaded at run time; it is not stored in the serialized data.
		/// </summary>
		[NonSerialized]
		public AudioClip Clip;

        public override StoryResourceKind Kind
        {
            get
            {
                return StoryResourceKind.Sound;
            }
        }
        
    }
}
