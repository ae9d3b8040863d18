/*
 * Flux observer that builds the block grid once the ArkanoidStore reports assets loaded, placing
 * recycled blocks in six rows across the screen width. It counts the blocks it creates. Each hit
 * recycles the block and dispatches AK_BLOCK_DESTROYED for scoring, and AK_BLOCKS_CLEARED follows
 * when the count reaches zero.
 */
using UnityEngine;
using Flux;

namespace PeldaNor
{
    /// <summary>
    /// Renderer that generates the level table, responsible for firing events when the game ends.
    /// </summary>
    public class ArkanoidTableRenderer : FluxBaseRenderer
    {
        public float BlockWidth = 1.0f;
        public float BlockHeight = 0.5f;

        public ArkanoidBlock BlockPrefab;

        private ArkanoidStore _Store;

        private bool _Uregistered = false;

        public Recycler Recycler;

        private int _NumBlocks;

        #region Lifecycle

        private void Start()
        {
            _Store = FluxBaseMonoBehaviourStore<ArkanoidStore>.Instance;
            _Store.RegisterObserver(this);

            // Covers a Start that runs after ArkanoidAssetsLoaded was already emitted.
            if (_Store.GameState >= MiniGameState.Ready)
            {
                GenTable(); //Assets already loaded (late subscriber)
            }
        }

        private void Update()
        {
            
        }

        #endregion

        #region Public Methods

        private void GenTable()
        {
            //PIXELS TO UNITY ADAPTATION
            float w = BlockWidth / (_Store.BlockSprite.rect.width / _Store.BlockSprite.pixelsPerUnit);
            // As with the bar, this scale makes each block BlockWidth by BlockHeight world units.
            float h = BlockHeight / (_Store.BlockSprite.rect.height / _Store.BlockSprite.pixelsPerUnit);
            Vector2 scale = new Vector2(w, h);

            // Column count from the truncated right edge: with xMax 5.6, the cast gives 5, so (5 *
            // 2 + 1) / 1.0 = 11 columns for BlockWidth 1.
            int cols = (int) (((int) _Store.ScreenRect.xMax * 2 + 1) / BlockWidth);

            _NumBlocks = 0;

            float startY = 3.0f;
            float startX = 0.0f;

            // Six fixed rows, the first centered at y 3.0 and each next one BlockHeight lower.
            for (int i = 0; i < 6; ++i)
            {
                // Each row restarts at the truncated left edge, e.g. -5.6 becomes -5, and steps
                // right by BlockWidth, so 11 columns put centers at -5 through 5.
                startX = (int) _Store.ScreenRect.xMin;

                for (int j = 0; j < cols; ++j)
                {
                    _NumBlocks++;
                    ArkanoidBlock block = Recycler.Create(BlockPrefab) as ArkanoidBlock;
                    block.transform.SetParent(transform, false);
                    block.transform.position = new Vector3(startX, startY, 0);
                    block.transform.localScale = scale;
                    block.Init(_Store.BlockSprite, this);

                    startX += BlockWidth;
                }

                startY -= BlockHeight;
            }
        }

        public void OnBlockHit(ArkanoidBlock aBlock)
        {
            Recycler.Recycle(aBlock);

            FluxDispatcher.Instance.Dispatch(new FluxAction(FluxActionType.AK_BLOCK_DESTROYED, null));

            _NumBlocks--;

            // Reaching zero means every block GenTable created has been hit, so the store is told
            // the table is cleared.
            if (_NumBlocks == 0)
            {
                FluxDispatcher.Instance.Dispatch(new FluxAction(FluxActionType.AK_BLOCKS_CLEARED, null));
            }
        }

        #endregion
        
        #region Interface Implementation
               

        public override void Refresh(IFluxEvent refreshEvent)
        {
            if(refreshEvent is ArkanoidAssetsLoaded)
            {
                GenTable();
            }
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
