/*
 * Keeps a ring of level blocks laid out ahead of the flying bird so the course seems longer than
 * the pooled blocks it reuses. Start registers with the shared store and places the end block,
 * SlingshotFiredEvent hands over the bird's transform, and Update then turns its z into a
 * 1000-unit block index and moves the block just passed to the front of the ring. Reaching the end
 * block stops recycling. LoadMapEvent lays the blocks out afresh after two seconds,
 * LoadCheckPointEvent rebuilds them around the saved checkpoint, and both finish by dispatching
 * MapLoaded.
 */
using System.Collections.Generic;
using FluxUnity;
using PeldaNor;
using MKExternal;
using UnityEngine;

namespace FlyAngry
{
    /// <summary>
    /// Observer of the shared game store that owns block placement, the zeppelin spawn and the
    /// slingshot position for a run.
    /// </summary>
    public class MapRenderer : FluxBaseRenderer
    {
        /// <summary>
        /// Pooled blocks reused in ring order, so a block's slot is the run index modulo Count;
        /// Start and Reset reach slot 2, so at least three are needed.
        /// </summary>
        public List<BlockHandler> BlockList;
        public GameObject ZepplinPrefab;
        public BlockHandler MainBlock;
        public BlockHandler EndBlock;
        public BlockHandler RespawnBlock;

        public GameObject SlingShot;
        public Vector3 SlingPosOrig = new Vector3(0,32,-448.81f);

        private FlyAngryStore _Store;
        private bool _Uregistered;

        private Transform _BirdTransform;

        /// <summary>
        /// Index of the 1000-unit block the bird is in, from CalculateCurrentIndex; also picks
        /// which ring slot moves next.
        /// </summary>
        private int _CurrentIndex;
        /// <summary>
        /// At most one zeppelin per run: spawned once in Update, despawned and cleared in Reset.
        /// </summary>
        private ZeppelinPig _ZepPig;

        /// <summary>
        /// Set once the next recycled block would land at or past the end block; from then on
        /// Update leaves the layout alone.
        /// </summary>
        private bool _ReachedEnd;
        
        private void Start()
        {
            _Store = FlyAngryStore.Instance;
            _Store.RegisterObserver(this);
            _CurrentIndex = 0;
            // Matches Reset, which also starts with the block in slot 2 inactive.
            BlockList[2].BlockRoot.SetActive(false);
            
            // The run length comes from the store, so the end block is placed once and not by
            // index.
            EndBlock.transform.position = new Vector3(0.00f, 0.00f, _Store.EndBlockZ);
        }

        private void Update()
        {
            // Nothing is recycled until the bird is past z 500 or after the end has been reached.
            // _ReachedEnd stays set until Reset or ResetToCheckpoint.
            if (_BirdTransform != null && _BirdTransform.position.z > 500 && !_ReachedEnd)
            {
                // For example, z 2600 gives (2600 - 500) / 1000 = 2.1, truncated to 2.
                var newIndex = CalculateCurrentIndex(_BirdTransform.position.z);
                
                if (newIndex != _CurrentIndex)
                {
                    // Recycle only while the target position, one full ring past the new index, is
                    // still short of the end block; with 4 blocks and newIndex 1 that target is
                    // 5000.
                    if(1000 *(newIndex + BlockList.Count) < EndBlock.transform.position.z)
                    {
                        // The block in the slot of the old index is behind the bird, so it is the
                        // one moved forward; ResizeStatues gets the old index.
                        var deloc = BlockList[_CurrentIndex % BlockList.Count];
                    deloc.transform.position = new Vector3(0, 0, 1000 * (newIndex + BlockList.Count));
                    deloc.ResizeStatues(_CurrentIndex, false);
                    
                    // The block two slots past the current index is kept inactive: the old one is
                    // shown again before the index moves, and the new one is hidden after.
                    var hideIndex = (_CurrentIndex + 2) % BlockList.Count;
                    BlockList[hideIndex].BlockRoot.SetActive(true);
                
                    _CurrentIndex = newIndex;
                    
                    hideIndex = (_CurrentIndex + 2) % BlockList.Count;
                    BlockList[hideIndex].BlockRoot.SetActive(false);
                    
                    // Needs CurrentBird for the spawn position, so the zeppelin waits until a bird
                    // exists and the bird has reached block 1 or later.
                    if (_CurrentIndex >= 1 && _ZepPig == null && _Store.CurrentBird != null)
                    {
                        var zepPos = _Store.CurrentBird.transform.position + _Store.MovementDirection * 10;
                        // Only the height is fixed; x and z follow the bird's heading 10 units
                        // ahead.
                        zepPos.y = 200;
                        _ZepPig = _Store.MainPool.Spawn(ZepplinPrefab,
                                zepPos, Quaternion.identity).GetComponent<ZeppelinPig>();
                    }
                    }
                    else
                    {
                        // No block is moved here; only the show and hide step runs before
                        // recycling stops for good.
                        var hideIndex = (_CurrentIndex + 2) % BlockList.Count;
                        BlockList[hideIndex].BlockRoot.SetActive(true);
                
                        _CurrentIndex = newIndex;
                    
                        hideIndex = (_CurrentIndex + 2) % BlockList.Count;
                        BlockList[hideIndex].BlockRoot.SetActive(false);
                        _CurrentIndex = newIndex;
                        _ReachedEnd = true;
                    }
                }
            }
        }

