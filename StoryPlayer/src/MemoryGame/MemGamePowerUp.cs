/*
 * A pooled falling power-up sprite. Initialize sets its type, sprites and scale, starts the back
 * animation coroutine and turns on movement, after which Update drops it at a fixed rate while it
 * sways sideways. A pointer press dispatches MemPickedPower with its type and invokes OnPickedUp,
 * and entering any 2D trigger invokes OnLost. Both handlers stop the back animation, and OnDespawn
 * clears their listeners so a reused instance starts with none.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using PoolingSystem;
using UnityEngine;
using UnityEngine.EventSystems;
using FluxUnity;

namespace StoryPlayer.MemoryGame {
public class MemGamePowerUp : MonoBehaviour, IPoolObject, IPointerDownHandler{

    public enum PowerUpType : int
    {
        None,
        RevealPair,
        RevealCards,
        Count
    }
    
    public MyMonoEvent OnPickedUp;
    public MyMonoEvent OnLost;

    [SerializeField] private SpriteRenderer m_MainSpriteRenderer = null;
    [SerializeField] private SpriteRenderer m_BackSpriteRenderer = null;
    [SerializeField] private BoxCollider2D m_BoxCollider = null;
    [SerializeField] private Sprite m_MainSprite = null;
    [SerializeField] private List<Sprite> m_BackSprites = null;

    private AnimatedSprite m_BackAnimatedSprite;
    private bool m_Active;
    private Vector2 m_Position;
    private float m_InitialX;
    /// <summary>
    /// Random value from -1 to 1 that sets the frequency and direction of the sideways sway; near 0
    /// the object falls almost straight.
    /// </summary>
    private float m_MovementFuzzyness;
    private PowerUpType m_Type;

    private IEnumerator m_AnimBackCourotine;
    
    private const float FALL_SPEED = 1.5f;
    private const float FUZZYNESS_MIN = -1f;
    private const float FUZZYNESS_MAX = 1f;

    
    public void Initialize(Sprite mainSprite, AnimatedSprite backSprite, PowerUpType type, Vector2 size, Vector2 backSize) {
        // Runs first so that a null sprite argument falls back to the serialized defaults.
        SetDefaults();

        m_Type = type;

        if (mainSprite != null) m_MainSpriteRenderer.sprite = mainSprite;
        if (backSprite != null) m_BackAnimatedSprite = backSprite;

        m_AnimBackCourotine = AnimationUtils.Animate(m_BackSpriteRenderer, m_BackAnimatedSprite);
        
        // Scale is the target size divided by the sprite's native world size. For example, a
        // sprite 200 px wide at 100 pixels per unit is 2 units, so a size.x of 1 gives an x scale
        // of 0.5.
        var sizeX = size.x / (m_MainSpriteRenderer.sprite.rect.width / m_MainSpriteRenderer.sprite.pixelsPerUnit);
        var sizeY = size.y / (m_MainSpriteRenderer.sprite.rect.height / m_MainSpriteRenderer.sprite.pixelsPerUnit);
        transform.localScale = new Vector2(sizeX, sizeY);
        
        m_BackSpriteRenderer.transform.localScale = backSize;

        // Sized from the first back frame, so the back sprite list must not be empty.
        m_BoxCollider.size = m_BackAnimatedSprite.SpriteList[0].bounds.size;

        StartCoroutine(m_AnimBackCourotine);
        
        // The sway is centred on the x position the object has when Initialize runs.
        m_InitialX = transform.localPosition.x;
        m_MovementFuzzyness = UnityEngine.Random.Range(FUZZYNESS_MIN, FUZZYNESS_MAX);

        m_Active = true;
    }

    private void Update() {
        if (!m_Active) return;
        m_Position = transform.localPosition;
        m_Position.y -= Time.deltaTime * FALL_SPEED;
        // x = initial x + sin(y × fuzzyness) / 2, so the sway never strays more than 0.5 units
        // from the start, while y falls 1.5 units per second.
        m_Position.x = m_InitialX + Mathf.Sin(m_Position.y * m_MovementFuzzyness) / 2f;
        transform.localPosition = m_Position;
    }

    private void SetDefaults() {
        m_BackAnimatedSprite = new AnimatedSprite {SpriteList = m_BackSprites, Delay = 0.05f};
        m_MainSpriteRenderer.sprite = m_MainSprite;
    }
    
    public void OnSpawn() {
    }

    /// <summary>
    /// Clears both events so a pooled instance doesn't call the previous user's handlers.
    /// </summary>
    public void OnDespawn() {
        OnPickedUp.RemoveAllListeners();
        OnLost.RemoveAllListeners();
    }

    public void OnPointerDown(PointerEventData eventData) {
        // The action goes out before OnPickedUp runs; the store re-emits it only while the game is
        // Playing.
        SPDispatcher.Instance.Dispatch(new MemPickedPower() {Type = m_Type});
        StopCoroutine(m_AnimBackCourotine);
        if (OnPickedUp != null) OnPickedUp.Invoke(this);
    }

    /// <summary>
    /// Any trigger collider counts as losing the power-up; the other object's identity isn't
    /// checked.
    /// </summary>
    private void OnTriggerEnter2D(Collider2D other) {
        StopCoroutine(m_AnimBackCourotine);
        if (OnLost != null) OnLost.Invoke(this);
    }
}
}
