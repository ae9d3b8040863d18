/*
 * Builds and runs a swap-tile picture puzzle. LoadAssets runs once the store's assets are ready,
 * either already at Start or on the assets-loaded event. It subscribes to the input manager's drag
 * callbacks, pools one piece per cell, puts a faded copy of the image behind the board and cuts
 * the image into a grid of sprite pieces in solved order. Three seconds later the pieces are
 * shuffled and slide to new cells; after that, dragging one piece onto a direct neighbour swaps
 * the two. When every piece is back home, completion is dispatched, and the store's game-ended
 * event leads EndGame to return the pieces to the pool and play the fireworks.
 */
using System;
using DG.Tweening;
using FluxUnity;
using PoolingSystem;
using StoryPlayer.OnBoarding;
using UnityEngine;
using UnityEngine.Sprites;

namespace StoryPlayer.SlidePuzzle
{
	/// <summary>
	/// Runs this renderer's Unity callbacks before scripts that keep the default order of 0.
	/// </summary>
	[DefaultExecutionOrder (-300)]
	public class SlidePuzzleBoardRenderer : FluxBaseRenderer
	{
		[SerializeField] private SlidePuzzlePieceRenderer m_PiecePrefab;
		[SerializeField] private Transform m_Recycler;
		[SerializeField] private ParticleSystem[] m_Fireworks;

		/// <summary>
		/// Indexed [column, row]. After the shuffle each entry is the piece laid out at that cell;
		/// swaps move transforms without changing the array, so later code uses it only to reach
		/// every piece.
		/// </summary>
		private SlidePuzzlePieceRenderer[,] m_Board;
		private SlidePuzzleStore m_Store;
		private bool m_Unregistered;

		private int m_Rows;
		private int m_Columns;
		private GameObject m_Background;
		private float m_PixelsPerUnit;
		private float m_PuzzleWidthInPixels;
		private float m_PuzzleHeightInPixels;
		
		private float m_PieceWidthInPixels;
		private float m_PieceHeightInPixels;

		private float m_PieceWidthInWorldUnits;
		private float m_PieceHeightInWorldUnits;
		/// <summary>
		/// Set at the end of the shuffle; the drag handlers ignore input until then, and
		/// m_Completed blocks input after the win.
		/// </summary>
		private bool m_Initilalized;
		private bool m_Completed;

		/// <summary>
		/// Piece hit when the touch began, or null when the press hit none.
		/// </summary>
		private SlidePuzzlePieceRenderer m_Selected;

		private const string POOL_BOARD = "Board";

		#region API

		/// <summary>
		/// Called By Unity when Instantiated
		/// </summary>
		private void Start ()
		{
			m_Store = SlidePuzzleStore.Instance;

			m_Store.RegisterObserver (this);

			// Assets may already be loaded before this renderer registers; otherwise LoadAssets
			// waits for the SlidePuzzleAssetsLoaded event in Refresh.
			if (m_Store.GameState >= MiniGameState.Ready)
			{
				LoadAssets ();
			}
		}

		private void OnDestroy ()
		{
			// Removes the static subscriptions so the input manager keeps no reference to a
			// destroyed renderer.
			SlidePuzzleInputManager.OnBeginDrag -= OnPieceBeginDrag;
			SlidePuzzleInputManager.OnEndDrag -= OnPieceEndDrag;

			if (!m_Unregistered)
			{
				m_Unregistered = true;
				if (m_Store != null)
				{
					m_Store.UnregisterObserver (this);
				}
			}
		}

		/// <summary>
		/// Called when sending events
		/// </summary>
		/// <param name="refreshEvent"></param>
		public override void Refresh (IFluxEvent refreshEvent)
		{
			if (refreshEvent is SlidePuzzleAssetsLoaded)
			{
				LoadAssets ();
			}
			else if (refreshEvent is SlidePuzzleGameEnded)
			{
				EndGame ();
			}
		}

		/// <summary>
		/// Create the game board
		/// </summary>
		private void LoadAssets ()
		{
			m_Columns = m_Store.PuzzleColumns;
			m_Rows = m_Store.PuzzleRows;
			m_Board = new SlidePuzzlePieceRenderer[m_Columns, m_Rows];

			SlidePuzzleInputManager.OnBeginDrag += OnPieceBeginDrag;
			SlidePuzzleInputManager.OnEndDrag += OnPieceEndDrag;

			// Pool sized to one piece per cell, e.g. 16 for a 4 by 4 board, with the recycler as
			// parent for unused pieces.
			PoolManager.CreatePool (POOL_BOARD, m_PiecePrefab, m_Columns*m_Rows, false, 0, m_Recycler);

			SetupBackground ();
			CreatePuzzleBoard ();
			
			// Called by method name, so renaming ScramblePuzzlePieces breaks this call without a
			// compile error; the solved picture stays visible for these three seconds.
			Invoke("ScramblePuzzlePieces", 3f);
		}

#endregion

