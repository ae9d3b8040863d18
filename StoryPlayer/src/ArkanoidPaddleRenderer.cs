/*
 * Moves the paddle from drag input and owns the current ball, reacting to events from the
 * ArkanoidStore singleton it observes. Assets loaded sizes the paddle, places it near the screen
 * bottom and copies particle prefabs. Game start spawns a ball from the Recycler, a lost ball
 * hides it and relaunches it after DelayNewBallSpawn, and game end recycles it. LoadAssets sets
 * the start position and side padding that OnDrag clamps against.
 */
using UnityEngine;
using System.Collections;
using StoryPlayerFlux;

namespace StoryPlayer
{
	public class ArkanoidPaddleRenderer : FluxBaseRenderer 
	{

		public Vector2 Delta { get; private set;}

		public ArkanoidBall BallPrefab;
		public float DelayNewBallSpawn;

		public SpriteRenderer PaddleSpriteRenderer;
		public ParticleSystem TrailParticleSystem;

		public ParticleSystem BallTrailParticleSystem;
		public ParticleSystem BallBlockHitParticleSystem;
		public ParticleSystem BallOtherHitParticleSystem;

		private ArkanoidStore _Store;
		private bool _Uregistered;

		private float _SidePadding;

		private BoxCollider2D _Collider;

		private AnimatedSprite _AnimSprite;
		private int _SpriteCount;

		public Recycler Recycler;
		private ArkanoidBall _CurrentBall;

		private Animator _Animator;

		private Vector2 _StartPos;

		void Start()
		{
			_Store = FluxBaseMonoBehaviourStore<ArkanoidStore>.Instance;
			_Store.RegisterObserver(this);

			// Assets may have loaded before this renderer started, so the missed
			// ArkanoidAssetsLoaded handling is run here.
			if(_Store.GameState >= MiniGameState.Ready)
			{
				LoadAssets();
			}
		}

		void OnEnable()
		{
			StartCoroutine(AnimatePaddle());
		}

		void Update() 
		{

		}

		/// <summary>
		/// Ignored unless playing. x is clamped so the centre stays _SidePadding (half the paddle
		/// width plus 0.05) inside the screen: a screen from -5 to 5 with width 2 keeps x in
		/// -3.95..3.95. y stays between the LoadAssets start position and 0.5 above it.
		/// </summary>
		public void OnDrag(Vector2 delta)
		{
			if(_Store.GameState != MiniGameState.Playing)
			{
				return;
			}

			Vector3 pos = transform.localPosition;
			pos.x += delta.x;

			if(_Store.VerticalMovementEnabled)
			{
				pos.y += delta.y;
			}

			Delta = delta;

			if(pos.x < _Store.ScreenRect.x + _SidePadding)
			{
				pos.x = _Store.ScreenRect.x + _SidePadding;
			}

			if(pos.x > _Store.ScreenRect.xMax - _SidePadding)
			{
				pos.x = _Store.ScreenRect.xMax - _SidePadding;
			}

			if(pos.y > _StartPos.y + 0.5f)
			{
				pos.y = _StartPos.y + 0.5f;
			}
			else if(pos.y < _StartPos.y)
			{
				pos.y = _StartPos.y;
			}

			pos.z = 0;

			transform.localPosition = pos;
		}

		/// <summary>
		/// Started in OnEnable, possibly before LoadAssets sets _AnimSprite, so it polls once a
		/// second until a sprite exists. With several sprites it cycles them every Delay seconds
		/// and wraps to the first; with one it sets it and ends.
		/// </summary>
		private IEnumerator AnimatePaddle()
		{
			while(true)
			{
				if(_AnimSprite != null)
				{
					if(_AnimSprite.SpriteList.Count > 1)
					{
						if(_AnimSprite != null)
						{
							PaddleSpriteRenderer.sprite = _AnimSprite.SpriteList[_SpriteCount++];
							if(_SpriteCount == _AnimSprite.SpriteList.Count)
							{
								_SpriteCount = 0;
							}

							yield return new WaitForSeconds(_AnimSprite.Delay);
						}
					}
					else if(_AnimSprite.SpriteList.Count == 1)
					{
						PaddleSpriteRenderer.sprite = _AnimSprite.SpriteList[0];
						yield break;
					}
				}
				else
				{
					yield return new WaitForSeconds(1);
				}
			}
		}

		public override void Refresh(IFluxEvent refreshEvent)
		{
			if(refreshEvent is ArkanoidAssetsLoaded)
			{
				LoadAssets();
			}
			else if(refreshEvent is ArkanoidGameStarted)
			{
				CreateBall();
			}
			else if(refreshEvent is ArkanoidAddNewBall)
			{
				StartCoroutine(NewBall());
			}
			else if(refreshEvent is ArkanoidGameEnded)
			{
				// Clearing the reference makes a later NewBall create a fresh ball instead of
				// reusing this one.
				if(_CurrentBall != null)
				{
					Recycler.Recycle(_CurrentBall);
					_CurrentBall = null;
				}
			}
		}

