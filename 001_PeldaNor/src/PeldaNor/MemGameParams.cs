/*
 * Parameter bag for the memory game. MemGameStore.LoadAssets takes the number of pairs from
 * CardImages.Count and reads the clips and back image.
 */
using System.Collections.Generic;
using UnityEngine;

namespace PeldaNor
{
	public class MemGameParams 
	{
        public AudioClipSetting MatchClip;
        public AudioClipSetting WrongClip;
        public AudioClipSetting VictoryClip;
        public AudioClipSetting TurnClip;
		public AnimatedSprite AnimatedSprite;
		public List<Sprite> CardImages;
		public Sprite BackImage;
		public MemGameParams ()
		{
		}
	}
}