		/// <summary>
		/// Create the puzzle board with the correct sizes according to the textures and board size
		/// </summary>
		private void CreatePuzzleBoard ()
		{
			var image = m_Store.PuzzleImage;

			m_PixelsPerUnit = image.pixelsPerUnit;
			m_PuzzleWidthInPixels = image.bounds.size.x * m_PixelsPerUnit;
			m_PuzzleHeightInPixels = image.bounds.size.y * m_PixelsPerUnit;
			
			// Worked example: a 512 by 512 pixel image at 100 pixels per unit is 5.12 units wide,
			// so with 4 columns each piece is 128 pixels, or 1.28 units.
			m_PieceWidthInPixels = m_PuzzleWidthInPixels / (float) m_Store.PuzzleColumns;
			m_PieceHeightInPixels = m_PuzzleHeightInPixels / (float) m_Store.PuzzleRows;

			m_PieceWidthInWorldUnits = m_PieceWidthInPixels / m_PixelsPerUnit;
			m_PieceHeightInWorldUnits = m_PieceHeightInPixels / m_PixelsPerUnit;

			Vector2 pivot = new Vector2 (0.5f,0.5f);
			// First cell centre is half a board left of and below the origin, plus half a piece;
			// with 4 columns of 1.28 units x starts at -2.56 + 0.64 = -1.92, giving centres -1.92,
			// -0.64, 0.64 and 1.92.
			Vector3 pos = new Vector3 (-(m_Columns * m_PieceWidthInWorldUnits / 2f) + m_PieceWidthInWorldUnits / 2f,
				-(m_Rows * m_PieceHeightInWorldUnits / 2f) + m_PieceHeightInWorldUnits / 2f, 10.0f);
			var xDefault = pos.x;

			var rect = image.rect;
			var pieceWidth = rect.width / (float) m_Store.PuzzleColumns;
			var pieceHeight = rect.height / (float) m_Store.PuzzleRows;
			
			for (int j = 0; j < m_Rows; j++)
			{
				for (int i = 0; i < m_Columns; i++)
				{
					var go = PoolManager.Pools[POOL_BOARD].Spawn (m_PiecePrefab);

					if (go != null)
					{
						go.name = string.Format ("PuzzlePiece_{0}_{1}", i, j);
						go.transform.SetParent (transform, false);
						go.transform.position = pos;

						// The creation position is the piece's home, which CheckPosition later
						// compares against.
						var targetPos = pos;
						
						// Column i and row j cut from the rect origin, so row 0 takes the bottom
						// strip of the image, matching the bottom row of cells.
						var uv = new Rect (rect.x + i * pieceWidth, rect.y + j * pieceHeight, pieceWidth, pieceHeight);

						var spritePiece = Sprite.Create (m_Store.PuzzleImage.texture, uv, pivot, m_PixelsPerUnit);

						// GetOuterUV gives min and max texture coordinates; turning them into
						// origin plus size tells the shader where the piece lies in the texture.
						var normRect = DataUtility.GetOuterUV (spritePiece);
						var innerPiece = new Rect (normRect.x, normRect.y, normRect.z - normRect.x, normRect.w - normRect.y);
						
						go.SetData (spritePiece, targetPos, innerPiece, m_Store.PieceBorderColor );
						
						var boxCollider = go.GetComponent<BoxCollider> ();

						// The collider matches one cell, so a raycast hits exactly the piece under
						// the finger.
						boxCollider.size = new Vector3 (m_PieceWidthInWorldUnits, m_PieceHeightInWorldUnits, 0.1f);

						m_Board [i, j] = go;
					}

					// Advancing even when Spawn returned null keeps the other pieces in their own
					// cells.
					pos.x += m_PieceWidthInWorldUnits;
				}

				pos.y += m_PieceHeightInWorldUnits;
				pos.x = xDefault;
			}
		}

