/*
 * Flux observer that drives the player's paddle. When the ArkanoidStore reports assets loaded, it
 * sizes the bar and places it near the screen bottom. On game start it spawns the ball from the
 * Recycler, and on an ArkanoidAddNewBall refresh it repositions or respawns the ball after
 * DelayNewBallSpawn. Dragging moves the bar horizontally inside the store's ScreenRect, but only
 * while Playing.
 */
using UnityEngine;
using System.Collections;
using Flux;

namespace PeldaNor
{
    /// <summary>
    /// Renderer for the bar behavior and initialization of ball.
    /// </summary>
    public class ArkanoidBarRenderer : FluxBaseRenderer
    {
        public float BarWidth = 1.0f;
        public float BarHeight = 0.5f;

        public ArkanoidBall BallPrefab;

        public float DelayNewBallSpawn;

        private ArkanoidStore _Store;

        /// <summary>
        /// Set on the first OnDestroy so the store is unregistered at most once.
        /// </summary>
        private bool _Uregistered = false;

        private float _SidePadding;

        private SpriteRenderer _SpriteRenderer;
        private BoxCollider2D _Collider;

        public Recycler Recycler;

        private ArkanoidBall _CurrentBall = null;

        private AudioSource _AudioSource;

        #region Lifecycle

        private void Start()
        {
            _Store = FluxBaseMonoBehaviourStore<ArkanoidStore>.Instance;
            _Store.RegisterObserver(this);

            // Start may run after the store already emitted ArkanoidAssetsLoaded, so a state at or
            // past Ready loads assets immediately instead of waiting for a refresh that will not
            // come.
            if (_Store.GameState >= MiniGameState.Ready)
            {
                LoadAssets(); //Assets already loaded (late subscriber)
            }
        }

        private void Update()
        {
            
        }

        #endregion


        #region Public Methods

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
        }

        #endregion


        #region Private Methods
        
        private void LoadAssets()
        {
            if(_SpriteRenderer == null)
            {
                _SpriteRenderer = GetComponent<SpriteRenderer>();
            }

            _SpriteRenderer.sprite = _Store.BarSprite;

            // Scale that makes the rendered bar BarWidth by BarHeight world units, whatever the
            // sprite's pixel size.
            float w = BarWidth / (_SpriteRenderer.sprite.rect.width / _SpriteRenderer.sprite.pixelsPerUnit);
            float h = BarHeight / (_SpriteRenderer.sprite.rect.height / _SpriteRenderer.sprite.pixelsPerUnit);
            Vector2 scale = new Vector2(w, h);

            transform.localScale = scale;

            // ScreenRect.yMax is the bottom edge of the screen in world units, so this places the
            // bar's center BarHeight above it.
            transform.position = new Vector3(0, _Store.ScreenRect.yMax + BarHeight, 0);

            if (_Collider == null)
            {
                _Collider = GetComponent<BoxCollider2D>();
            }

            _Collider.size = _SpriteRenderer.sprite.bounds.size;


            // Half the bar plus a 0.05 margin; with BarWidth 1 the bar's center is clamped 0.55
            // inside each screen edge.
            _SidePadding = (BarWidth * 0.5f) + 0.05f;

            // If the game is already Playing, the ArkanoidGameStarted refresh was missed, so the
            // ball is created here.
            if (_Store.GameState == MiniGameState.Playing)
            {
                CreateBall();
            }
        }

        private void CreateBall()
        {
            _CurrentBall = Recycler.Create(BallPrefab) as ArkanoidBall;
            // Parents the ball to the bar's parent rather than the bar, so the bar's scale and
            // drag movement do not carry the ball along.
            _CurrentBall.transform.SetParent(transform.parent, false);
            Vector3 pos = transform.position;
            // Starts the ball at the bar's top edge: center plus half of BarHeight.
            pos.y += (BarHeight / 2f);
            _CurrentBall.LoadAssets(_Store.BallSprite, pos);
        }

        private IEnumerator NewBall()
        {
            yield return new WaitForSeconds(DelayNewBallSpawn);

            // Reuses the existing ball when there is one, lifting it 0.025 above the bar's top; a
            // new ball is created only otherwise.
            if (_CurrentBall != null)
            {
                Vector3 pos = transform.position;
                pos.y += (BarHeight / 2f) + 0.025f;
                _CurrentBall.ResetPosition(pos);
            }
            else
            {

                CreateBall();
            }
        }
        #endregion

        #region User Input

        private void OnMouseDrag()
        {
            if (_Store.GameState != MiniGameState.Playing)
            {
                return; //only drag if playing
            }

            // Only the mouse x is converted; the bar keeps its own y, and z is forced to 0 below.
            Vector3 pos = Camera.main.ScreenToWorldPoint(new Vector3(Input.mousePosition.x, 0, 0));

            if (pos.x < _Store.ScreenRect.x + _SidePadding)
            {
                pos.x = _Store.ScreenRect.x + _SidePadding;
            }

            if (pos.x > _Store.ScreenRect.xMax - _SidePadding)
            {
                pos.x = _Store.ScreenRect.xMax - _SidePadding;
            }
            
            pos.y = transform.position.y;
            pos.z = 0f;

            transform.position = pos;

        }
        #endregion

        #region Private Methods

        private void PlayClip(AudioClipSetting clip)
        {
            if (clip == null)
            {
                return;
            }

            _AudioSource.volume = clip.Volume;
            _AudioSource.pitch = clip.Pitch;
            _AudioSource.clip = clip.Clip;
            _AudioSource.Play();
        }

        #endregion

        #region Lifecycle

        private void OnDestroy()
        {
            if (!_Uregistered)
            {
                _Uregistered = true;
                if (_Store != null)
                {
                    _Store.UnregisterObserver(this);
                }
            }
        }

        #endregion
    }
}
