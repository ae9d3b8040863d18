using System.Collections.Generic;
using UnityEngine;

namespace StoryPlayer.WhacGame
{
	/// <summary>
	/// One kind of item that pops out of a hole: its animation, the one shown once whacked and the
	/// layer behind it (the last two may be null).
	/// </summary>
	public class WhackItem
	{
		public AnimatedSprite ItemAnimation;
		public AnimatedSprite WhackedAnim;
		public AnimatedSprite BackLayerAnim;
	}

	/// <summary>
	/// Settings for one whac-a-mole game; every whacked item scores ItemScorePoints until TargetScore.
	/// </summary>
	public class WhacGameParams : IGameParams
	{
		public MinigameDifficulty Difficulty;
		public List<WhackItem> ItemsSprites;
		public AudioClip WhackItemClip;
		public AudioClip MissItemClip;
		public AudioClip VictoryClip;
		public int TargetScore;
		public int ItemScorePoints;
		public GameTextAttributes ScoreAttributes;
		public Vector2 ItemScale;
		public Vector2 BackLayerScale;
		public bool ShowOnBoarding;

		public static WhacGameParams GetDefault()
		{
			return new WhacGameParams
			{
				Difficulty = MinigameDifficulty.Easy,
				ItemsSprites = new List<WhackItem>(),
				TargetScore = 10,
				ItemScorePoints = 1,
				ScoreAttributes = new GameTextAttributes
				{
					FontSize = 30,
					TextColor = Color.black,
					DefaultText = "Score: "
				},
				ItemScale = Vector2.one,
				BackLayerScale = Vector2.one,
				ShowOnBoarding = false
			};
		}
	}
}
