using System.Collections.Generic;
using StoryPlayerFlux;
using UnityEngine;

namespace StoryPlayer{
	/// <summary>
	/// Plain settings bag handed to BucketGameStore.LoadAssets; every field is copied there once.
	/// </summary>
	public class BucketGameParams:IGameParams{
		//Images for Buckets
		public AnimatedSprite PaddleAnimatedSprite;
		public List<Sprite> GoodImages;
		public List<Sprite> BadImages;

		//Background Image for Items
		public Sprite GoodItemBackImage;
		public Sprite BadItemBackImage;

		//Difficulty, feel free to add new, somewhat differnt types of difficulty
		public MinigameDifficulty Difficulty;
		public int TargetScore;
		public int GoodItemScore;
		public int BadItemScore;

		//Audios
		public AudioClip GoodPopClip;
		public AudioClip BadPopClip;
		public AudioClip VictoryClip;

		//Size and Location
		public Vector2 PaddleColliderSize;
		public Vector2 PaddleColliderOffset;
		public Vector2 PaddleSize;
		public Vector2 ItemSize;

		/**
		 * Will force the Item image to a fixed with/height
		 * Set any axis to 0 to not apply any size
		 * The Image will keep it's Proportion if you set any of the axis to 0.
		 * Ex. If you want the image to have height of 10, just set OptionalRelativeSize to (0, 10)
		 */
		public Vector2 OptionalRelativeSize;

		//RotationSpeeds
		public RandomValue BackItemRotationSpeed;

		//Movement
		public RandomValue MovimentFuzzyness;

		//Score Text
		public GameTextAttributes ScoreAttributes;

		//Paddle Related Stuff
		public RuntimeAnimatorController PaddleAnimatorController;
		public string PadleHitTrigger;
		public float ItemFallBaseSpeed;

		//Trail Related Stuff
		public ParticleSystem TrailParticleSystem;
		public Vector2 PaddleTrailCenterOffset;

		//Hit particle System
		public ParticleSystem GoodHitParticleSystem;
		public ParticleSystem BadHitParticleSystem;

		/// <summary>
		/// Returns only numeric defaults; sprites, clips, particle systems and animator fields stay
		/// null and must be filled by the caller.
		/// </summary>
		static public BucketGameParams GetDefault(){
			var bP = new BucketGameParams ();
			bP.ItemFallBaseSpeed = 2.5f;
			bP.GoodItemScore = 1;
			// BadItemScore is subtracted by the store, so it is given as a positive number.
			bP.BadItemScore = 1;
			// With one point per good item and one lost per bad item, at least ten good catches
			// are needed.
			bP.TargetScore = 10;
			bP.Difficulty = MinigameDifficulty.Easy;
			bP.PaddleSize = new Vector2 (1, 2);
			bP.PaddleColliderSize = new Vector2 (1, 1);
			bP.ItemSize = new Vector2 (1, 1);
			bP.OptionalRelativeSize = new Vector2 (0.7f, 0.7f);

			bP.ScoreAttributes = new GameTextAttributes () {
				FontSize = 30, 
				TextColor = Color.black, 
				DefaultText = "Score: "
			};
			return bP;
		}
	}
}
