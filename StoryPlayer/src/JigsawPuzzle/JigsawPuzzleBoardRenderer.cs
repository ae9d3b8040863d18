/*
 * Builds the jigsaw board from the store's settings, sends the pieces to scrambled spots around
 * it, and clears it when the game ends. It observes JigsawPuzzleStore. Loaded assets trigger
 * LoadAssets, whether they were loaded before Start or announced later by
 * JigsawPuzzleAssetsLoaded. LoadAssets spawns pooled pieces in a columns-by-rows grid, gives each
 * a texture window and random connector masks, and works out drop positions in screen areas around
 * the board. Three seconds later a coroutine moves every piece to one of those positions and
 * enables its input. JigsawPuzzleGameEnded despawns the pieces and shows the full image.
 */
using System.Collections.Generic;
using DG.Tweening;

using UnityEngine;
using UnityEngine.Sprites;
using FluxUnity;
using PoolingSystem;

using StoryPlayer.OnBoarding;


namespace StoryPlayer.JigsawPuzzle
{
    /// <summary>
    /// Double execution order for store values to be available
    /// </summary>
    [DefaultExecutionOrder(-300)]
    public class JigsawPuzzleBoardRenderer : FluxBaseRenderer
    {
        #region Properties
        
        [SerializeField]
        private JigsawPuzzlePieceRenderer m_PiecePrefab;

        [SerializeField]
        private GameObject m_BackgroundPrefab;

        [SerializeField]
        private Transform m_Recycler;


        [SerializeField]
        private Material m_PieceMaterial;

        [SerializeField]
        private Texture2D m_Connector;

        [SerializeField]
        private Texture2D m_InvertedConnector;

        [SerializeField]
        private Texture2D m_Mask;

        [SerializeField]
        private AudioSource m_AudioSource;

        [SerializeField]
        private ParticleSystem m_PlacePieceParticleSystem;

        [SerializeField]
        private ParticleSystem m_SmokeParticleSystem;

        [SerializeField]
        private ParticleSystem m_PickPieceParticleSystem;


        public Bounds PuzzleBounds { get; private set; }

        public float PieceSize { get; private set; }

        public ParticleSystem PlacePieceParticleSystem { get { return m_PlacePieceParticleSystem; } }

        public ParticleSystem PickPieceParticleSystem { get { return m_PickPieceParticleSystem; } }


        /// <summary>
        /// Indexed [column, row]. Row 0 is the lowest row, because rows are laid out upward from
        /// the bottom-left piece.
        /// </summary>
        private JigsawPuzzlePieceRenderer[,] m_Board;

        private JigsawPuzzleStore m_Store;

        /// <summary>
        /// Makes sure OnDestroy unregisters from the store at most once.
        /// </summary>
        private bool m_Unregistered;

        private int m_Rows;

        private int m_Columns;


        /// <summary>
        /// True where the piece at [column, row] uses the plain connector on the edge it shares
        /// with the piece above. The upper neighbour reads this value to pick the matching shape.
        /// </summary>
        private bool[,] m_TopConnector;

        /// <summary>
        /// Same as m_TopConnector, but for the edge shared with the neighbour to the right.
        /// </summary>
        private bool[,] m_RightConnector;


        #endregion


        private const string POOL_BOARD = "Board";


        // background image under pieces
        private GameObject m_Background;


        // raycaster to be added to main camera
        private UnityEngine.EventSystems.PhysicsRaycaster m_Raycaster;

        private struct ScreenArea
        {
            public float MinX;

            public float MaxX;

            public float MinY;

            public float MaxY;
        }

        // list of scrambled places in screen coordinates
        private readonly List<Vector3> m_ScreenPositions = new List<Vector3>();

        /// <summary>
        /// Next entry of m_ScreenPositions to hand out. It wraps to 0 once the list is used up.
        /// </summary>
        private int m_PositionIndex = 0;

        /// <summary>
        /// Screen-space size of one piece, taken from the first piece. It sets the spacing of
        /// scramble positions and the jitter range.
        /// </summary>
        private Rect m_PieceDimensions;


        // positions around the board
        private ScreenArea m_Left;

        private ScreenArea m_Right;

        private ScreenArea m_Top;

        private ScreenArea m_Bottom;


        /// <summary>
        /// Becomes true after the first full pass over m_ScreenPositions. From then on, reused
        /// positions get random jitter.
        /// </summary>
        private bool m_Filled = false;


