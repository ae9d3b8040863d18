/*
 * Settings bundle that ArkanoidStore.LoadAssets copies into the store's read-only properties,
 * which the renderers then read. GetDefault fills only sizes, lives, scoring and score text and
 * leaves every sprite, clip and particle field unset, so callers add at least the block sprite
 * list and the paddle sprite before loading, since the renderers read their first elements.
 */
using UnityEngine;
using System.Collections.Generic;

namespace StoryPlayer
{
	public class ArkanoidGameParams : IGameParams
	{
		public List<Sprite> BlockSpriteList;
		public List<Color> BlockColorList;
		public AnimatedSprite PaddleSprite;
		public Sprite BallSprite;
		public Sprite BlockFrontLayer;

		public AudioClip BallColisionClip;
		public AudioClip BlockDestroyedClip;
		public AudioClip LostBallClip;
		public AudioClip VictoryClip;
		public AudioClip DefeatClip;
		public AudioClip BallHitWallClip;
		public AudioClip BallHitPaddleClip;
		public AudioClip BallLaunchedClip;

		/// <summary>
		/// World width and height the paddle sprite is scaled to; the width also sets how close the
		/// paddle may get to the screen edges.
		/// </summary>
		public Vector2 PaddleSize;
		/// <summary>
		/// Multipliers on the paddle sprite's bounds rather than world sizes.
		/// </summary>
		public Vector2 PaddleColliderSize;
		public Vector2 PaddleColliderOffset;

		public Vector2 BlockSize;

		public float BallRadius;
		public float PaddleVerticalOffset;

		public Sprite LifeOn;
		public Sprite LifeOff;

		public float TopBarHeight;
		public Sprite TopBarSprite;

		public RuntimeAnimatorController PaddleAnimatorController;
		public string PadleHitTrigger;

		public GameTextAttributes ScoreAttributes;

		public MinigameDifficulty Difficulty;
		/// <summary>
		/// The store clamps this to -1..5, and -1 gives unlimited balls.
		/// </summary>
		public int Lives;
		public int ItemScore;
		public bool VerticalMovementEnabled;
		public float BallRotationSpeed;

		//particles
		public ParticleSystem PaddleTrailParticleSystem;
		public ParticleSystem BallTrailParticleSystem;
		public ParticleSystem BallBlockHitParticleSystem;
		public ParticleSystem BallOtherHitParticleSystem;

		public bool ShouldBlocksFlash;

		public static ArkanoidGameParams GetDefault()
		{
			ArkanoidGameParams defaultParams = new ArkanoidGameParams();

			defaultParams.PaddleVerticalOffset = 0f;
			defaultParams.VerticalMovementEnabled = false;
			defaultParams.Difficulty = MinigameDifficulty.Easy;
			defaultParams.ItemScore = 1;
			defaultParams.Lives = 3;
			defaultParams.BallRotationSpeed = 0f;
			defaultParams.PaddleSize = new Vector2(2f, 0.5f);
			defaultParams.BlockSize = new Vector2(1f, 1f);
			defaultParams.BallRadius = 0.35f;
			defaultParams.PaddleColliderSize = new Vector2(1f, 1f);
			defaultParams.ScoreAttributes = new GameTextAttributes(){FontSize = 30, TextColor = Color.black, DefaultText = "Score: "};

			return defaultParams;
		}
	}
}
