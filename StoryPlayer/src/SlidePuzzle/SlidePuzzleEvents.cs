/*
 * Holds the settings a slide puzzle is started with and the events its store emits. The store's
 * LoadAssets receives the params object, clamps the grid size to 2..10 and copies every field. The
 * four event classes carry no data and only signal a stage to observers.
 */
using System;
using FluxUnity;
using UnityEngine;

namespace StoryPlayer.SlidePuzzle
{
    [Serializable]
    public class SlidePuzzleGameParams : IGameParams
    {
        public int PuzzleColumns;
        public int PuzzleRows;
        public Sprite PuzzleImage;
        public float BackgroundTransparency = 0.25f;
        public Color PieceBorderColor;
        public AudioClip ChoosePieceSound;
        /// <summary>
        /// The store keeps this as SwapPieceSound, played when two pieces swap.
        /// </summary>
        public AudioClip SlidePieceSound;
        public AudioClip CompletePuzzleSound;
        public AudioClip ScramblePuzzleSound;
        public bool ShowOnBoarding;
        
        /// <summary>
        /// Gives a 4 by 4 grid with a gray border and onboarding off; image and sounds stay null,
        /// and null clips are skipped when played.
        /// </summary>
        public static SlidePuzzleGameParams GetDefault ()
        {
            var param = new SlidePuzzleGameParams ()
            {
                PuzzleColumns = 4,
                PuzzleRows = 4,
                BackgroundTransparency = 0.25f,
                PieceBorderColor = Color.gray,
                ShowOnBoarding = false
            };

            return param;
        }
    }

    public class SlidePuzzleGameStarted : IFluxEvent
    {
        
    }
    
    public class SlidePuzzleGameEnded : IFluxEvent
    {
        
    }
    
    public class SlidePuzzleAssetsLoaded : IFluxEvent
    {
        
    }
    
    public class SlidePuzzlePieceSwitched : IFluxEvent
    {        
    }
}
