/*
 * Flux store holding the memory game's settings and progress. Initialize readies the main camera
 * for 2D pointer raycasts, binds the canvas to it and records the visible world rectangle.
 * LoadAssets copies a MemGameParams into read-only properties and moves to Ready, and StartGame
 * moves to Playing. OnDispatch reacts to card and power-up actions only while Playing, counting
 * unlocks until they equal the number of card images, then fires OnGameEnded, closes the game and
 * emits MemGameEnded.
 */
using FluxUnity;
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace StoryPlayer.MemoryGame {
public class MemGameStore : FluxBaseMonoBehaviourStore<MemGameStore> {
    
    public UnityEvent OnGameStarted;
    public UnityEvent OnGameEnded;
    public UnityEvent OnGameLost;
    public MyBoolEvent OnUnlockSuccess;
    public Canvas GameCanvas;

    public override int FluxStoreID
    {
        get
        {
            return 6;
        }
    }

    public override IFluxDispatcher Dispatcher {
        get { return SPDispatcher.Instance; }
    }

    public MinigameDifficulty Difficulty { get; private set; }
    public AudioClip MatchClip { get; private set; }
    public AudioClip WrongClip { get; private set; }
    public AudioClip VictoryClip { get; private set; }
    public AudioClip TurnClip { get; private set; }

    public AudioClip PowerCollectedSound { get; private set; }
    public AudioClip PowerShowSequenceActivatedSound { get; private set; }
    public AudioClip PowerShowPairActivatedSound { get; private set; }

    public List<Sprite> CardImages { get; private set; }
    public Sprite CardFrontLayerSprite { get; private set; }
    public Sprite CardBackLayerSprite { get; private set; }
    public Sprite CardBackSprite { get; private set; }

    public AnimatedSprite PowerUpBackSprite { get; private set; }
    public Sprite PowerUpSprite { get; private set; }
    public Vector2 PowerUpSize { get; private set; }
    public Vector2 PowerUpBackSize { get; private set; }
    public AnimatedSprite PaddleAnimatedSprite { get; private set; }

    public MiniGameState GameState { get; private set; }
    public Vector2 CellSize { get; private set; }
    public Vector2 CellSpacing { get; private set; }
    public Vector4 CardLayer2Offset { get; private set; }

    public Rect ScreenRect { get; private set; }

    public int CurrentScore { get; private set; }
    public int NumCards { get; private set; }
    public bool ShouldAnimateCardsFacingDown { get; private set; }
    public bool ShowOnBoarding { get; private set; }

    private AudioClip m_BackgrounSound;
    
    /// <summary>
    /// Reset by LoadAssets and raised once per MEM_UNLOCKED_CARD received while Playing.
    /// </summary>
    private int m_UnlockedCards;
    private Physics2DRaycaster m_Physics2DRaycaster;

    protected override void Initialize()
    {
        var cam = Camera.main;
        // A reference is kept only when this store adds the raycaster, so the Destroy at game end
        // removes only the component added here.
        if (cam.GetComponent<Physics2DRaycaster>() == null) {
            m_Physics2DRaycaster = cam.gameObject.AddComponent<Physics2DRaycaster>();
        }
        GameState = MiniGameState.Initializing;
        GameCanvas.worldCamera = cam;

        Vector3 topRight = cam.ScreenToWorldPoint(new Vector3(Screen.width, Screen.height, 0));
        Vector3 bottomLeft = cam.ScreenToWorldPoint(new Vector3(0, 0, 0));
        // y is the top edge and the height is negative. For example, a view spanning x -5 to 5 and
        // y -3 to 3 gives Rect(-5, 3, 10, -6).
        ScreenRect = new Rect(bottomLeft.x, topRight.y, topRight.x - bottomLeft.x, bottomLeft.y - topRight.y);
    }

    public void LoadAssets(MemGameParams gParams) {
        Difficulty = gParams.Difficulty;

        // The win target is the number of images supplied; a null list throws here.
        NumCards = gParams.CardImages.Count;
        m_UnlockedCards = 0;
        
        MatchClip = gParams.MatchClip;
        VictoryClip = gParams.VictoryClip;
        WrongClip = gParams.WrongClip;
        TurnClip = gParams.TurnClip;
        
        PowerShowSequenceActivatedSound = gParams.PowerShowSequenceActivatedSound;
        PowerShowPairActivatedSound = gParams.PowerShowPairActivatedSound;
        PowerCollectedSound = gParams.PowerCollectedSound;

        CardLayer2Offset = gParams.CardLayer2Offset;
        
        CardImages = gParams.CardImages;
        CardBackLayerSprite = gParams.CardBackLayerSprite;
        CardFrontLayerSprite = gParams.CardFrontLayerSprite;
        CardBackSprite = gParams.CardBackSprite;
        PowerUpSprite = gParams.PowerUpSprite;
        PowerUpBackSprite = gParams.PowerUpBackSprite;
        PowerUpSize = gParams.PowerUpSize;
        PowerUpBackSize = gParams.PowerUpBackSize;

        CellSize = gParams.CellSize;
        CellSpacing = gParams.CellSpacing;

        ShouldAnimateCardsFacingDown = gParams.ShouldAnimateCardsFacingDown;
        ShowOnBoarding = gParams.ShowOnBoarding;
        // Ready is set only after every field is copied, and MemAssetsLoaded is emitted after
        // that.
        GameState = MiniGameState.Ready;
        EmitChanges(new MemAssetsLoaded());
    }

    public override void OnDispatch(IFluxAction action) {
        if (action is MEM_UNLOCKED_CARD) {
            if (GameState == MiniGameState.Playing) {
                m_UnlockedCards++;
                if(OnUnlockSuccess != null)OnUnlockSuccess.Invoke(true);
                // With 6 images, the sixth unlock ends the game; after that the state is Closed,
                // so further unlocks are ignored.
                if (m_UnlockedCards == NumCards) {
                    if(OnGameEnded != null)OnGameEnded.Invoke();
                    GameState = MiniGameState.Closed;
                    if(m_Physics2DRaycaster)Destroy(m_Physics2DRaycaster);
                    EmitChanges(new MemGameEnded());
                } else EmitChanges(new MemScoreChanged());
            }
        } else if (action is MEM_UNLOCK_FAILED) {
            // A failed unlock only reports false to OnUnlockSuccess; no store event is emitted.
            if (GameState == MiniGameState.Playing) {
                if(OnUnlockSuccess != null)OnUnlockSuccess.Invoke(false);
                
            }
            
        } else if (action is MEM_CHOOSE_CARD) {
            if (GameState == MiniGameState.Playing) {
                EmitChanges(new MemChooseCard());
            }
        } else if (action is MemPickedPower) {
            if (GameState == MiniGameState.Playing) {
                // Emits the very action instance received, so listeners read the power-up's Type
                // from it.
                EmitChanges((MemPickedPower)action);
            }
        }
    }

    /// <summary>
    /// Sets Playing without checking for Ready, so calling it before LoadAssets starts play with no
    /// assets loaded.
    /// </summary>
    public void StartGame() {
        GameState = MiniGameState.Playing;
        
        if(OnGameStarted != null)OnGameStarted.Invoke();
    }
}
}