        private void ValidadeCheckPoint(float zPos)
        {
            var validatePoint = _CurrentIndex;
        }

        public override void Refresh(IFluxEvent refreshEvent)
        {
            if (refreshEvent is SlingshotFiredEvent)
            {
                _BirdTransform = _Store.CurrentBird.transform;
            }else if (refreshEvent is LoadMapEvent)
            {
                // Invoke calls by method name, so renaming Reset silently breaks map loading; the
                // two-second delay runs before the layout is rebuilt.
                Invoke("Reset", 2);
            }else if (refreshEvent is LoadCheckPointEvent)
            {
                ResetToCheckpoint();
            }
        }

        private void ResetToCheckpoint()
        {
            // A checkpoint at z 0 means the run start, which the full Reset covers.
            var curCheck = _Store.CurrentCheckpoint.z;
            if (curCheck == 0)
            {
                Reset();
                return;
            }

            SlingShot.transform.position = new Vector3(0, 32, curCheck);
            
            // The loop places Count - 1 blocks 1000 apart from the checkpoint, starting with the
            // ring slot of the checkpoint's own index; for checkpoint 3500 that is index 3, then
            // 4500, 5500.
            int index = 1;
            int zPos = (int) curCheck;
            int startIndex = CalculateCurrentIndex(curCheck);
            while (index < BlockList.Count)
            {
                int thisBlockIndex = CalculateCurrentIndex(zPos);
                
                var block = BlockList[(startIndex + index - 1) % BlockList.Count];
                block.transform.position = new Vector3(0, 0, zPos);
                block.ResizeStatues(thisBlockIndex, true);
                block.BlockRoot.SetActive(true);
                
                index++;
                zPos += 1000;
            }

            _CurrentIndex = CalculateCurrentIndex(curCheck);
            // Recycling must resume after a reload even if the end had been reached before.
            _ReachedEnd = false;
            // The slot just before the current one in ring order is placed 2000 past the
            // checkpoint, and its statues are sized for that position's index.
            var lastBlock = BlockList[(_CurrentIndex + BlockList.Count - 1) % BlockList.Count];
            lastBlock.transform.position = new Vector3(0,00, curCheck + 2000);
            lastBlock.ResizeStatues(CalculateCurrentIndex(curCheck+2000), true);
            lastBlock.BlockRoot.SetActive(true);
            
            FluxDispatcher<ABDispatcher>.Instance.Dispatch(new MapLoaded());
        }
        
        private void Reset()
        {
            _CurrentIndex = 0;
            SlingShot.gameObject.transform.position = SlingPosOrig;
            int index = 0;
            // zPos starts at 1, so slot i sits at z 1000 * (i + 1): the first block at 1000, not
            // at 0.
            int zPos = 1;
            
            while (index < BlockList.Count)
            {
                BlockList[index].transform.position = new Vector3(0, 0, 1000 *zPos);
                BlockList[index].ResizeStatues(index, false);
                BlockList[index].BlockRoot.SetActive(true);
                index++;
                zPos++;
            }
            BlockList[2].BlockRoot.SetActive(false);
            MainBlock.ResizeStatues(0, false);

            // Clearing the transform stops Update until the next SlingshotFiredEvent.
            _BirdTransform = null;
            if (_ZepPig != null)
            {
                _Store.MainPool.Despawn(_ZepPig.gameObject, 0);
                _ZepPig = null;
            }

            _ReachedEnd = false;
            FluxDispatcher<ABDispatcher>.Instance.Dispatch(new MapLoaded());

        }

        /// <summary>
        /// Each block covers 1000 units, offset by 500; any z below 1500 gives index 0.
        /// </summary>
        private int CalculateCurrentIndex(float zPos)
        {
            return (int) ((zPos - 500) / 1000);
        }

        private void OnDestroy()
        {
            // The flag makes unregistering happen at most once, and the null check covers a
            // destroy before Start ran.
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