        private void Start()
        {
            m_Store = JigsawPuzzleStore.Instance as JigsawPuzzleStore;

            m_Store.RegisterObserver(this as JigsawPuzzleBoardRenderer);

            // Handles a store that is already Ready, or in any later-numbered state, when Start
            // runs. In that case the load event went out before this observer registered.
            if ((int)m_Store.GameState >= (int)MiniGameState.Ready)
            {
                LoadAssets();
            }
        }

        private void OnDestroy()
        {
            if (!m_Unregistered)
            {
                m_Unregistered = true;

                if (m_Store != null)
                {
                    m_Store.UnregisterObserver(this);
                }
            }
        }

        public override void Refresh(IFluxEvent refreshEvent)
        {
            if (refreshEvent is JigsawPuzzleAssetsLoaded)
            {
                LoadAssets();
            }
            else if (refreshEvent is JigsawPuzzleGameEnded)
            {
                EndGame();
            }
        }


        private void EndGame()
        {
            // if we have audio done lets play it
            if (m_AudioSource != null && m_Store.CompletePuzzleSound != null)
            {
                m_AudioSource.PlayOneShot(m_Store.CompletePuzzleSound);
            }

            for (int x = 0; x < m_Rows; x++)
            {
                for (int y = 0; y < m_Columns; y++)
                {
                    // The board is indexed [column, row], so here y is the column and x the row.
                    PoolManager.Pools[POOL_BOARD].Despawn(m_Board[y, x], 0f);
                }
            }

            var material = m_Background.GetComponent<Renderer>().material;

            // Makes the background fully opaque. Until now it was drawn at BackgroundTransparency
            // alpha.
            material.color = new Color(material.color.r, material.color.g, material.color.b, 1f);
            // Tweens the background to 120% of its current scale over one second.
            m_Background.transform.DOScale(m_Background.transform.localScale * 1.2f, 1f);

            // Removes the raycaster added in LoadAssets, so pointer events stop reaching piece
            // colliders.
            Destroy(m_Raycaster);
        }

        /// <summary>
        /// Loads assets and creates board
        /// </summary>
        private void LoadAssets()
        {
            // Pieces get pointer and drag events through their BoxColliders, which needs a
            // PhysicsRaycaster on the camera.
            m_Raycaster = Camera.main.gameObject.AddComponent<UnityEngine.EventSystems.PhysicsRaycaster>();

            m_Columns = m_Store.PuzzleColumns;
            m_Rows = m_Store.PuzzleRows;


            // The pool holds one piece per grid cell.
            PoolManager.CreatePool<JigsawPuzzlePieceRenderer>(POOL_BOARD, m_PiecePrefab, m_Columns * m_Rows, false, 0, m_Recycler);


            m_Board = new JigsawPuzzlePieceRenderer[m_Columns, m_Rows];

            m_TopConnector = new bool[m_Columns, m_Rows];

            m_RightConnector = new bool[m_Columns, m_Rows];


            // Must run first. It sets PieceSize and PuzzleBounds and fills m_Board, which the
            // screen-area and position steps below read.
            CreatePuzzleBoard();

            // calculate board positions and divide them in four areas
            m_PieceDimensions = m_Board[0, 0].Dimensions;

            CalculateScreenAreas();

            CalculateScreenPositions();

            // Until the coroutine scrambles them three seconds later, pieces stay in their cells
            // and cannot be grabbed.
            StartCoroutine(ScramblePieces(3f));


        }

        /// <summary>
        /// Delays the scramble effect
        /// </summary>
        private System.Collections.IEnumerator ScramblePieces(float delay)
        {
            yield return new WaitForSeconds(delay);


            
            if (m_SmokeParticleSystem != null)
            {
                m_SmokeParticleSystem.transform.position = new Vector3(m_Background.transform.position.x, m_Background.transform.position.y, 2f);

                // Calling Stop then Play restarts the effect even if it is still running.
                m_SmokeParticleSystem.Stop();
                m_SmokeParticleSystem.Play();
            }

            if (m_Store.ScramblePuzzleSound != null)
            {
                m_AudioSource.PlayOneShot(m_Store.ScramblePuzzleSound);
            }



            // Each piece takes the next entry from GetScreenPosition, so the list order decides
            // where a piece lands, not this loop's order.
            for (int row = 0; row < m_Rows; row++)
            {
                for (int col = 0; col < m_Columns; col++)
                {
                    m_Board[col, row].ScrambledPosition = GetScreenPosition();

                    m_Board[col, row].MoveToScrambledPosition();
                    // The piece's input handlers ignore events until this flag is set.
                    m_Board[col, row].Initialized = true;
                }
            }

            // On Boarding
            if (m_Store.ShowOnBoarding 
                && !OnBoardingStore.Instance.JigsawPuzzleOnBoardCompleted)
            {
                // The hint drags from the bottom-left piece's scrambled spot to its board cell.
                OnBoardingControl.Instance.ShowDragBetweenWorldPositions(m_Board[0, 0].ScrambledPosition, m_Board[0, 0].PuzzlePosition);
            }
        }

