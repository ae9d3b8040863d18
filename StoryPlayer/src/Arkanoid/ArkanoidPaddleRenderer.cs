/*
 * Drives the player's paddle by sizing and placing it from the store's settings and moving it
 * within the play area on drag input, and it owns the ball and projectile pools. Start registers
 * with the store and loads at once if assets are already loading. After that, store events create
 * the first ball on game start, respawn it after a loss, clear it on game end and fire projectiles
 * when a gun power-up is picked. m_BallReady gates shooting and is false from a ball loss or game
 * end until a ball is placed again, and m_CurrentBall is the one ball the paddle tracks and
 * carries while it is not moving.
 */
using UnityEngine;
using System.Collections;
using FluxUnity;
using StoryPlayer.OnBoarding;

using PoolingSystem;

namespace StoryPlayer.Arkanoid
{
    [DefaultExecutionOrder(-300)]
    public class ArkanoidPaddleRenderer : FluxBaseRenderer
    {
        [SerializeField]
        private ArkanoidBall m_BallPrefab;

        [SerializeField]
        private ArkanoidProjectile m_ProjectilePrefab;

        [SerializeField]
        private Transform m_RecycleBin;

        [SerializeField]
        private ParticleSystem m_PaddleHitEffect;

        [SerializeField]
        private ParticleSystem m_PaddleTrailEffect;

        [SerializeField]
        private AudioClip m_ProjectileLaunchEffect;

        private ArkanoidStore m_GameStore;

        private BoxCollider2D m_Collider;
        private AnimatedSprite m_AnimSprite;

        private SpriteRenderer m_SpriteRenderer;

        public Vector2 Delta
        {
            get;
            private set;
        }

        private ArkanoidBall m_CurrentBall;

        private const float DELAY_SPAWN_BALL = 1.25f;
        /// <summary>
        /// Extra height above half the paddle height, used when a respawned ball or a projectile is
        /// placed.
        /// </summary>
        private const float BALL_OFFSET_IN_PADDLE = 0.317f;

        private const float TIME_BETWEEN_SHOTS = 1f;

        private const string POOL_BALLS = "Balls";
        private const string POOL_PROJECTILES = "Projectiles";

        private Animator m_Animator;

        private bool m_Unregistered;

        /// <summary>
        /// Set in LoadAssets; OnDrag keeps the paddle between this height and 0.5 units above it.
        /// </summary>
        private Vector2 m_StartPosition;

        /// <summary>
        /// Half the paddle width plus 0.05, so the paddle's centre stops that far inside each side
        /// of the screen rect.
        /// </summary>
        private float m_SidePadding;

        private int m_ShotsLeft;

        private bool m_BallReady;

        private bool m_SentClickEvent;

        public ArkanoidPaddleRenderer() { }

        public ArkanoidPaddleRenderer(SpriteRenderer spriteRenderer)
        {
            m_SpriteRenderer = spriteRenderer;
        }

        // Use this for initialization
        void Start()
        {
            m_GameStore = FluxBaseMonoBehaviourStore<ArkanoidStore>.Instance;
            m_GameStore.RegisterObserver(this);

            if (m_GameStore.GameState >= MiniGameState.LoadingAssets)
                LoadAssets();
        }

        void OnDestroy()
        {
            if (!m_Unregistered)
            {
                m_Unregistered = true;
                if (m_GameStore != null)
                    m_GameStore.UnregisterObserver(this);
            }
        }

        /// <summary>
        /// Ignores input outside the Playing state and moves by the horizontal delta, and by the
        /// vertical one only when the store enables it. It then clamps: with ScreenRect.x -3, xMax
        /// 3 and a paddle 1 unit wide, the padding is 0.55 and x stays within -2.45 to 2.45.
        /// </summary>
        public void OnDrag(Vector2 delta)
        {
            if (m_GameStore.GameState != MiniGameState.Playing)
                return;

            Vector3 pos = transform.localPosition;
            pos.x += delta.x;

            if (m_GameStore.VerticalMovementEnabled)
                pos.y += delta.y;

            Delta = delta;

            if (pos.x < m_GameStore.ScreenRect.x + m_SidePadding)
                pos.x = m_GameStore.ScreenRect.x + m_SidePadding;
            if (pos.x > m_GameStore.ScreenRect.xMax - m_SidePadding)
                pos.x = m_GameStore.ScreenRect.xMax - m_SidePadding;

            // Avoid moving the paddle down
            if (pos.y > m_StartPosition.y + 0.5f)
                pos.y = m_StartPosition.y + 0.5f;
            // Together with the cap above, this holds y in the band from the start height to 0.5
            // above it.
            if (pos.y < m_StartPosition.y)
                pos.y = m_StartPosition.y;

            pos.z = 0;
            transform.localPosition = pos;

            // A ball that has not been launched rides on the paddle and is re-placed at the same
            // offset CreateBall uses, measured from the paddle's world position.
            if (m_CurrentBall != null && !m_CurrentBall.IsBallMoving)
            {
                pos = transform.position;
                pos.y += m_GameStore.PaddleSize.y / 3f + m_GameStore.BallRadius;
                m_CurrentBall.transform.position = pos;
            }

            FluxDispatcher<SPDispatcher>.Instance.Dispatch(new AK_PADDLE_DRAG());
        }

