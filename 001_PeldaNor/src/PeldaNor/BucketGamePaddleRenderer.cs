/*
 * Player-controlled catcher for the bucket game. It cycles its sprite through the AnimatedSprite
 * frames and follows horizontal mouse drags while the store is Playing. When a BucketDropItem
 * enters its 2D trigger, it dispatches a catch action carrying the item's bad flag, plays the
 * matching pop clip and destroys the item. It registers with BucketGameStore in Start and
 * unregisters at most once in OnDestroy.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Flux;

namespace PeldaNor
{
    public class BucketGamePaddleRenderer : FluxBaseRenderer
    {
        /// <summary>
        /// World-unit gap kept between the paddle's x position and each horizontal edge of the
        /// store's ScreenRect.
        /// </summary>
        public float SidePadding = 0.2f;
        public AnimatedSprite AnimSprite;

        BucketGameStore _Store;
        bool _Uregistered;
        int _SpriteCount;
        SpriteRenderer _SpriteRenderer;
        AudioSource _AudioSource;

        void Start()
        {
            _SpriteRenderer = GetComponent<SpriteRenderer>();
            _Store = BucketGameStore.Instance;
            _Store.RegisterObserver(this);
            _SpriteCount = 0;
            StartCoroutine(AnimatePaddle());
            if (_AudioSource == null)
            {
                _AudioSource = GetComponent<AudioSource>();
            }
        }
        /// <summary>
        /// Runs for the component's lifetime. While AnimSprite is null it waits one frame per loop,
        /// so animation begins as soon as BucketGameStore.LoadAssets assigns it.
        /// </summary>
        IEnumerator AnimatePaddle()
        {
            while (true)
            {
                if (AnimSprite != null)
                {
                    _SpriteRenderer.sprite = AnimSprite.SpriteList[_SpriteCount];
                    _SpriteCount++;
                    // Wraps the frame index. With 3 frames the sequence is 0, 1, 2, 0, and so on,
                    // with a pause of Delay seconds after each frame.
                    if (_SpriteCount == AnimSprite.SpriteList.Count)
                    {
                        _SpriteCount = 0;
                    }
                    yield return new WaitForSeconds(AnimSprite.Delay);
                }
                else
                {
                    yield return null;
                }
            }
        }

        // Update is called once per frame
        void Update()
        {

        }

        public override void Refresh(IFluxEvent refreshEvent)
        {
            if (refreshEvent != null)
            {
            }
        }

        // 2D Triggers
        void OnTriggerEnter2D(Collider2D other)
        {
            var item = other.gameObject.GetComponent<BucketDropItem>();
            if (item != null)
            {
                // The store applies scoring from this action only while Playing. The sound and the
                // item's destruction below happen in any state.
                FluxDispatcher.Instance.Dispatch(new FluxAction(FluxActionType.BUCKET_COUGHT_ITEM, item.Bad));
                if (item.Bad)
                {
                    PlayClip(_Store.BadPopClip);
                }
                else
                {
                    PlayClip(_Store.GoodPopClip);
                }
                item.Destroy();
            }
        }

        void OnMouseDrag()
        {
            if (_Store.GameState != MiniGameState.Playing)
            {
                return;
            }
            // Only the mouse x is converted. y and z are overwritten below, so the paddle slides
            // along a fixed horizontal line.
            var newPos = Camera.main.ScreenToWorldPoint(new Vector3(Input.mousePosition.x, 0.0f, 0.0f));
            // Clamp x to [left + SidePadding, right − SidePadding], since ScreenRect.x is the left
            // edge and xMax the right. Example: a world screen from −5 to 5 with padding 0.2
            // limits x to −4.8 through 4.8.
            if (newPos.x < _Store.ScreenRect.x + SidePadding)
            {
                newPos.x = _Store.ScreenRect.x + SidePadding;
            }
            if (newPos.x > _Store.ScreenRect.xMax - SidePadding)
            {
                newPos.x = _Store.ScreenRect.xMax - SidePadding;
            }
            newPos.y = transform.position.y;
            newPos.z = 0.0f;
            transform.position = newPos;
        }

        /// <summary>
        /// Loads volume, pitch and clip into the single AudioSource and restarts it, so a new pop
        /// cuts off any clip still playing. A null setting plays nothing.
        /// </summary>
        void PlayClip(AudioClipSetting clip)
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

        void OnDestroy()
        {
            // The flag keeps unregistering to a single call. _Store is still null if Start never
            // ran, in which case there is nothing to remove.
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
