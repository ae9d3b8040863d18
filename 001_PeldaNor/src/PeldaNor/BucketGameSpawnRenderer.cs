/*
 * Drops falling items for the bucket game. While the store is Playing, Update spawns one recycled
 * BucketDropItem per interval set by the difficulty. ResetItem places each item at a random x past
 * the top edge with a random good or bad sprite and gives it a floor to fall to. The victory clip
 * plays when the game-ended refresh arrives.
 */
using UnityEngine;
using Flux;

namespace PeldaNor
{
    public class BucketGameSpawnRenderer : FluxBaseRenderer
    {
        public BucketDropItem ItemPrefab;
        public float SpawnHorizontalPadding = 0.5f;
        public float SpawnVerticalPadding = 1.2f;

        BucketGameStore _Store;
        bool _Uregistered;
        Recycler _Recycler;
        System.DateTime m_LastBubbleTime;
        AudioSource _AudioSource;
        float _Floor;

        void Start()
        {
            _Store = BucketGameStore.Instance;
            _Store.RegisterObserver(this);
            _Recycler = GetComponent<Recycler>();
            // Given the signs set in BucketGameStore.Initialize, y + height is the bottom screen
            // edge, so the floor is that edge minus SpawnVerticalPadding.
            _Floor = _Store.ScreenRect.y + _Store.ScreenRect.height - SpawnVerticalPadding;
            _AudioSource = GetComponent<AudioSource>();
        }

        // Update is called once per frame
        void Update()
        {
            if (_Store.GameState == MiniGameState.Playing)
            {
                // Seconds between spawns, clamped to 0.5 through 2. A difficulty that casts to 1
                // gives 2 s, 2 gives 1 s, and 4 or more gives 0.5 s. A cast of 0 divides to
                // infinity and clamps to 2.
                var diff = Mathf.Clamp(2.0f / (int)_Store.Difficulty, 0.5f, 2.0f);
                // m_LastBubbleTime starts at DateTime.MinValue, so the first Playing frame spawns
                // at once. Wall-clock time is used, so Time.timeScale does not affect the rate.
                if (System.DateTime.Now - m_LastBubbleTime > System.TimeSpan.FromSeconds(diff))
                {
                    m_LastBubbleTime = System.DateTime.Now;
                    var item = _Recycler.Create(ItemPrefab) as BucketDropItem;
                    ResetItem(item);
                }
            }
        }

        void ResetItem(BucketDropItem item)
        {
            // Integer Random.Range excludes its upper bound, so this draws 0 through 9 and only 6
            // through 9 give true. About 40% of items are bad.
            var goodBad = (Random.Range(0, 10) > 5);
            var spawnPos = new Vector2();
            // The spawn row is the top edge plus SpawnVerticalPadding, mirroring the floor offset
            // at the bottom. x is uniform between the two side paddings.
            spawnPos.y = _Store.ScreenRect.y + SpawnVerticalPadding;
            spawnPos.x = Random.Range(_Store.ScreenRect.x + SpawnHorizontalPadding
                                    , _Store.ScreenRect.x + _Store.ScreenRect.width - SpawnHorizontalPadding);

            Sprite itemImage = null;
            if (goodBad)
            {
                // An empty image list leaves the sprite null instead of indexing into nothing.
                if (_Store.BadImages.Count > 0)
                {
                    itemImage = _Store.BadImages[Random.Range(0, _Store.BadImages.Count)];
                }
            }
            else
            {
                if (_Store.GoodImages.Count > 0)
                {
                    itemImage = _Store.GoodImages[Random.Range(0, _Store.GoodImages.Count)];
                }
            }
            // Items come back through the recycler, so every field is set here again, including
            // the bad flag the paddle later reports.
            item.Initialize(transform, _Recycler, spawnPos, _Floor, itemImage, goodBad);
        }

        public override void Refresh(IFluxEvent refreshEvent)
        {
            if (refreshEvent is MGGameEnded)
            {
                PlayClip(_Store.VictoryClip);
            }
        }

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