        public override void Refresh(IFluxEvent refreshEvent)
        {
            if (refreshEvent is ArkanoidAssetsLoaded)
            {
                LoadAssets();
            }
            else if (refreshEvent is ArkanoidGameStarted)
            {
                CreateBall();
            }
            else if (refreshEvent is ArkanoidAddNewBall)
            {
                m_BallReady = false;
                StartCoroutine(CreateNewBall());
            }
            else if (refreshEvent is ArkanoidGameEnded)
            {
                m_BallReady = false;

                if (m_CurrentBall != null)
                {
                    PoolManager.Pools[POOL_BALLS].Despawn(m_CurrentBall, 0f);
                    m_CurrentBall = null;
                }

                // Stops a pending respawn, any running gun bursts and the sprite animation started
                // in LoadAssets, because each of them runs as a coroutine on this component.
                StopAllCoroutines();
            }
            else if (refreshEvent is ArkanoidPickedPower)
            {
                // Gun power-ups picked while no ball is placed are dropped, not queued.
                if (!m_BallReady)
                    return;

                switch (((ArkanoidPickedPower)refreshEvent).Type)
                {
                    case PowerUpType.Gun:
                        StartCoroutine(FireSingleShotGun());
                        break;
                    case PowerUpType.MultiShot:
                        StartCoroutine(FireMultipleShotGun());
                        break;
                }
            }
        }

        private void LoadAssets()
        {
            PoolManager.CreatePool(POOL_BALLS, m_BallPrefab.gameObject, 2, false, 0, m_RecycleBin);
            PoolManager.CreatePool(POOL_PROJECTILES, m_ProjectilePrefab.gameObject, 6, false, 0, m_RecycleBin);

            m_SpriteRenderer = GetComponent<SpriteRenderer>();
            m_Collider = GetComponent<BoxCollider2D>();

            m_AnimSprite = m_GameStore.PaddleSprite;

            if (m_GameStore.PaddleAnimatorController != null)
            {
                m_Animator = gameObject.AddComponent<Animator>();
                m_Animator.runtimeAnimatorController = m_GameStore.PaddleAnimatorController;
            }

            Sprite s = m_AnimSprite.SpriteList[0];
            // Scale turns the first frame's size in world units into the configured paddle size: a
            // 200 px wide sprite at 100 pixels per unit is 2 units wide, so a PaddleSize.x of 1.5
            // gives scaleX 0.75.
            float scaleX = m_GameStore.PaddleSize.x / (s.rect.width / s.pixelsPerUnit);
            float scaleY = m_GameStore.PaddleSize.y / (s.rect.height / s.pixelsPerUnit);

            transform.localScale = new Vector2(scaleX, scaleY);

            // The starting height is ScreenRect.yMax plus the paddle height plus the vertical
            // offset, and it becomes m_StartPosition, the lowest height dragging allows.
            float screenRatioY = m_GameStore.ScreenRect.yMax + m_GameStore.PaddleSize.y + m_GameStore.PaddleVerticalOffset;

            transform.localPosition = new Vector3(0, screenRatioY, 0);

            m_StartPosition = transform.localPosition;

            m_Collider.size = new Vector2(s.bounds.size.x * m_GameStore.PaddleColliderSize.x, s.bounds.size.y * m_GameStore.PaddleColliderSize.y);
            m_Collider.offset = m_GameStore.PaddleColliderOffset;

            m_SidePadding = m_GameStore.PaddleSize.x * .5f + 0.05f;

            // If the store is already Playing, the ball is created here rather than waiting for
            // ArkanoidGameStarted.
            if (m_GameStore.GameState == MiniGameState.Playing)
                CreateBall();

            m_ShotsLeft = m_GameStore.NumProjectilesPerShot;

            m_PaddleTrailEffect.Play();

            if (m_GameStore.ProjectileLauchClip != null)
                m_ProjectileLaunchEffect = m_GameStore.ProjectileLauchClip;

            StartCoroutine(AnimationUtils.Animate(m_SpriteRenderer, m_AnimSprite));

            if (m_GameStore.ShowOnBoarding && !OnBoardingStore.Instance.ArkanoidOnBoardCompleted)
                Invoke("ShowOnBoarding", 1f);
        }