		/// <summary>
		/// Scramble the puzzle pieces
		/// </summary>
		private void ScramblePuzzlePieces()
		{
			System.Random r = new System.Random(DateTime.Now.GetHashCode());
			// GetUpperBound(1) + 1 is the row count, so a flat index k maps to [k / rows, k %
			// rows]; on a 4 by 4 board k = 6 is [1, 2].
			int width = m_Board.GetUpperBound(1) + 1;

			// Fisher-Yates shuffle over flat indices: each pass swaps the last unshuffled cell
			// with a random cell at or below it.
			for( int iLast = m_Board.Length; iLast > 1; iLast-- )
			{
				int iRand = r.Next( iLast );
                
				int a, b;
			
				a = (iLast - 1) / width; 
				b = (iLast - 1) % width;
                
				var pieceCache = m_Board[a,b];
                
				int c, d;
                
				c = iRand / width; 
				d = iRand % width;
				
				
				m_Board [a,b] = m_Board[c,d];
				m_Board[c,d] = pieceCache;
			}

			Vector3 pos = new Vector3 (-(m_Columns * m_PieceWidthInWorldUnits / 2f) + m_PieceWidthInWorldUnits / 2f,
				-(m_Rows * m_PieceHeightInWorldUnits / 2f) + m_PieceHeightInWorldUnits / 2f, 10.0f);

			// The onboarding hint drags from the bottom-left cell to the cell on its right.
			Vector3 onboardingPos = pos;
			Vector3 onboardingTargetPos = onboardingPos + new Vector3 (m_PieceWidthInWorldUnits, 0, 0);
			
			var xDefault = pos.x;

			for (int j = 0; j < m_Rows; j++)
			{
				for (int i = 0; i < m_Columns; i++)
				{
					// Slides each piece over half a second to the cell it now holds in the
					// shuffled array.
					m_Board[i,j].transform.DOMove (pos, 0.5f);
					pos.x += m_PieceWidthInWorldUnits;
				}

				pos.y += m_PieceHeightInWorldUnits;
				pos.x = xDefault;
			}

			PlayAudioClip (m_Store.ScramblePuzzleSound);

			// Set while the scramble tweens still run; MovePieces refuses tweening pieces, so
			// early drags do nothing.
			m_Initilalized = true;
			
			if(m_Store.ShowOnBoarding && !OnBoardingStore.Instance.SlidePuzzleOnBoardCompleted)
				OnBoardingControl.Instance.ShowDragBetweenWorldPositions (onboardingPos, onboardingTargetPos);
		}

		#region Inputs

		private void OnPieceBeginDrag (Vector3 pos)
		{
			if(!m_Initilalized || m_Completed)
				return;
			
			PlayAudioClip (m_Store.ChoosePieceSound);

			// Cleared first, so a press that hits no piece leaves nothing selected and the release
			// is then ignored.
			m_Selected = null;

			RaycastHit hit;
			Ray ray = Camera.main.ScreenPointToRay (pos);

			if (Physics.Raycast (ray, out hit, 20)) 
			{
				m_Selected = hit.collider.gameObject.GetComponent<SlidePuzzlePieceRenderer> ();
			}
		}

		private void OnPieceEndDrag (Vector3 pos)
		{
			if(m_Selected == null || !m_Initilalized || m_Completed)
				return;
			
			RaycastHit hit;
			Ray ray = Camera.main.ScreenPointToRay (pos);

			if (Physics.Raycast (ray, out hit, 20)) 
			{
				var go = hit.collider.gameObject;
				var p = go.GetComponent<SlidePuzzlePieceRenderer> ();

				if (p != null)
				{
					// Releasing over the pressed piece is not a move.
					if (p == m_Selected)
						return;
					
					MovePieces(m_Selected, p);
				}
			}
		}

