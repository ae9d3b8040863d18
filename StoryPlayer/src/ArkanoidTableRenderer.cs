/*
 * Builds the block grid when assets load, counts the blocks left, and reports each destroyed block
 * and a cleared table to the dispatcher, which the store turns into score and victory. It also
 * plays the block-destroyed clip and, one second after the game ends, the victory or defeat clip.
 */
using UnityEngine;
using System.Collections;
using StoryPlayerFlux;

namespace StoryPlayer
{
	public class ArkanoidTableRenderer : FluxBaseRenderer 
	{
		public ArkanoidBlock BlockPrefab;

		private ArkanoidStore _Store;
		private bool _Uregistered;

		public Recycler Recycler;
		private int _NumBlocks;
		private AudioSource _AudioSource;

		void Start()
		{
			if(_AudioSource == null)
			{
				_AudioSource = GetComponent<AudioSource>();
			}

			_Store = FluxBaseMonoBehaviourStore<ArkanoidStore>.Instance;
			_Store.RegisterObserver(this);

			if(_Store.GameState >= MiniGameState.Ready)
			{
				GenTable();
			}
		}

		void Update() 
		{

		}

		private void GenTable()
		{
			Sprite sprite = _Store.BlockSpriteList[0];

			float worldWidth = sprite.rect.width/sprite.pixelsPerUnit;
			float worldHeight = sprite.rect.height/sprite.pixelsPerUnit;

			float scaleX = _Store.BlockSize.x/worldWidth;
			float scaleY = _Store.BlockSize.y/worldHeight;

			Vector2 scale = new Vector2(scaleX, scaleY);

			// Columns: xMax is truncated, doubled and divided by block width, so xMax 5.6 with
			// width 1 gives 10 columns.
			int hBlocks = (int)((int)_Store.ScreenRect.xMax * 2/_Store.BlockSize.x);

			_NumBlocks = 0;

			float currY;

			// The first row's centre is half a block below y 3, and rows step down one block while
			// y < 4 / block height, so height 1.5 gives 3 rows.
			currY = 3f - _Store.BlockSize.y * 0.5f;

			float currX = 0;

			float vBlocks = (4f)/_Store.BlockSize.y;

			// Reseeded from the clock so colours and sprites differ between games.
			Random.seed = (int)System.DateTime.Now.Ticks;

			for(int y = 0; y < vBlocks; y++)
			{
				// Each row starts at the truncated left edge plus half a block, since positions
				// are block centres.
				currX = (int)_Store.ScreenRect.xMin + _Store.BlockSize.x * 0.5f;
				for(int x = 0; x < hBlocks; x++)
				{
					_NumBlocks++;

					ArkanoidBlock go = Recycler.Create(BlockPrefab) as ArkanoidBlock;
					go.transform.SetParent(transform, false);

					go.transform.localPosition = new Vector3(currX, currY, 0);
					go.transform.localScale = scale;

					Color blockColor = Color.white;

					if(_Store.BlockColorList != null && _Store.BlockColorList.Count > 0)
					{
						blockColor = _Store.BlockColorList[Random.Range(0, _Store.BlockColorList.Count)];
					}

					go.Init(_Store.BlockSpriteList[Random.Range(0, _Store.BlockSpriteList.Count)], 
						blockColor,
						_Store.BlockFrontLayer, 
						this,
						_Store.ShouldBlocksFlash);

					currX += _Store.BlockSize.x;
				}

				currY -= _Store.BlockSize.y;
			}

			FluxDispatcher.Instance.Dispatch(new FluxAction(FluxActionType.AK_GENERATED_BLOCKS, _NumBlocks));
		}

		public void OnBlockHit(ArkanoidBlock aBlock)
		{
			Recycler.Recycle(aBlock);

			// The destroyed action goes out before the cleared one, so the last block is scored
			// before the store closes the game.
			FluxDispatcher.Instance.Dispatch(new FluxAction(FluxActionType.AK_BLOCK_DESTROYED, null));

			_NumBlocks--;
			if(_NumBlocks == 0)
			{
				FluxDispatcher.Instance.Dispatch(new FluxAction(FluxActionType.AK_BLOCKS_CLEARED, null));
			}

			PlayClip(_Store.BlockDestroyedClip);
		}

		public override void Refresh(IFluxEvent refreshEvent)
		{
			if(refreshEvent is ArkanoidAssetsLoaded)
			{
				GenTable();
			}
			else if(refreshEvent is ArkanoidGameEnded)
			{
				StartCoroutine(DelayedEndClip(((ArkanoidGameEnded)refreshEvent).Victory));
			}
		}

		private IEnumerator DelayedEndClip(bool victory)
		{
			yield return new WaitForSeconds(1f);
			
			if(victory)
			{
				PlayClip(_Store.VictoryClip);
			}
			else
			{
				PlayClip(_Store.DefeatClip);
			}
		}

		void OnDestroy()
		{
			if(!_Uregistered)
			{
				_Uregistered = true;

				if (_Store != null)
				{
					_Store.UnregisterObserver(this);
				}
			}
		}

		private void PlayClip(AudioClip clip)
		{
			// Missing clips are skipped.
			if(clip == null)
			{
				return;
			}

			_AudioSource.clip = clip;
			_AudioSource.Play();
		}
	}
}
