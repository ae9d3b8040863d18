/*
 * Drives the player's paddle in the bucket minigame. It registers with the shared BucketGameStore
 * and reacts to its events: a load sizes, scales and places the paddle from store values; a game
 * start begins the sprite animation and the trail; a shield pickup opens a timed window. OnDrag
 * moves the paddle sideways within the screen rect. The trigger callback reports each caught item
 * through the dispatcher with its bad and shielded flags, then plays particles and sound and
 * removes the item.
 */
using DG.Tweening;
using FluxUnity;
using StoryPlayer.BucketGame;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace StoryPlayer
{
    public class BucketGamePaddleRenderer : FluxBaseRenderer
    {
        private BucketGameStore _Store;

        /// <summary>
        /// Clamp margin used by OnDrag; LoadAssets replaces it from the paddle width.
        /// </summary>
        private float _SidePadding = 0.2f;
        private bool _Uregistered;

        /// <summary>
        /// Index of the next frame AnimatePaddle shows; reset to 0 on each load.
        /// </summary>
        private int _SpriteCount;

        public AnimatedSprite AnimSprite;

        public SpriteRenderer PaddleSpriteRenderer;

        private AudioSource _AudioSource;
       
        private Animator _Animator;

        private Coroutine _PaddleAnimationCoroutine;


        private ParticleSystem TrailParticleSystem;
        public ParticleSystem BadHitParticleSpawner;
        public ParticleSystem GoodHitParticleSpawner;

        /// <summary>
        /// Seconds a picked shield keeps bad items from costing points.
        /// </summary>
        public float ShieldDuration = 5f;
        /// <summary>
        /// Catches before this Time.time count as shielded; -1 means nothing is shielded before the
        /// first pickup.
        /// </summary>
        private float _ShieldedUntil = -1f;
   
        private void Start()
        {
            _Store = FluxBaseMonoBehaviourStore<BucketGameStore>.Instance;
            _Store.RegisterObserver(this);

            // Covers registering after the load event has already fired, which Refresh would
            // otherwise never see.
            if (_Store.GameState >= MiniGameState.LoadEnd)
            {
                LoadAssets();
            }
        }

      

        public override void Refresh(IFluxEvent refreshEvent)
        {

            if(refreshEvent is BucketAssetsLoaded)
            {
                LoadAssets();
            }

            else if(refreshEvent is BucketGameStarted)
            {

                PlaceTrailParticleSystem();
                StartCoroutine(AnimatePaddle());
            }
            else if (refreshEvent is BucketPickedPower power && power.Type == BucketPowerItem.PowerUpType.Shield)
            {
                // Overwrites the window rather than extending it: a pickup at Time.time 10 with a
                // 5 s duration shields catches before 15.
                _ShieldedUntil = Time.time + ShieldDuration;
            }
        }


        void PlaceTrailParticleSystem()
        {
            

            if (TrailParticleSystem != null)
            {
                // Replaces the field with a scene copy parented to the paddle, so the trail moves
                // with it before the store offset is applied.
                TrailParticleSystem = Instantiate<GameObject>(TrailParticleSystem.gameObject).GetComponent<ParticleSystem>();
                TrailParticleSystem.gameObject.transform.SetParent(this.transform, false);
                TrailParticleSystem.transform.localPosition = Vector2.zero + _Store.PaddleTrailCenterOffset;
            }
        }

        /// <summary>
        /// Loads the assets.
        /// </summary>
        private void LoadAssets()
        {
            if (_AudioSource == null)
            {
                _AudioSource = GetComponent<AudioSource>();
            }
            AnimSprite = _Store.PaddleAnimatedSprite;
          
            _SpriteCount = 0;



            // The first frame sets scale and collider size for all frames, so SpriteList must hold
            // at least one sprite.
            Sprite pS = AnimSprite.SpriteList[0];

            if (_Store.PaddleAnimatorController != null)
            {
                _Animator = gameObject.AddComponent<Animator>();
                _Animator.runtimeAnimatorController = _Store.PaddleAnimatorController;
            }


            // Scale is PaddleSize over the sprite's native size: PaddleSize.x 2 with a 100-pixel
            // sprite at 100 pixels per unit gives 2.
            float diffX = _Store.PaddleSize.x / (pS.rect.width / pS.pixelsPerUnit);
            float diffY = _Store.PaddleSize.y / (pS.rect.height / pS.pixelsPerUnit);
            transform.localScale = new Vector2(diffX, diffY);


            // Centred horizontally and offset half a paddle height past ScreenRect.yMax.
            transform.localPosition = new Vector3(0.0f, (float)_Store.ScreenRect.yMax + (_Store.PaddleSize.y*0.5f), 0.0f);
           
            //Change this if ammount of sprites grows
            _SidePadding = (_Store.PaddleSize.x*0.5f) + 0.05f ;

            var boxCollider2D  = GetComponent<BoxCollider2D>();
            // Collider size is the sprite bounds times the store factors, in local space, so the
            // transform scale applies on top; factors of 1 match the sprite.
            var s = new Vector2(
                    pS.bounds.size.x * _Store.PaddleColliderSize.x,
                    pS.bounds.size.y * _Store.PaddleColliderSize.y
               );

            boxCollider2D.size = s;
            boxCollider2D.offset = _Store.PaddleColliderOffset;
            
            // When assets load while the game is already running, the start event was missed, so
            // the animation starts here.
            if (_Store.GameState == MiniGameState.Playing)
            {
                StartCoroutine(AnimatePaddle());
            }

         
            TrailParticleSystem = _Store.PaddleTrailParticleSystem;

            // A store particle prefab overrides the inspector one; either is then cloned so Stop
            // and Play act on a scene instance rather than the prefab.
            if (_Store.BadHitParticleSystem != null)
            {
                BadHitParticleSpawner = _Store.BadHitParticleSystem;
            }

            if (BadHitParticleSpawner != null)
            {
                BadHitParticleSpawner = Instantiate<GameObject>(BadHitParticleSpawner.gameObject).GetComponent<ParticleSystem>();
            }

            if (_Store.GoodHitParticleSystem != null)
            {
                GoodHitParticleSpawner = _Store.GoodHitParticleSystem;
            }

            if (GoodHitParticleSpawner != null)
            {
                GoodHitParticleSpawner = Instantiate<GameObject>(GoodHitParticleSpawner.gameObject).GetComponent<ParticleSystem>();
            }
        }


        

        IEnumerator AnimatePaddle()
        {
            // With one frame, the sprite is set once. With several, it loops, advancing every
            // AnimSprite.Delay seconds and wrapping at the end, so three frames show 0, 1, 2, 0.
            if (AnimSprite != null)
            {
                if(AnimSprite.SpriteList.Count > 1)
                {
                    while (true)
                    {
                        if (AnimSprite != null)
                        {
                            PaddleSpriteRenderer.sprite = AnimSprite.SpriteList[_SpriteCount];

                            _SpriteCount++;

                            if (_SpriteCount == AnimSprite.SpriteList.Count)
                            {
                                _SpriteCount = 0;
                            }

                            yield return new WaitForSeconds(AnimSprite.Delay);
                        }

                        //Allows to dynamically switch Paddle Animated Sprite component
                        else
                        {
                            yield break;
                        }

                    }
                }
                else
                {
                    PaddleSpriteRenderer.sprite = AnimSprite.SpriteList[0];
                }
              
            }
        }

        /// <summary>
        /// Paddle Colider
        /// </summary>
        /// <param name="other"></param>
        void OnTriggerEnter2D(Collider2D other)
        {
            BucketDropItem item = other.gameObject.GetComponent<BucketDropItem>();

            if (item != null)
            {
                // Sent for every item before the bad/good branch; IsShielded is true only while
                // Time.time is below _ShieldedUntil.
                FluxDispatcher<SPDispatcher>.Instance.Dispatch(new BUCKET_COUGHT_ITEM { State = new ItemState { IsBad = item.Bad, IsShielded = Time.time < _ShieldedUntil } });

                if (item.Bad)
                {
                    if (BadHitParticleSpawner != null)
                    {
                        BadHitParticleSpawner.transform.position = other.transform.position;
                        // Stopping before Play restarts the burst at the new position even if the
                        // previous one is still running.
                        BadHitParticleSpawner.Stop();
                        BadHitParticleSpawner.Play();
                    }

                    PlayClip(_Store.BadPopClip);
                }
                else
                {
                    if (GoodHitParticleSpawner != null)
                    {
                        GoodHitParticleSpawner.transform.position = other.transform.position;
                        GoodHitParticleSpawner.Stop();
                        GoodHitParticleSpawner.Play();
                    }

                    // Disabling the component halts its Update, so a good item stops falling and
                    // cannot report itself lost during the 0.3 s pull toward the paddle and
                    // shrink.
                    item.enabled = false;
                    

                    item.transform.DOMove(this.transform.position, 0.3f).SetEase(Ease.OutQuad);
                    item.transform.DOScale(0, 0.3f).SetEase(Ease.OutQuad).OnComplete(() => {
                            item.RemoveItem();
                    });

                    PlayClip(_Store.GoodPopClip);
                }



                

                // Bad items are removed at once, after their effects and sound.
                if (item.Bad)
                {
                    item.RemoveItem();
                }

                // Fires for both kinds of item, but only when an Animator was added and a trigger
                // name is set.
                if (_Animator != null && !string.IsNullOrEmpty(_Store.PadleHitTrigger))
                {
                    _Animator.SetTrigger(_Store.PadleHitTrigger);
                }

            }
        }


        public
        void OnDrag(Vector2 delta)
        {
            // Drag is ignored outside Playing, so the paddle holds still before the start and
            // after the end.
            if (_Store.GameState != MiniGameState.Playing)
            {
                return;
            }


            Vector3 m_Position = transform.localPosition;
            // Only delta.x is used, added straight to the local position. The clamp keeps the
            // centre at least _SidePadding from each edge: with PaddleSize.x 2 the padding is
            // 1.05, so the paddle's edge stays 0.05 inside.
            m_Position.x += delta.x;

            if (m_Position.x < _Store.ScreenRect.x + _SidePadding)
            {
                m_Position.x = _Store.ScreenRect.x + _SidePadding;
            }

            if (m_Position.x > (_Store.ScreenRect.xMax - _SidePadding))
            {
                m_Position.x = _Store.ScreenRect.xMax - _SidePadding;
            }

            m_Position.z = 0;
            transform.localPosition = m_Position;
            // Dispatched after every accepted drag, even when the clamp left x unchanged.
            FluxDispatcher<SPDispatcher>.Instance.Dispatch(new BUCKET_OBJECT_MOVED());

        }


        /// <summary>
        /// Stays silent when the clip or the AudioSource is missing; reassigning the clip cuts off
        /// any sound still playing.
        /// </summary>
        private void PlayClip(AudioClip clip)
        {
            if (clip == null)
                return;

            if (_AudioSource == null)
                return;

            _AudioSource.clip = clip;
            _AudioSource.Play();
        }


        void OnDestroy()
        {
            // The flag prevents a second unregister; _Store is still null if the object is
            // destroyed before Start.
            if (!_Uregistered)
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