        /// <summary>
        /// Creates board and sets meshes and materials for all pieces
        /// </summary>
        private void CreatePuzzleBoard()
        {
            PieceSize = JigsawPuzzleUtilities.GetPieceSize(m_Columns, m_Rows);


            // Centre of the bottom-left cell, with the board centred on the origin. For 3 columns
            // and PieceSize 1, x = -(1.5 - 0.5) = -1, so the columns sit at -1, 0 and 1. Pieces
            // start at z 9.
            Vector3 position = new Vector3(-(m_Columns * PieceSize / 2f - PieceSize / 2f), -(m_Rows * PieceSize / 2f - PieceSize / 2f), 9f);


            // Board rectangle centred on the origin, one PieceSize per cell. Used to build the
            // screen areas and to tell whether a dropped piece lies over the board.
            PuzzleBounds = new Bounds
            {
                max = new Vector3(m_Columns * PieceSize / 2, m_Rows * PieceSize / 2, 0.1f),
                min = new Vector3(-(m_Columns * PieceSize) / 2, -(m_Rows * PieceSize) / 2, -0.1f)
            };

            float walkX = position.x;
            float rowHeight = 1.0f / m_Rows;
            float colWidth = 1.0f / m_Columns;


            m_Background = Instantiate(m_BackgroundPrefab);
            m_Background.transform.SetParent(transform, false);

            // The background quad spans the whole board at z 10, one unit beyond the pieces.
            m_Background.transform.localScale = new Vector3(m_Columns * PieceSize, m_Rows * PieceSize, 1);
            m_Background.transform.position = new Vector3(0, 0, 10f);



            // upload extra puzzle uv mapping
            var cachedUV = m_Store.PuzzleImage.uv;

            // Writes the sprite's first four UVs to the background mesh in reverse order. Each
            // value is read from the sprite again rather than from cachedUV, so earlier writes do
            // not overwrite later sources.
            cachedUV[0] = m_Store.PuzzleImage.uv[3];
            cachedUV[1] = m_Store.PuzzleImage.uv[2];
            cachedUV[2] = m_Store.PuzzleImage.uv[1];
            cachedUV[3] = m_Store.PuzzleImage.uv[0];


            m_Background.GetComponent<MeshFilter>().mesh.uv = cachedUV;

            var mat = m_Background.GetComponent<Renderer>().material;

            // BackgroundTransparency is used as the alpha, clamped to 0..1, so the default 0.25
            // gives a faint guide image.
            mat.color = new Color(mat.color.r, mat.color.g, mat.color.b, Mathf.Clamp(m_Store.BackgroundTransparency * 1f, 0f, 1f));
            mat.mainTexture = m_Store.PuzzleImage.texture;



            // Outer UV of the sprite within its texture, as (xMin, yMin, xMax, yMax), turned into
            // a rect so pieces sample only the sprite's region.
            Vector4 uv = DataUtility.GetOuterUV(m_Store.PuzzleImage);
            Rect rectImg = new Rect(uv.x, uv.y, (uv.z - uv.x), (uv.w - uv.y));

            m_PieceMaterial.mainTexture = m_Store.PuzzleImage.texture;

            float uvWalkX = rectImg.xMin;
            float uvWalkY = rectImg.yMin;


            // Converts colWidth and rowHeight to one cell's size in UV units. For example, 4
            // columns over a sprite spanning 0.5 of the texture gives 0.125.
            colWidth *= rectImg.size.x;

            rowHeight *= rectImg.size.y;


            for (int x = 0; x < m_Rows; x++)
            {
                for (int y = 0; y < m_Columns; y++)
                {
                    var p = PoolManager.Pools[POOL_BOARD].Spawn(m_PiecePrefab);

                    p.name = $"PuzzlePiece_{y}_{x}";


                    p.transform.SetParent(transform, false);
                    p.transform.position = position;
                    // Each piece quad is three cells wide so connector tabs can extend into
                    // neighbouring cells. The collider below is a third of that, covering one
                    // cell.
                    p.transform.localScale = new Vector3(PieceSize * 3, PieceSize * 3, PieceSize * 3);

                    // add collider to prefab offline
                    p.PieceCollider.size = new Vector3(1f / 3, 1f / 3, 0.1f);

                    // Must follow positioning and scaling, because SetData records the current
                    // position as the piece's target and measures its collider on screen.
                    p.SetData(this, position, m_AudioSource, m_Store.PickPieceSound, m_Store.MatchPieceSound, m_Store.MoveBackPieceSound);


                    m_Board[y, x] = p;

                    Mesh mesh = p.PieceMeshFilter.mesh;

                    var uvs = mesh.uv;

                    // uv2 gives each quad corner a fixed 0..1 coordinate, whatever the piece's
                    // place in the image. The corner order matches uvs below.
                    mesh.uv2 = new Vector2[]
                    {
                        new Vector2(0, 0),
                        new Vector2(1, 1),
                        new Vector2(1, 0),
                        new Vector2(0, 1)

                    };



                    // Image UVs run from one cell before to two cells after this one on each axis,
                    // a 3x3-cell window that matches the 3x quad scale. With 3 columns over the
                    // full texture (colWidth 1/3), column 1 maps u 0..1 and column 0 maps
                    // -1/3..2/3. Vertex order is 0 bottom-left, 3 top-left, 1 top-right, 2
                    // bottom-right.
                    uvs[0] = new Vector2(uvWalkX + ((y - 1) * colWidth), uvWalkY + ((x - 1) * rowHeight));
                    uvs[3] = new Vector2(uvWalkX + ((y - 1) * colWidth), uvWalkY + ((x + 2) * rowHeight));
                    uvs[1] = new Vector2(uvWalkX + ((y + 2) * colWidth), uvWalkY + ((x + 2) * rowHeight));
                    uvs[2] = new Vector2(uvWalkX + ((y + 2) * colWidth), uvWalkY + ((x - 1) * rowHeight));

                    mesh.uv = uvs;

                    position.x += PieceSize;
                }

                // The next row is one PieceSize higher and starts again at the left edge.
                position.y += PieceSize;
                position.x = walkX;
            }

            SetPiecesMaterialProperties();
        }

