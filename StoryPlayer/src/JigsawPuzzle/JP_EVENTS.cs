/*
 * Empty marker events that JigsawPuzzleStore emits to its observers on load, start, each counted
 * match and completion.
 */
using UnityEngine;
using FluxUnity;



namespace StoryPlayer.JigsawPuzzle
{
    public class JigsawPuzzleGameStarted : IFluxEvent { }

    public class JigsawPuzzlePiecePlaced : IFluxEvent { }
    
    public class JigsawPuzzleGameEnded : IFluxEvent { }

    public class JigsawPuzzleAssetsLoaded : IFluxEvent { }
}
