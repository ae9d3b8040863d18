/*
 * Handles one puzzle piece: picking and dragging it, and snapping it into place or sending it back
 * when dropped. The board renderer calls SetData after placing the piece in its cell, then sets
 * ScrambledPosition, calls MoveToScrambledPosition and sets Initialized, which unlocks input. On
 * drop, a piece close enough to its cell locks in place and dispatches JP_MATCH_PIECE. A miss over
 * the board or in a restricted zone returns it and dispatches JP_WRONG_PIECE.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using DG.Tweening;
using FluxUnity;


namespace StoryPlayer.JigsawPuzzle
{
    public class JigsawPuzzlePieceRenderer : MonoBehaviour, IDragHandler, IEndDragHandler, IPointerDownHandler, IPointerUpHandler
    {
        public Renderer PieceRenderer;

        public MeshFilter PieceMeshFilter;

        public BoxCollider PieceCollider;


        /// <summary>
        /// Stays false until the board scrambles the piece. Until then every input handler except
        /// OnPointerUp returns early.
        /// </summary>
        public bool Initialized { get; set; }

        public Vector3 ScrambledPosition { get; set; }



        /// <summary>
        /// World centre of the piece's board cell, including its z of 9.
        /// </summary>
        public Vector3 PuzzlePosition { get; private set; }


        /// <summary>
        /// Screen rect of the collider, measured once in SetData while the piece sits in its cell
        /// at normal scale.
        /// </summary>
        public Rect Dimensions { get; private set; }


        /// <summary>
        /// Set on a successful match. From then on the piece ignores pointer and drag input.
        /// </summary>
        private bool m_InPlace = false;

        private AudioSource m_AudioSource;

        private AudioClip m_PickSound;

        private AudioClip m_MatchSound;

        private AudioClip m_MoveBackSound;

        private JigsawPuzzleBoardRenderer m_BoardRenderer;

        private Vector3 m_OriginalScale;

        private Vector3 m_PickOffset;



        /// <summary>
        /// Sets data for piece position to match
        /// </summary>
        /// <param name="board"></param>
        /// <param name="puzzlePos"></param>
        /// <param name="audioSource"></param>
        /// <param name="pickSound"></param>
        /// <param name="matchSound"></param>
        /// <param name="moveSound"></param>
        public void SetData(JigsawPuzzleBoardRenderer board, Vector3 puzzlePos, AudioSource audioSource, AudioClip pickSound, AudioClip matchSound, AudioClip moveSound)
        {
            PuzzlePosition = puzzlePos;


            m_BoardRenderer = board;

            m_AudioSource = audioSource;


            m_PickSound = pickSound;

            m_MatchSound = matchSound;

            m_MoveBackSound = moveSound;


            Dimensions = JigsawPuzzleUtilities.BoundsToScreenRect(PieceCollider.bounds);

            // Lifts the held piece 85% of its screen height above the pointer, so it is drawn
            // above the pointer and not under it.
            m_PickOffset = new Vector3(0, Dimensions.height * 0.85f, 0);

            // Scale at SetData time, restored on pointer up after the 1.3x enlargement on pick.
            m_OriginalScale = transform.localScale;

        }


        /// <summary>
        /// Pointer down implementation
        /// </summary>
        /// <param name="eventData"></param>
        public void OnPointerDown(PointerEventData eventData)
        {
            if (m_InPlace || !Initialized)
            {
                return;
            }


            PlayAudioClip(m_PickSound);



            // Moves the piece to the pointer plus the offset, at z 5, apart from the 8 and 9 used
            // for scrambled and placed pieces.
            Vector3 p = Camera.main.ScreenToWorldPoint(Input.mousePosition + m_PickOffset);
            p.z = 5;

            transform.position = p;


            // Particles go to the raw pointer position, without the pick offset.
            Vector3 pos = Camera.main.ScreenToWorldPoint(eventData.position);
            pos.z = 5;

            m_BoardRenderer.PickPieceParticleSystem.transform.position = pos;

            m_BoardRenderer.PickPieceParticleSystem.Stop();
            m_BoardRenderer.PickPieceParticleSystem.Play();

            transform.localScale = m_OriginalScale * 1.3f;
        }

        /// <summary>
        /// Pointer up implementation
        /// </summary>
        /// <param name="eventData"></param>
        public void OnPointerUp(PointerEventData eventData)
        {
            // Runs in every state, so the scale is reset even for locked or not yet initialized
            // pieces.
            transform.localScale = m_OriginalScale;
        }

        /// <summary>
        /// Drag implementation
        /// </summary>
        /// <param name="eventData"></param>
        public void OnDrag(PointerEventData eventData)
        {
            if (m_InPlace || !Initialized)
            {
                return;
            }
            

            Vector3 p = Camera.main.ScreenToWorldPoint(Input.mousePosition + m_PickOffset);
            p.z = 5;

            transform.position = p;
        }

        /// <summary>
        /// End Drag implementation 
        /// </summary>
        /// <param name="eventData"></param>
        public void OnEndDrag(PointerEventData eventData)
        {
            if (m_InPlace || !Initialized)
            {
                return;
            }


            CheckIfMatchesSlot();
        }

        /// <summary>
        /// Moves piece to its scrambled position
        /// </summary>
        public void MoveToScrambledPosition()
        {
            transform.DOMove(ScrambledPosition, 0.3f);
        }

        /// <summary>
        /// Check if the dragging piece matches the board slot and places it in the puzzle
        /// </summary>
        private void CheckIfMatchesSlot()
        {
            // Distance is measured in x and y only, since the held piece (z 5) and its cell (z 9)
            // differ in z.
            Vector2 pos = transform.position;
            Vector2 sPos = PuzzlePosition;

            float dis = Vector2.Distance(pos, sPos);

            // Snaps when within 0.8 of a piece size. With PieceSize 1, a drop 0.5 away matches and
            // one 0.9 away does not.
            if (dis <= 0.8f * m_BoardRenderer.PieceSize)
            {
                m_InPlace = true;

                // The tween duration equals the distance, so 0.5 units takes 0.5 seconds. The move
                // also restores the cell's z.
                transform.DOMove(PuzzlePosition, dis, false);

                // JigsawPuzzleStore counts this action toward the score.
                FluxDispatcher<SPDispatcher>.Instance.Dispatch(new JP_MATCH_PIECE());

                RenderParticleEffect();

                PlayAudioClip(m_MatchSound);
            }
            else
            {
                Rect boardRect = JigsawPuzzleUtilities.BoundsToScreenRect(m_BoardRenderer.PuzzleBounds);
                Rect pieceRect = JigsawPuzzleUtilities.BoundsToScreenRect(PieceCollider.bounds);

                // A miss over the board or in a restricted zone returns to the scrambled spot
                // within 0.3 seconds. A miss anywhere else leaves the piece where it was dropped.
                if (boardRect.Overlaps(pieceRect) || IsOutOfBounds())
                {
                    transform.DOMove(ScrambledPosition, Mathf.Clamp(dis, 0f, 0.3f), false);

                    FluxDispatcher<SPDispatcher>.Instance.Dispatch(new JP_WRONG_PIECE());

                    PlayAudioClip(m_MoveBackSound);
                }
            }
        }

        /// <summary>
        /// Checks if the piece is in restricted area
        /// </summary>
        /// <returns></returns>
        private bool IsOutOfBounds()
        {
            Rect rectScreen = JigsawPuzzleUtilities.BoundsToScreenRect(PieceCollider.bounds);

            // Zones in screen pixels with y growing upward: the left sixth in the top quarter, the
            // right sixth in the bottom quarter, and a margin along each screen edge, tested at
            // the piece's centre.
            bool topLeft = rectScreen.center.x < Screen.width / 6f && rectScreen.center.y > Screen.height - (Screen.height / 4f);
            bool topRight = rectScreen.center.x > (Screen.width - Screen.width / 6f) && rectScreen.center.y < Screen.height / 4f;
            bool outOfScreen = rectScreen.center.x < (Dimensions.width / 2) || rectScreen.center.x > Screen.width - Dimensions.width / 2 || rectScreen.center.y < (Dimensions.height) || rectScreen.center.y > (Screen.height - Dimensions.width / 2);


            return outOfScreen || topLeft || topRight;
        }


        /// <summary>
        /// Renders placing particle system
        /// </summary>
        private void RenderParticleEffect()
        {
            if (m_BoardRenderer == null || m_BoardRenderer.PlacePieceParticleSystem == null)
            {
                return;
            }

            m_BoardRenderer.PlacePieceParticleSystem.Stop();
            m_BoardRenderer.PlacePieceParticleSystem.Play();

            m_BoardRenderer.PlacePieceParticleSystem.transform.position = new Vector3(transform.position.x, transform.position.y, 2);
        }

        /// <summary>
        /// Plays audio clip if it is available
        /// </summary>
        /// <param name="clip"></param>
        private void PlayAudioClip(AudioClip clip)
        {
            // Skips playback when the source or clip is missing.
            if (m_AudioSource != null && clip != null)
            {
                m_AudioSource.PlayOneShot(clip);
            }
        }
    }
}