        /// <summary>
        /// Sets the material properties for every renderer in the board
        /// </summary>
        private void SetPiecesMaterialProperties()
        {
            for (int x = 0; x < m_Rows; x++)
            {
                for (int y = 0; y < m_Columns; y++)
                {
                    Renderer r = m_Board[y, x].PieceRenderer;

                    // The existing block is read first, so values already on the renderer are kept
                    // and only the ones below are replaced.
                    MaterialPropertyBlock m = new MaterialPropertyBlock();

                    r.GetPropertyBlock(m);

                    m.SetColor("_Color", Color.white);


                    // _Mask is the edge shared with the left neighbour. That neighbour chose its
                    // right connector earlier in this loop, and this piece takes the opposite
                    // texture so the two fit. Column 0 gets the plain m_Mask edge.
                    if (y > 0)
                    {
                        m.SetTexture("_Mask", m_RightConnector[y - 1, x] ? m_InvertedConnector : m_Connector);
                    }
                    else
                    {
                        m.SetTexture("_Mask", m_Mask);
                    }


                    // _Mask2 faces the right neighbour. A coin flip picks the connector and stores
                    // it in m_RightConnector for that neighbour. The last column gets m_Mask.
                    if (y < m_Columns - 1)
                    {
                        if (Random.Range(0, 2) == 0)
                        {
                            m_RightConnector[y, x] = true;

                            m.SetTexture("_Mask2", m_Connector);
                        }
                        else
                        {
                            m_RightConnector[y, x] = false;

                            m.SetTexture("_Mask2", m_InvertedConnector);
                        }
                    }
                    else
                    {
                        m.SetTexture("_Mask2", m_Mask);
                    }

                    // _Mask3 faces the row above and is chosen and stored in m_TopConnector the
                    // same way. The top row gets m_Mask.
                    if (x < m_Rows - 1)
                    {
                        if (Random.Range(0, 2) == 0)
                        {
                            m_TopConnector[y, x] = true;

                            m.SetTexture("_Mask3", m_Connector);
                        }
                        else
                        {
                            m_TopConnector[y, x] = false;

                            m.SetTexture("_Mask3", m_InvertedConnector);
                        }
                    }
                    else
                    {
                        m.SetTexture("_Mask3", m_Mask);
                    }

                    // _Mask4 matches the row below, whose choice was stored in the previous
                    // outer-loop pass. Row 0 gets m_Mask.
                    if (x > 0)
                    {
                        m.SetTexture("_Mask4", m_TopConnector[y, x - 1] ? m_InvertedConnector : m_Connector);
                    }
                    else
                    {
                        m.SetTexture("_Mask4", m_Mask);
                    }

                    r.SetPropertyBlock(m);
                }
            }
        }

