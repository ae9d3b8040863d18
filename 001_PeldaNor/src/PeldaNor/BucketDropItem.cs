/*
 * Falling item for the bucket game. Initialize places it, sets its sprite, collider and
 * good-or-bad flag, and derives its fall speed from the bucket store's difficulty. Update then
 * moves it down each frame until it reaches the height limit. There it reports BUCKET_LOST_ITEM
 * with its Bad flag and returns itself to the Recycler. Destroy and DelayedRecycle are the other
 * ways back to the pool.
 */
using UnityEngine;
using System.Collections;
using Flux;

namespace PeldaNor
{
    /// <summary>
    /// Base class for creating falling item in the bucket game.
    /// </summary>
    public class BucketDropItem : MonoBehaviour
    {
        public float BaseSpeed = 100f;

        public float Radius = 1f;

        private float _HeightLimit;

        private Vector2 m_Position;

        private Recycler _Recycler;

        private bool _Initialized;

        private float _Speed;

        private SpriteRenderer _SpriteRenderer;

        #region Properties

        public bool Bad { get; private set; }
     
        public RectTransform RTransform { get; protected set; }

        #endregion

        #region Lifecycle
        void Start()
        {

        }

        public virtual void Initialize(Transform parent, Recycler recycler, Vector2 pos, float heightLimit, Sprite sprite, bool isBad)
        {
			if(_SpriteRenderer == null)
			{
				_SpriteRenderer = GetComponent<SpriteRenderer>();
			}


            if (sprite != null)
            {
                _SpriteRenderer.sprite = sprite;
                gameObject.GetComponent<BoxCollider2D>().size = sprite.bounds.size;
            }
            else
            {
                Debug.LogError("BucketDropItem is receiving null sprite");
            }

            Bad = isBad;

            transform.SetParent(parent, false);
            transform.position = pos;
            _HeightLimit = heightLimit;
            _Recycler = recycler;

            Radius = Random.Range(0.2f, 3.5f);

             // Adds the difficulty's integer value to BaseSpeed; e.g. BaseSpeed 100 and a
             // difficulty value of 2 give 102 units per second.
             _Speed = BaseSpeed + 1 * (int) FluxBaseMonoBehaviourStore<BucketGameStore>.Instance.Difficulty;

            _Initialized = true;
        }

        // Update is called once per frame
        void Update()
        {
            if(_Initialized)
            {
                // Moves down by _Speed * deltaTime each frame, so the fall rate does not depend on
                // frame rate.
                if(transform.position.y > _HeightLimit)
                {
                    Radius = Random.Range(1.2f, 3.5f);
                    m_Position = transform.position;
                    m_Position.y -= Time.deltaTime * _Speed;
                    transform.position = m_Position;
                }
                else
                {
                    FluxDispatcher.Instance.Dispatch(new FluxAction(FluxActionType.BUCKET_LOST_ITEM, Bad));
                    // Clearing _Initialized before recycling stops Update and Destroy from
                    // recycling the same item again.
                    _Initialized = false;
                    _Recycler.Recycle(this);
                }
            }
        }

        public void Destroy()
        {
            // Does nothing if Update already recycled the item.
            if (_Initialized)
            {
                _Initialized = false;
                _Recycler.Recycle(this);
            }
        }

        public IEnumerator DelayedRecycle()
        {
            yield return new WaitForSeconds(1.0f);
            _Recycler.Recycle(this);
        }
        #endregion
    }
}