		private void LoadAssets()
		{
			_AnimSprite = _Store.PaddleSprite;
			_SpriteCount = 0;

			Sprite sprite = _AnimSprite.SpriteList[0];

			if(_Store.PaddleAnimatorController != null)
			{
				_Animator = gameObject.AddComponent<Animator>();
				_Animator.runtimeAnimatorController = _Store.PaddleAnimatorController;
			}

			// Sprite size in world units: a 200-pixel-wide sprite at 100 pixels per unit is 2
			// units, so PaddleSize.x 2 gives scaleX 1.
			float worldWidth = sprite.rect.width/sprite.pixelsPerUnit;
			float worldHeight = sprite.rect.height/sprite.pixelsPerUnit;

			float scaleX = _Store.PaddleSize.x/worldWidth;
			float scaleY = _Store.PaddleSize.y/worldHeight;

			transform.localScale = new Vector2(scaleX, scaleY);
			// ScreenRect has negative height, so yMax is the bottom edge; the paddle sits
			// PaddleSize.y plus PaddleVerticalOffset above it.
			transform.localPosition = new Vector3(0, _Store.ScreenRect.yMax + _Store.PaddleSize.y + _Store.PaddleVerticalOffset, 0);

			_StartPos = transform.localPosition;

			if(_Collider == null)
			{
				_Collider = GetComponent<BoxCollider2D>();
			}
			// Sprite bounds are in the paddle's unscaled local space, so the collider scales with
			// the transform and PaddleColliderSize only resizes it relative to the sprite.
			_Collider.size = new Vector2(sprite.bounds.size.x * _Store.PaddleColliderSize.x,
				sprite.bounds.size.y * _Store.PaddleColliderSize.y);
			_Collider.offset = _Store.PaddleColliderOffset;

			_SidePadding = _Store.PaddleSize.x * 0.5f + 0.05f;

			// Assets arriving mid-game need the ball that ArkanoidGameStarted would otherwise have
			// created.
			if(_Store.GameState == MiniGameState.Playing)
			{
				CreateBall();
			}

			TrailParticleSystem = _Store.PaddleTrailParticleSystem;
			if(TrailParticleSystem != null)
			{
				TrailParticleSystem = UnityEngine.Object.Instantiate(TrailParticleSystem.gameObject).GetComponent<ParticleSystem>();
				TrailParticleSystem.transform.SetParent(transform, false);
				TrailParticleSystem.transform.localPosition = Vector3.zero;
			}

			BallTrailParticleSystem = _Store.BallTrailParticleSystem;

			BallBlockHitParticleSystem = _Store.BallBlockHitParticleSystem;
			if(BallBlockHitParticleSystem != null)
			{
				BallBlockHitParticleSystem = UnityEngine.Object.Instantiate(BallBlockHitParticleSystem.gameObject).GetComponent<ParticleSystem>();
			}

			BallOtherHitParticleSystem = _Store.BallOtherHitParticleSystem;
			if(BallOtherHitParticleSystem != null)
			{
				BallOtherHitParticleSystem = UnityEngine.Object.Instantiate(BallOtherHitParticleSystem.gameObject).GetComponent<ParticleSystem>();
			}
		}	

		private void CreateBall()
		{
			if(BallTrailParticleSystem != null)
			{
				BallTrailParticleSystem = UnityEngine.Object.Instantiate(BallTrailParticleSystem.gameObject).GetComponent<ParticleSystem>();
			}
			_CurrentBall = Recycler.Create(BallPrefab) as ArkanoidBall;
			// Parented to the paddle's parent, not the paddle, so paddle scale and movement do not
			// carry over to the ball.
			_CurrentBall.transform.SetParent(transform.parent, false);

			Vector3 pos = transform.position;
			// Ball centre starts half a paddle height plus one radius above the paddle centre:
			// 0.25 + 0.35 = 0.6 with the defaults.
			pos.y += _Store.PaddleSize.y/2 + _Store.BallRadius;

			if(BallTrailParticleSystem != null)
			{
				BallTrailParticleSystem.gameObject.SetActive(true);
			}

			_CurrentBall.LoadAssets(_Store.BallSprite, 
				pos, 
				_Store.BallRadius, 
				_Store.BallRotationSpeed, 
				transform.position.y,
				_Store.Difficulty,
				_Store.BallColisionClip,
				_Store.LostBallClip,
				BallTrailParticleSystem,
				BallBlockHitParticleSystem,
				BallOtherHitParticleSystem,
				_Store.BallHitPaddleClip,
				_Store.BallHitWallClip,
				_Store.BallLaunchedClip);
		}

		/// <summary>
		/// Hides the current ball during the delay, then moves it back above the paddle using a
		/// fixed 0.317 offset rather than BallRadius; a ball is created only if none exists.
		/// </summary>
		private IEnumerator NewBall()
		{
			if(_CurrentBall != null)
			{
				_CurrentBall.ToggleEnabled(false);
			}
			
			yield return new WaitForSeconds(DelayNewBallSpawn);

			if(_CurrentBall != null)
			{
				Vector3 pos = transform.position;
				pos.y += _Store.PaddleSize.y/2 + 0.317f;

				_CurrentBall.ResetPosition(pos, true);
			}
			else
			{
				CreateBall();
			}
		}

		void OnCollisionEnter2D(Collision2D coll)
		{
			// Hit animation plays only for the current ball, and only if LoadAssets added an
			// Animator and a trigger name is set.
			if(coll.gameObject == _CurrentBall.gameObject && _Animator != null && !string.IsNullOrEmpty(_Store.PadleHitTrigger))
			{
				_Animator.SetTrigger(_Store.PadleHitTrigger);
			}
		}

		void OnDestroy()
		{
			// The flag limits unregistering to once; _Store is null if the object is destroyed
			// before Start ran.
			if(!_Uregistered)
			{
				_Uregistered = true;

				if (_Store != null)
				{
					_Store.UnregisterObserver(this);
				}
			}
		}
	}
}