        private void CreateBall()
        {


            m_CurrentBall = PoolManager.Pools[POOL_BALLS].Spawn<ArkanoidBall>(m_BallPrefab);
            // The ball is parented to the paddle's parent and not to the paddle, so it does not
            // follow paddle moves on its own; OnDrag places it while it is not moving.
            m_CurrentBall.transform.SetParent(transform.parent, false);
            Vector3 pos = transform.position;
            pos.y += m_GameStore.PaddleSize.y / 3f + m_GameStore.BallRadius;
            m_CurrentBall.LoadAssets(m_GameStore.BallSprite, pos, m_GameStore.BallRadius, m_GameStore.BallDirectionModifier, m_GameStore.Difficulty, m_GameStore.BallHitWallClip, m_GameStore.BallHitPaddleClip, m_GameStore.BlockHitClip, m_GameStore.LostBallClip, m_GameStore.BallLaunchedClip, m_GameStore.BallTrailGradient);

            m_BallReady = true;
        }

        /// <summary>
        /// Disables the lost ball, waits DELAY_SPAWN_BALL seconds and then puts it back above the
        /// paddle, or spawns a new one if none is held, and finally re-enables shooting.
        /// </summary>
        private IEnumerator CreateNewBall()
        {
            if (m_CurrentBall != null)
                m_CurrentBall.ToggleEnabled(false);

            yield return new WaitForSeconds(DELAY_SPAWN_BALL);

            if (m_CurrentBall != null)
            {
                var pos = transform.position;
                pos.y += m_GameStore.PaddleSize.y / 2f + BALL_OFFSET_IN_PADDLE;
                m_CurrentBall.ResetPosition(pos, true);
            }
            else
            {
                CreateBall();
            }

            m_BallReady = true;
        }

        private IEnumerator FireSingleShotGun()
        {
            // Fires one straight-up projectile per second until m_ShotsLeft reaches zero or the
            // ball is no longer ready; the count drops after each wait, so 3 shots take about 3
            // seconds.
            while (m_ShotsLeft > 0 && m_BallReady)
            {
                FireProjectile(new Vector3(0, 1, 0));
                m_GameStore.PlayOneShot(m_ProjectileLaunchEffect);
                yield return new WaitForSeconds(TIME_BETWEEN_SHOTS);
                m_ShotsLeft--;
            }

            // Refills the count even when the loop exits because the ball is not ready, so the
            // next gun starts with a full count.
            m_ShotsLeft = m_GameStore.NumProjectilesPerShot;
        }

        private IEnumerator FireMultipleShotGun()
        {
            int totalShots = 3;

            while (totalShots > 0)
            {
                // xDir takes the values -0.5, 0 and 0.5, so each volley is a three-way spread;
                // steps of 0.5 are exact in floating point, so the last value is reached.
                for (float xDir = -0.5f; xDir <= 0.5f; xDir += 0.5f)
                {
                    FireProjectile(new Vector3(xDir, 1, 0));
                }

                m_GameStore.PlayOneShot(m_ProjectileLaunchEffect);

                totalShots--;
                yield return new WaitForSeconds(TIME_BETWEEN_SHOTS);
            }

        }

        private void FireProjectile(Vector3 direction)
        {
            ArkanoidProjectile p = PoolManager.Pools[POOL_PROJECTILES].Spawn<ArkanoidProjectile>(m_ProjectilePrefab);
            // Projectiles start at the paddle centre's x, raised by half the paddle height plus
            // BALL_OFFSET_IN_PADDLE, and are sized directly by ProjectileSize.
            p.transform.position = new Vector3(transform.position.x, transform.position.y + m_GameStore.PaddleSize.y / 2f + BALL_OFFSET_IN_PADDLE, transform.position.z);
            p.transform.localScale = new Vector3(m_GameStore.ProjectileSize.x, m_GameStore.ProjectileSize.y, 1);
            p.Initialize(direction, m_GameStore.ProjectileImpactClip);
        }

        private void OnCollisionEnter2D(Collision2D collision)
        {
            // The hit effect moves to the first contact point but keeps its own z, and stopping it
            // before playing restarts it on every hit.
            Vector2 p = collision.contacts[0].point;
            m_PaddleHitEffect.transform.position = new Vector3(p.x, p.y, m_PaddleHitEffect.transform.position.z);

            m_PaddleHitEffect.Stop();
            m_PaddleHitEffect.Play();

            // The animator trigger fires only for the current ball, and only when an animator was
            // added in LoadAssets and a trigger name is set.
            if (collision.gameObject == m_CurrentBall.gameObject && m_Animator != null && !string.IsNullOrEmpty(m_GameStore.PadleHitTrigger))
            {
                m_Animator.SetTrigger(m_GameStore.PadleHitTrigger);
            }
        }

        private void ShowOnBoarding()
        {
            OnBoardingControl.Instance.ShowDragBetweenWorldPositions(transform.position, transform.position + new Vector3(1.5f, 0, 0));
        }

    }
}
