/*
 * Produces the falling items and power-ups of the bucket minigame. Spawning begins on the store's
 * game-start event, or on a mouse click after loading. SpawnLoop then pulls an item from the
 * "Items" pool every interval while the state is Playing, setting its column, kind and speed from
 * the difficulty. Sometimes it also adds a power from the "Powers" pool, which returns itself
 * there when picked or lost. _Spawning keeps one loop running at a time, and a game-end event
 * plays the victory clip.
 */
using FluxUnity;
using PoolingSystem;
using StoryPlayer.BucketGame;
using System.Collections;
using System.Linq;
using UnityEngine;

namespace StoryPlayer
{
    public class BucketGameSpawnRenderer : FluxBaseRenderer
    {
        public BucketDropItem ItemPrefab;
        public BucketPowerItem PowerPrefab;
        private BucketGameStore _Store;
        private bool _Uregistered;
        private Recycler _Recycler;

        const string POOL_ITEMS = "Items";
        const string POOL_POWERS = "Powers";

        public float SpawnHorizontalPadding = 0.5f;
        public float SpawnVerticalPadding = 1.2f;

        private bool _Spawning = false;
        private System.DateTime m_LastBubbleTime;

        private AudioSource _AudioSource;

        private float _Floor;
        // Use this for initialization
        private void Start()
        {
            _Store = FluxBaseMonoBehaviourStore<BucketGameStore>.Instance;
            _Store.RegisterObserver(this);

            _Recycler = GetComponent<Recycler>();

            // Height limit passed to every item and power: ScreenRect.y plus height minus
            // SpawnVerticalPadding, so y 0, height 10 and padding 1.2 give 8.8.
            _Floor = (_Store.ScreenRect.y + _Store.ScreenRect.height) - SpawnVerticalPadding;
            _AudioSource = GetComponent<AudioSource>();           

        }

        // Update is called once per frame
        private void Update()
        {
            // A click after loading also starts spawning; _Spawning keeps this path and the game
            // start event to a single loop.
            if (!_Spawning && Input.GetMouseButtonDown(0) && _Store.GameState >= MiniGameState.LoadEnd)
            {
                _Spawning = true;
                StartCoroutine(SpawnLoop());
            }
        }

        private void ResetItem(BucketDropItem item)
        {

            //Dynamic Speed depending of dificulty
            float speedIncrease = ((float)(_Store.Difficulty + 1)) / 5;
            // The bad chance grows with difficulty; the threshold out of 10 is 5 + (Difficulty +
            // 1) / 5. Difficulty value 0 gives 5.2, about 52 percent bad, and value 4 gives 6, 60
            // percent.
            bool drawnBadChance =   Random.Range(0f, 10f) < (5 + speedIncrease) ;
            // Fall speed scales linearly, so difficulty value 2 gives three times
            // ItemFallBaseSpeed.
            float speed = _Store.ItemFallBaseSpeed * ((int)_Store.Difficulty + 1);

            
            Vector2 initialPosition;
            initialPosition = new Vector2();
            // Items start SpawnVerticalPadding in from ScreenRect.y, with x drawn between the
            // padded side edges.
            initialPosition.y = (_Store.ScreenRect.y + SpawnVerticalPadding);

            //Dont Place in sides
            initialPosition.x = Random.Range(_Store.ScreenRect.x + SpawnHorizontalPadding, (_Store.ScreenRect.x + _Store.ScreenRect.width) - SpawnHorizontalPadding);


            
            // When the chosen list is empty the image stays null, though the back image is still
            // set.
            AnimatedSprite image = null;
            Sprite backImage = null;
            if (drawnBadChance)
            {
                if (_Store.BadImages.Count > 0)
                {
                    
                    image = _Store.BadImages[Random.Range(0, _Store.BadImages.Count)];
                }

                backImage = _Store.BadItemBackImage;
                
            }
            else
            {
                if(_Store.GoodImages.Count> 0)
                {
                    image = _Store.GoodImages[Random.Range(0, _Store.GoodImages.Count)];
                }

                backImage = _Store.GoodItemBackImage;
            }

            

            item.Initialize(this.transform, initialPosition, _Store.ItemSize, _Store.OptionalRelativeSize , speed , _Store.BackItemRotationSpeed,_Store.MovementFuzzyness,_Floor, image, backImage, drawnBadChance);
        }

        
        public override void Refresh(IFluxEvent refreshEvent)
        {
            if (refreshEvent is BucketGameStarted)
            {

                // Skips starting when a click has already started the loop.
                if (!_Spawning)
                {
                    _Spawning = true;
                    StartCoroutine(SpawnLoop());
                }
            }

            else if (refreshEvent is BucketGameEnded)
            {
                // VictoryClip plays on every BucketGameEnded event.
                PlayClip(_Store.VictoryClip);
               
            }
        }

        /// <summary>
        /// Plays the clip.
        /// </summary>
        /// <param name="clip">Clip.</param>
        private void PlayClip(AudioClip clip)
        {
            if (clip == null)
                return;

            _AudioSource.clip = clip;
            _AudioSource.Play();
        }

        private IEnumerator SpawnLoop()
        {

            //Dynamic Speed depending oof dificulty
            float speed = Mathf.Clamp(1f/(((int)_Store.Difficulty+2)), 0.01f,0.5f);
            // The interval is 1 / (difficulty + 2), clamped to 0.01–0.5 s: value 0 gives 0.5 s and
            // value 2 gives 0.25 s. The state is checked before each spawn, so the loop ends at
            // most one interval after play stops. Clearing _Spawning then lets a later start or
            // click begin a new loop.
            while (_Store.GameState == MiniGameState.Playing)
            {
                var item = PoolManager.Pools[POOL_ITEMS].Spawn(ItemPrefab);
                ResetItem(item);

                // About one spawn in ten also drops a power.
                if (PowerPrefab != null && Random.Range(0, 10) == 0)
                    SpawnPower();

                yield return new WaitForSeconds(speed);
            }
            _Spawning = false;
        }

        private void SpawnPower()
        {
            // Picking up or losing the power despawns it back to the "Powers" pool.
            var power = PoolManager.Pools[POOL_POWERS].Spawn(PowerPrefab);
            power.OnPickedUp.AddListener(p => PoolManager.Pools[POOL_POWERS].Despawn(p));
            power.OnLost.AddListener(p => PoolManager.Pools[POOL_POWERS].Despawn(p));

            // Random.Range with ints excludes the upper bound, so types run from value 1 to Count
            // - 1 and value 0 is never drawn.
            var type = (BucketPowerItem.PowerUpType)Random.Range(1, (int)BucketPowerItem.PowerUpType.Count);
            power.transform.localPosition = new Vector2(Random.Range(_Store.ScreenRect.x + SpawnHorizontalPadding, _Store.ScreenRect.xMax - SpawnHorizontalPadding), _Store.ScreenRect.y + SpawnVerticalPadding);
            // Powers receive ItemFallBaseSpeed without the difficulty factor applied to items.
            power.Initialize(transform, _Store.PowerSize, _Store.PowerBackSize, _Store.ItemFallBaseSpeed, _Store.BackItemRotationSpeed, _Store.MovementFuzzyness, _Floor, _Store.PowerSprite, _Store.PowerBackSprite, type);
        }

        /// <summary>
        /// Unregisters at most once; _Store is still null if the object is destroyed before Start.
        /// </summary>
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
    }
}
