/*
 * Settings that configure one jigsaw round. JigsawPuzzleStore copies them in LoadAssets, clamping
 * rows and columns to 2..8 and writing the clamped values back here.
 */
using UnityEngine;




namespace StoryPlayer.JigsawPuzzle
{
    public class JigsawPuzzleGameParams :  IGameParams
    {
        public int PuzzleColumns;

        public int PuzzleRows;
     
        public Sprite PuzzleImage;


        /// <summary>
        /// Used as the background image's alpha, so higher values make it more visible.
        /// </summary>
        public float BackgroundTransparency = 0.25f;


        public MinigameDifficulty Difficulty;


        public AudioClip PickPieceSound;

        public AudioClip MatchPieceSound;

        public AudioClip MoveBackPieceSound;

        public AudioClip CompletePuzzleSound;

        public AudioClip ScramblePuzzleSound;


        public bool ShowOnBoarding;


        public static JigsawPuzzleGameParams GetDefault()
        {
            // The image and sounds stay null here, so the caller must set them.
            var d = new JigsawPuzzleGameParams() {
                PuzzleRows = 3,
                PuzzleColumns = 3,

                Difficulty = MinigameDifficulty.Easy,

                BackgroundTransparency = 0.25f,

                ShowOnBoarding = false
              };

            return d;
        }

    }
}
