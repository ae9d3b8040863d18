/*
 * A pooled falling item: Initialize sizes and places it under a parent, picks a random spin and
 * sway, and marks it bad or good. Update then either lets it fall until it passes the height limit
 * or, after ApplyMagnetPull, pulls it toward the magnet. Falling past the limit dispatches
 * BUCKET_LOST_ITEM, raises OnItemDestroyed and despawns it to the item pool; RemoveItem does the
 * same without the dispatch. Both paths clear Initialized before despawning, so they never both
 * despawn the same spawn.
 */
using UnityEngine;
using PoolingSystem;
using FluxUnity;

namespace StoryPlayer.BucketGame {
    public class BucketDropItem : MonoBehaviour, IPoolObject {

        public bool Bad { get; private set; }

        public bool Initialized { get; private set; }

        public bool Magnetized { get; private set; }

        public UnityEngine.Events.UnityEvent OnItemDestroyed;

        [SerializeField] Vector2 m_Position;
        [SerializeField] SpriteRenderer m_OptionalLayer;

        [SerializeField] ParticleSystem m_GoodPS;
        [SerializeField] ParticleSystem m_BadPS;

        float m_HeightLimit;
        float m_Speed;
        float m_RotationSpeed;
        SpriteRenderer m_SpriteRenderer;
        float m_InitialX;
        float m_MovementFuzzyness;
        Transform m_Magnet;

        public RectTransform RTransform {
            get; protected set;
        }

        const string POOL_ITEMS = "Items";


        public void DisableCollisions() {
            this.GetComponent<BoxCollider2D>().enabled = false;
        }

        public virtual void Initialize(Transform parent, Vector2 pos, Vector2 size, 
            Vector2 optionalSize, float fallSpeed, RandomValue rotSpeed, 
            RandomValue movementFuzzyness, float heightLimit, AnimatedSprite sprite, 
            Sprite backSprite, bool isBad){
            
            if (m_SpriteRenderer == null) m_SpriteRenderer = GetComponent<SpriteRenderer>();
            m_RotationSpeed = Random.Range(rotSpeed.Min, rotSpeed.Max);
            m_MovementFuzzyness = Random.Range(movementFuzzyness.Min, movementFuzzyness.Max);

            // Turned back on for every spawn, since DisableCollisions may have switched it off
            // during an earlier use of this pooled object.
            GetComponent<BoxCollider2D>().enabled = true;

            if (sprite != null) {
                // With a back sprite, the main renderer shows it statically and it sets the
                // collider size, while the animation plays on the optional layer; without one, the
                // animation plays on the main renderer.
                if (backSprite == null) {
                    gameObject.GetComponent<BoxCollider2D>().size = sprite.SpriteList[0].bounds.size;
                    StartCoroutine(AnimationUtils.Animate(m_SpriteRenderer, sprite));
                }
                else {
                    m_SpriteRenderer.sprite = backSprite;
                    gameObject.GetComponent<BoxCollider2D>().size = backSprite.bounds.size;                    
                    StartCoroutine(AnimationUtils.Animate(m_OptionalLayer, sprite));
                }
            }
            else {
                // Stops before Initialized is set, so Update skips this item.
                Debug.LogError("BucketDropItem is receiving null sprite");
                return;
            }


            Bad = isBad;

            transform.SetParent(parent, false);
            transform.localPosition = pos;

            m_HeightLimit = heightLimit;
            m_Speed = fallSpeed;

            var spriteWidth = m_SpriteRenderer.sprite.rect.width 
                / m_SpriteRenderer.sprite.pixelsPerUnit;
            var spriteHeight = m_SpriteRenderer.sprite.rect.height 
                / m_SpriteRenderer.sprite.pixelsPerUnit;

            // Example: a 200 px wide sprite at 100 pixels per unit is 2 units wide, so a size.x of
            // 1 gives a width scale of 0.5.
            var widthScale = size.x / spriteWidth;
            var heightScale = size.y / spriteHeight;
            transform.localScale = new Vector2(widthScale, heightScale);

            var optionalSprite = sprite.SpriteList[0];
            // Example: spriteWidth 2, a layer sprite 1 unit wide and optionalSize.x 0.5 give a
            // local x scale of 1.
            m_OptionalLayer.transform.localScale = new Vector2(
                optionalSize.x * spriteWidth / (optionalSprite.rect.width / optionalSprite.pixelsPerUnit),
                optionalSize.y * spriteHeight / (optionalSprite.rect.height / optionalSprite.pixelsPerUnit));

            Initialized = true;
            m_InitialX = transform.localPosition.x;
            m_GoodPS.gameObject.SetActive(!Bad);
            m_BadPS.gameObject.SetActive(Bad);

            Magnetized = false;
        }

        public void ApplyMagnetPull(Transform magnet){
            Magnetized = true;
            m_Magnet = magnet;
        }

        void Update(){
            if (!Initialized) return;

            if (Magnetized) {
                // Moves straight toward the magnet at twice the fall speed; the fall, sway and
                // height-limit check are skipped, so a magnetized item is not reported lost here.
                Vector3 dir = Vector3.MoveTowards(transform.position, 
                    m_Magnet.position,
                    m_Speed * 2f * Time.deltaTime);
                dir.z = transform.position.z; //Only x and y follow the magnet; the current depth is kept
                transform.position = dir;
            }
            else {
                if (transform.localPosition.y > m_HeightLimit) {
                    m_Position = transform.localPosition;
                    m_Position.y -= Time.deltaTime * m_Speed;
                    // x swings at most half a unit either side of m_InitialX as y drops; a
                    // fuzzyness of 0 keeps the item on a straight vertical path.
                    m_Position.x = m_InitialX + Mathf.Sin(m_Position.y * m_MovementFuzzyness) / 2f;
                    transform.localPosition = m_Position;
                }
                else {
                    // The loss event carries whether the item was bad; listeners then run before
                    // the item returns to the pool.
                    FluxDispatcher<SPDispatcher>.Instance.Dispatch(new BUCKET_LOST_ITEM { IsBad = this.Bad });
                    if (OnItemDestroyed != null) OnItemDestroyed.Invoke();

                    // Cleared first so a later RemoveItem on this instance does nothing.
                    Initialized = false;
                    PoolManager.Pools[POOL_ITEMS].Despawn(gameObject, 0);
                }
            }

            m_SpriteRenderer.transform.Rotate(0, 0, -Time.deltaTime * m_RotationSpeed);
        }

        /// <summary>
        /// Early removal with no loss dispatch; the Initialized check makes repeated calls do
        /// nothing.
        /// </summary>
        public void RemoveItem() {
            if (Initialized) {

                if(OnItemDestroyed != null) OnItemDestroyed.Invoke();

                Initialized = false;
                PoolManager.Pools[POOL_ITEMS].Despawn(gameObject, 0);
            }
        }

        public void OnSpawn() {
        }

        public void OnDespawn() {
            // Drops this spawn's listeners so they do not fire for the next use of the pooled
            // object.
            OnItemDestroyed.RemoveAllListeners();
        }

    }
}
