/*
 * Holds the tunable values for the catching game: paddle, item and power-up visuals, scores,
 * sizes, motion ranges, sounds and particle effects. GetDefault builds an instance with numeric
 * fallbacks, sizes and score text styling, and leaves every asset reference for the caller to
 * assign. All fields are public and mutable, so code holding the instance can change any value
 * before it is read.
 */
using UnityEngine;
using System.Collections.Generic;

namespace StoryPlayer.BucketGame
{
    /// <summary>
    /// Plain settings bag for the catching game; the fields are copied into BucketGameStore by
    /// LoadAssets.
    /// </summary>
    public class BucketGameParams : IGameParams
    {
        public AnimatedSprite PaddleAnimatedSprite;
        public List<AnimatedSprite> GoodImages;
        public List<AnimatedSprite> BadImages;
        public Sprite GoodItemBackImage;
        public Sprite BadItemBackImage;
        public AnimatedSprite PowerBackSprite;
        public Sprite PowerSprite;
        public MinigameDifficulty Difficulty;
        public int TargetScore;
        public int GoodItemScore;
        public int BadItemScore;
        public AudioClip GoodPopClip;
        public AudioClip BadPopClip;
        public AudioClip VictoryClip;
        public AudioClip PowerCollectedSound;
        public AudioClip PowerShieldActivatedSound;
        public AudioClip PowerMagnetActivatedSound;
        public Vector2 PaddleColliderSize;
        public Vector2 PaddleColliderOffset;
        public Vector2 PaddleSize;
        public Vector2 ItemSize;
        /// <summary>
        /// Fraction of the item size, kept between 0 and 1.
        /// </summary>
        public Vector2 OptionalRelativeSize; //0-1
        public Vector2 PowerUpSize; //0-1
        public Vector2 PowerUpBackSize; //0-1
        /// <summary>
        /// RandomValue exposes Min and Max bounds; GetDefault leaves this and MovimentFuzzyness at
        /// their default values.
        /// </summary>
        public RandomValue BackItemRotationSpeed;
        public RandomValue MovimentFuzzyness;
        public float ItemSizeVariance;
        public float ShieldRadius;
        public GameTextAttributes ScoreAttributes;
        public RuntimeAnimatorController PaddleAnimatorController;
        /// <summary>
        /// Left null by GetDefault, as is PaddleAnimatorController, so both must be set before use.
        /// </summary>
        public string PadleHitTrigger;
        public float ItemFallBaseSpeed;
        public ParticleSystem TrailParticleSystem;
        public Vector2 PaddleTrailCenterOffset;
        public ParticleSystem GoodHitParticleSystem;
        public ParticleSystem BadHitParticleSystem;
        /// <summary>
        /// Onboarding and the trail effect both default to off in GetDefault.
        /// </summary>
        public bool ShowOnBoarding;
        public bool ShowTrailEffect;

        /// <summary>
        /// Fallback values. Sprites, clips, lists and particle systems stay null here and must be
        /// supplied before LoadAssets, which reads BadImages.Count.
        /// </summary>
        public static BucketGameParams GetDefault()
        {
            // PaddleColliderOffset is not set here and keeps Vector2's zero value, so the collider
            // starts centered.
            var fx = new BucketGameParams
            {
                ItemFallBaseSpeed = 2.5f,
                GoodItemScore = 1,
                BadItemScore = 1,
                TargetScore = 10,
                Difficulty = MinigameDifficulty.Easy,
                PaddleSize = new Vector2(1f, 2f),
                PaddleColliderSize = new Vector2(1, 1),
                ItemSize = new Vector2(1, 1),
                PowerUpSize = new Vector2(1, 1),
                PowerUpBackSize = new Vector2(1, 1),
                OptionalRelativeSize = new Vector2(0.7f, 0.7f),
                ScoreAttributes = new GameTextAttributes
                {
                    FontSize = 30,
                    TextColor = Color.black,
                    DefaultText = "Score: "
                },
                ShowOnBoarding = false,
                ItemSizeVariance = 0.25f,
                PaddleTrailCenterOffset = new Vector2(0, 0.2f),
                ShieldRadius = 2,
                ShowTrailEffect = false
            };

            // Each call creates a new instance, so changes one caller makes to its copy do not
            // reach instances that other callers obtain.
            return fx;
        }
    }
}
