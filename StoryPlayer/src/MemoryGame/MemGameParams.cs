/*
 * Settings handed to the store's LoadAssets, which copies every field into its own properties:
 * audio clips, card and power-up sprites, sizes and grid layout. GetDefault fills only difficulty,
 * a zero card offset, unit power-up sizes, 150×150 cells with 5-unit spacing and onboarding off.
 * CardImages stays null, so LoadAssets would fail on its Count until images are set.
 */
using System.Collections.Generic;
using UnityEngine;

namespace StoryPlayer.MemoryGame {
public class MemGameParams : IGameParams {

    public MinigameDifficulty Difficulty;

    public AudioClip MatchClip;
    public AudioClip WrongClip;
    public AudioClip VictoryClip;
    public AudioClip TurnClip;

    public AudioClip PowerCollectedSound;
    public AudioClip PowerShowSequenceActivatedSound;
    public AudioClip PowerShowPairActivatedSound;

    /// <summary>
    /// Insets for each card's main and back images: x and y for the left and bottom edges, z and w
    /// for the right and top edges.
    /// </summary>
    public Vector4 CardLayer2Offset;
    /// <summary>
    /// Its count becomes the store's NumCards, the number of unlocks that ends the game.
    /// </summary>
    public List<Sprite> CardImages;
    public Sprite CardBackLayerSprite;
    public Sprite CardFrontLayerSprite;
    public Sprite CardBackSprite;

    public AnimatedSprite PowerUpBackSprite;
    public Sprite PowerUpSprite;
    public Vector2 PowerUpSize;
    public Vector2 PowerUpBackSize;

    public Vector2 CellSize;
    public Vector2 CellSpacing;
    public bool ShouldAnimateCardsFacingDown;
    public bool ShowOnBoarding;

    public static MemGameParams GetDefault() {
        return new MemGameParams {
            Difficulty = MinigameDifficulty.Easy,
            CardLayer2Offset = new Vector4(),
            PowerUpSize = Vector2.one,
            PowerUpBackSize = Vector2.one,
            CellSize = new Vector2(150, 150),
            CellSpacing = new Vector2(5, 5),
            ShowOnBoarding = false
        };
    }
}
}