        /// <summary>
        /// Divides the world around the board in four screen areas
        /// </summary>
        private void CalculateScreenAreas()
        {
            // Board rectangle in screen pixels. Unity screen y grows upward, so b.y is the board's
            // bottom edge.
            Rect b = JigsawPuzzleUtilities.BoundsToScreenRect(PuzzleBounds);

            // Left strip: from the screen edge to the board, and vertically from a third of the
            // screen height up to the board's top.
            m_Left = new ScreenArea
            {
                MinX = 0,
                MaxX = b.x,
                MinY = Screen.height / 3f,
                MaxY = b.y + b.height
            };

            // Right strip: from the board to the screen edge, in the middle third of the screen
            // height.
            m_Right = new ScreenArea
            {
                MinX = b.x + b.width,
                MaxX = Screen.width,
                MinY = Screen.height / 3f,
                MaxY = Screen.height - Screen.height / 3f
            };

            // Top and bottom strips use the middle two thirds of the screen width, above and below
            // the board.
            m_Top = new ScreenArea
            {
                MinX = Screen.width / 6f,
                MaxX = Screen.width - Screen.width / 6f,
                MinY = b.y + b.height,
                MaxY = Screen.height
            };

            m_Bottom = new ScreenArea
            {
                MinX = Screen.width / 6f,
                MaxX = Screen.width - Screen.width / 6f,
                MinY = 0,
                MaxY = b.y
            };
        }

        /// <summary>
        /// Fills list of screen positions with positions around the puzzle 
        /// </summary>
        private void CalculateScreenPositions()
        {
            // A spacing of 1.1 piece sizes leaves a gap between neighbouring scrambled pieces.
            float yPad = m_PieceDimensions.height * 1.1f;
            float xPad = m_PieceDimensions.width * 1.1f;

            for (float i = m_Left.MinY; i < m_Left.MaxY; i += yPad)
            {
                // Columns start one pad in from the screen edge and stop a pad short of the board.
                // A strip narrower than two pads adds no positions.
                for (float j = xPad; j < m_Left.MaxX - xPad; j += xPad)
                {
                    m_ScreenPositions.Add(new Vector3(j, i, 1));
                }
            }

            for (float i = m_Right.MinY; i < m_Right.MaxY; i += yPad)
            {
                for (float j = m_Right.MinX + xPad; j < m_Right.MaxX - xPad; j += xPad)
                {
                    m_ScreenPositions.Add(new Vector3(j, i, 1));
                }
            }


            // Top and bottom each get one row at their vertical centre. Since the top area's MaxY
            // is Screen.height, Screen.height minus half the area height is its midpoint.
            for (float i = m_Top.MinX; i < m_Top.MaxX; i += xPad)
            {
                float y = Screen.height - (m_Top.MaxY - m_Top.MinY) / 2;
                m_ScreenPositions.Add(new Vector3(i, y, 1));
            }

            for (float i = m_Bottom.MinX; i < m_Bottom.MaxX; i += xPad)
            {
                float y = (m_Bottom.MaxY - m_Bottom.MinY) / 2;
                m_ScreenPositions.Add(new Vector3(i, y, 1));
            }

            // The list goes through Shuffle before any piece reads from it.
            m_ScreenPositions.Shuffle();

            Debug.Log(m_ScreenPositions.Count);
        }

        /// <summary>
        /// Get a screen position and transform it to world space,
        /// once positions are filled, randomize them
        /// </summary>
        /// <returns></returns>
        private Vector3 GetScreenPosition()
        {
            // Requires at least one entry in m_ScreenPositions.
            Vector3 p = m_ScreenPositions[m_PositionIndex];

            if (m_Filled)
            {
                // Offsets the point by up to half a piece on each axis, so pieces sharing a reused
                // entry do not overlap exactly. For example, with 10 positions and 16 pieces,
                // pieces 11 to 16 reuse entries 0 to 5 with jitter.
                p += new Vector3(Random.Range(-m_PieceDimensions.width / 2, m_PieceDimensions.width / 2), Random.Range(-m_PieceDimensions.height / 2, m_PieceDimensions.height / 2), 0f);
            }

            Vector3 wp = Camera.main.ScreenToWorldPoint(p);
            // Scrambled pieces sit at z 8, between the board cells at 9 and a held piece at 5.
            wp.z = 8;


            m_PositionIndex++;

            if (m_PositionIndex >= m_ScreenPositions.Count)
            {
                m_PositionIndex = 0;
                m_Filled = true;
            }

            return wp;
        }
    }
}
