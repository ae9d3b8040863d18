/*
 * Plain carrier of the bucket game's settings. BucketGameStore.LoadAssets copies every field into
 * the store; AnimatedSprite goes to the paddle, and TargetScore decides when a catch ends the
 * game.
 */
using UnityEngine;
using System.Collections.Generic;
using PeldaNor.StoryPlayer;

namespace PeldaNor
{
	public class BucketGameParams 
	{
		public AnimatedSprite AnimatedSprite;
		public List<Sprite> GoodImages;
		public List<Sprite> BadImages;
		public MinigameDifficulty Difficulty;
		public int TargetScore;
		public StoryElementTransform ScoreTransform; 
		public StoryElement ScoreTextElement;
		public AudioClipSetting GoodPopClip;
		public AudioClipSetting BadPopClip;
		public AudioClipSetting VictoryClip;
		public BucketGameParams ()
		{
		}
	}
}