		private void MovePieces (SlidePuzzlePieceRenderer pieceA, SlidePuzzlePieceRenderer pieceB)
		{
			float diffX = Mathf.Abs (pieceA.transform.position.x - pieceB.transform.position.x);
			// With 1.28 unit pieces, horizontal neighbours give diffX 1.28 and diffY 0 and pass; a
			// piece two cells away gives 2.56 and fails.
			float diffY = Mathf.Abs (pieceA.transform.position.y - pieceB.transform.position.y);

			//only moves adjacent pieces
			float offsetFix = 0.05f;

			// Only direct neighbours swap: one axis must differ by about one piece size and the
			// other by under 0.05. Diagonals and distant pieces fail both tests.
			// Pieces still sliding are off their cells, so nothing moves until they arrive.
			if (!DOTween.IsTweening (pieceA.transform) && !DOTween.IsTweening (pieceB.transform) &&
				((diffX > offsetFix && diffX <= m_PieceWidthInWorldUnits + offsetFix && diffY < offsetFix) || 
				(diffY > offsetFix && diffY <= m_PieceHeightInWorldUnits + offsetFix && diffX < offsetFix )))
			{
				PlayAudioClip (m_Store.SwapPieceSound);
				
				Vector3 posA = pieceA.transform.position;
				Vector3 posB = pieceB.transform.position;
				
				// OnComplete sets each piece exactly on the captured target before the board is
				// checked.
				pieceA.transform.DOMove (posB, 0.5f).OnComplete (()=>
				{
					pieceA.transform.position = posB;
				});
					
				// The board is checked only when pieceB arrives; both tweens last the same half
				// second.
				pieceB.transform.DOMove (posA, 0.5f).OnComplete (()=>
				{
						pieceB.transform.position = posA;
						
						if(CheckBoard ())
							OnPuzzleCompleted ();
				});	
			}
			
			// Sent on every call, whether or not the pieces swapped; the store forwards it only
			// while playing.
			FluxDispatcher<SPDispatcher>.Instance.Dispatch (new SP_SLIDE_PIECE ());
		}
		
		/// <summary>
		/// Check if the board is completed...
		/// </summary>
		private bool CheckBoard ()
		{
			// The array order does not matter, because every piece holds its own home position.
			int piecesCorrect = 0;

			for (int j = 0; j < m_Columns; j++)
			{
				for (int i = 0; i < m_Rows; i++)
				{
					if (m_Board [j, i].CheckPosition ())
						piecesCorrect++;
				}
			}

			return piecesCorrect >= m_Columns * m_Rows;
		}

		private void OnPuzzleCompleted()
		{
			// Blocks further drags at once; the store answers SP_COMPLETE_PUZZLE with
			// SlidePuzzleGameEnded, which reaches EndGame through Refresh.
			m_Completed = true;
			PlayAudioClip (m_Store.CompletePuzzleSound);
			
			FluxDispatcher<SPDispatcher>.Instance.Dispatch (new SP_COMPLETE_PUZZLE ());
		}
		
		#endregion
		
		private void EndGame()
		{
			// Assigning null drops every subscriber of the static callbacks, not only this
			// renderer.
			SlidePuzzleInputManager.OnBeginDrag = null;
			SlidePuzzleInputManager.OnEndDrag = null;

			for (int j = 0; j < m_Rows; j++)
			{
				for (int i = 0; i < m_Columns; i++)
				{
					PoolManager.Pools[POOL_BOARD].Despawn (m_Board[i,j]);
				}
			}
			
			foreach (var firework in m_Fireworks)
			{
				// Each firework is a new copy at (0, 0, 1), restarted and destroyed two seconds
				// later; the prefabs stay untouched.
				ParticleSystem temp = Instantiate(firework, new Vector3(0,0,1),Quaternion.identity);
				temp.Stop();
				temp.Play();
				Destroy(temp.gameObject, 2f);
			}
			
			// Brings the background to full opacity and grows it by a fifth over one second to
			// show the whole picture.
			m_Background.GetComponent<SpriteRenderer>().DOFade(1f, 1f);
			m_Background.transform.DOScale(m_Background.transform.localScale * 1.2f, 1f);
		}

		private void SetupBackground ()
		{
			m_Background = new GameObject ("Background");
			m_Background.transform.SetParent (transform, false);
			m_Background.transform.position = new Vector3 (0, 0, 10.0f);

			SpriteRenderer spriteRenderer = m_Background.AddComponent<SpriteRenderer> ();
			spriteRenderer.sprite = m_Store.PuzzleImage;
			// Order 1 keeps the background under the pieces, which use order 2.
			spriteRenderer.sortingOrder = 1;

			// Clamped to 0..1; the default 0.25 shows the picture faintly behind the board.
			m_Background.GetComponent<SpriteRenderer>().DOFade(Mathf.Clamp01(m_Store.BackgroundTransparency), 0.05f);
		}
		
		private void PlayAudioClip (AudioClip clip)
		{
			// A missing audio source or clip is skipped without error.
			if (m_Store.GameAudioSource == null || clip == null)
				return;

			m_Store.GameAudioSource.PlayOneShot (clip);
		}
	}
}
