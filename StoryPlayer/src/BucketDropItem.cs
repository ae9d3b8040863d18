/*
 * Moves one falling pickup of the bucket minigame. Initialize picks its sprites, scales the item
 * to a requested size and arms it. Update then lowers it each frame at a fixed speed, swaying it
 * sideways and spinning the sprite, until it reaches the height limit. There it dispatches
 * BUCKET_LOST_ITEM with its Bad flag and hands itself back to the Recycler. _Initialized gates all
 * movement and stops the lost path and Destroy from both recycling the same item.
 */
using UnityEngine;
using StoryPlayerFlux;
using DG.Tweening;

using System.Collections;
namespace StoryPlayer
{
    public class BucketDropItem : MonoBehaviour
    {
        /// <summary>
        /// Set from isBad in Initialize and sent with the lost-item action.
        /// </summary>
        public bool Bad { get; private set; }

        [HideInInspector]
        public RectTransform RTransform { get; protected set; }
        private float _HeightLimit;

        private Vector2 m_Position;
        private Recycler _Recycler;
        private bool _Initialized;
        private float _Speed;
        private float _RotationSpeed;
        private SpriteRenderer _SpriteRenderer;
        /// <summary>
        /// Carries the item sprite whenever a back sprite is given, so it must be assigned in that
        /// case.
        /// </summary>
        public SpriteRenderer _OptionalLayer;
        private float _InitialX;
        private float _MovementFuzzyness;

        private void Start()
        {
           
        }

        /// <summary>
        /// rotSpeed and MovementFuzzyness are ranges drawn once per call, so each reuse of a
        /// recycled item gets fresh values.
        /// </summary>
        public virtual void Initialize(Transform parent, Recycler recycler, Vector2 pos, Vector2 size,Vector2 optionalSize, float fallSpeed,RandomValue rotSpeed,RandomValue MovementFuzzyness, float heightLimit, Sprite sprite,Sprite backSprite, bool isBad)
        {
            // Looked up on the first call and reused on later recycles.
            if (_SpriteRenderer == null)
            {
                _SpriteRenderer = GetComponent<SpriteRenderer>();
            }

           
            _RotationSpeed = Random.Range(rotSpeed.Min, rotSpeed.Max);
            _MovementFuzzyness = Random.Range(MovementFuzzyness.Min, MovementFuzzyness.Max);

            if (sprite != null)
            {
                // Without a back sprite, the item sprite goes on the main renderer. With one, the
                // back sprite takes the main renderer and sizes the collider, and the item sprite
                // moves to _OptionalLayer.
                if(backSprite == null)
                {
                    gameObject.GetComponent<BoxCollider2D>().size = sprite.bounds.size;
                    _SpriteRenderer.sprite = sprite;
                }
                else
                {
                    
                    _SpriteRenderer.sprite = backSprite;
                    gameObject.GetComponent<BoxCollider2D>().size = backSprite.bounds.size;
                    _OptionalLayer.sprite = sprite;
                }

                
            }
            else
            {
                // Returns before _Initialized is set, so the item stays still and never dispatches
                // or recycles itself.
                Debug.LogError("BucketDropItem is receiving null sprite");
                return;
            }            
          
            Bad = isBad;
         
            // false keeps the local values, so pos is read in the parent's space.
            transform.SetParent(parent, false);
            transform.localPosition = pos;
            _HeightLimit = heightLimit;
            _Recycler = recycler;
            

            _Speed = fallSpeed;
         

            // Scale is the requested size over the main sprite's native size: size.x 1 with a
            // 200-pixel-wide sprite at 100 pixels per unit gives 1 / 2 = 0.5.
            float diffX = size.x / (_SpriteRenderer.sprite.rect.width / _SpriteRenderer.sprite.pixelsPerUnit);
            float diffY = size.y / (_SpriteRenderer.sprite.rect.height / _SpriteRenderer.sprite.pixelsPerUnit);
            transform.localScale = new Vector2(diffX, diffY);




            if (backSprite!= null)
            {
                // size.x / diffX recovers the back sprite's native width, so the layer scale is
                // optionalSize times that width over the layer sprite's width: back 2 units, layer
                // 1 unit and optionalSize 0.5 give 1.
                diffX = optionalSize.x * (size.x /diffX) / (_OptionalLayer.sprite.rect.width / _OptionalLayer.sprite.pixelsPerUnit);
                diffY = optionalSize.y * (size.y /diffY) / (_OptionalLayer.sprite.rect.height / _OptionalLayer.sprite.pixelsPerUnit);
               
                _OptionalLayer.transform.localScale= new Vector2(diffX, diffY);
            }


            _Initialized = true;
            // The sway is measured from this x, so the item oscillates around its spawn column.
            _InitialX = transform.localPosition.x;
           
        }


        // Update is called once per frame
        private void Update()
        {
            if (_Initialized)
            {
                if (transform.localPosition.y > _HeightLimit)
                {
                    m_Position = transform.localPosition;
                    m_Position.y -= Time.deltaTime * _Speed;
                    // x swings by sin(y * fuzz) / 2, at most 0.5 to either side of _InitialX; a
                    // fuzz of 0 gives sin(0) = 0 and a straight fall.
                    m_Position.x = _InitialX + (Mathf.Sin(m_Position.y* _MovementFuzzyness) / 2);
                    transform.localPosition = m_Position;
                } else
                {
                    // Dispatched once only, because _Initialized is cleared right after and later
                    // frames skip this block.
                    FluxDispatcher.Instance.Dispatch(new FluxAction(FluxActionType.BUCKET_LOST_ITEM, Bad));
                    _Initialized = false;
                    _Recycler.Recycle(this);
                }

                // Sits outside the height check, so it also runs on the frame the item is
                // recycled.
                _SpriteRenderer.transform.Rotate(0f, 0f, (Time.deltaTime * _RotationSpeed) * -1);
            }
        }

        /// <summary>
        /// Does nothing once the item has fallen or has already been returned.
        /// </summary>
        public void Destroy()
        {
            if (_Initialized)
            {
                _Initialized = false;
                _Recycler.Recycle(this);
            }
        }

        /// <summary>
        /// Returns the item after one second without checking or clearing _Initialized.
        /// </summary>
        public IEnumerator DelayedRecycle()
        {
            yield return new WaitForSeconds(1f);
            _Recycler.Recycle(this);
        }
    }
}
