/*
 * A single clickable memory card on a UI canvas, holding an ID plus face-down and matched flags.
 * It flips by shrinking one layer's width to zero and growing the other's, then swapping which
 * RectTransform counts as focused. Initialize must run before any click or Update, since it
 * fetches MainRt and creates m_FlipSequence. A click asks the owning board whether the card may be
 * processed, plays a flip effect and hands the card to the board's ProcessCard. The board later
 * calls Correct, Wrong, Hide or ResetCard, and all flip effects share m_FlipSequence, which is
 * killed before a new one starts.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using PoolingSystem;
using UnityEngine.EventSystems;
using System;
using FluxUnity;

namespace StoryPlayer.MemoryGame {
public class MemCard : MonoBehaviour, IPointerClickHandler {
    public int ID { get; private set; }
    /// <summary>
    /// Set false at the start of a click, before any tween runs, so a second click on the same card
    /// is rejected while it is still turning.
    /// </summary>
    public bool IsFaceDown { get; private set; }
    public bool IsMatched { get; private set; }
    
    public RectTransform FocusedRt { get; private set; }
    public RectTransform HiddenRt { get; private set; }
    public RectTransform MainRt { get; private set; }
    
    [SerializeField] private Image m_FrontLayerImage = null;
    [SerializeField] private Image m_MemImage = null;
    [SerializeField] private Image m_BackLayerImage = null;
    [SerializeField] private Image m_BackImage = null;

    [SerializeField] private ParticleSystem m_WrongEffectPrefab = null;
    [SerializeField] private ParticleSystem m_CorrectEffectPrefab = null;


    private const string POOL_EFFECTS = "Effects";
    
    /// <summary>
    /// Board that decides whether a click counts (CanProcessCard, Ready, HasPowerActive) and
    /// receives the chosen card through ProcessCard.
    /// </summary>
    private MemBoardRenderer m_Owner;
	/// <summary>
	/// True while Flip runs (until its swap callback) and during the Wrong and Correct tweens;
	/// clicks are ignored while it is set.
	/// </summary>
	private bool m_IsAnimating;
    private Sequence m_FlipSequence;
    /// <summary>
    /// The layers as Initialize first assigned them; ResetCard restores these because every Flip
    /// swaps FocusedRt and HiddenRt.
    /// </summary>
    private RectTransform m_StartFocusedRt;
    private RectTransform m_StartHiddenRt;
    
    /// <summary>
    /// Static, so it is shared by every card: the effect chosen for the first card of a selection
    /// is reused for the next one.
    /// </summary>
    private static CardFlipEffect s_LastEffect;

    /// <summary>
    /// Count must stay last, because the click handler draws Random.Range(0, Count), whose integer
    /// upper bound is exclusive, giving 0 to 5 here.
    /// </summary>
    private enum CardFlipEffect : int {
        ShakeScale,
        ShakeRotation,
        PunchRotation,
        PunchScale,
        Rotation,
        WildSpin,
        Count
    }
    
    private void Start() {
        m_MemImage.enabled = true;
        IsFaceDown = true;
    }
    
    public void Initialize(Sprite mainSprite, Sprite frontLayerSprite, Sprite backLayerSprite, Sprite backSprite, Vector4 l2Offset, int id, MemBoardRenderer owner, bool shouldAnimateWhileFacingDown) {
        m_Owner = owner;
        IsFaceDown = true;
        ID = id;

        MainRt = GetComponent<RectTransform>();
        // Created here so the Kill calls in Hide, ResetCard and PlayEffect always have a sequence
        // to act on.
        m_FlipSequence = DOTween.Sequence();

        m_BackLayerImage.sprite = backLayerSprite;
        m_MemImage.sprite = mainSprite;
        m_FrontLayerImage.sprite = frontLayerSprite;
        m_BackImage.sprite = backSprite;

        m_FrontLayerImage.type = m_BackLayerImage.type = Image.Type.Filled;
        // x and y inset the left and bottom edges, and z and w the right and top edges. For
        // example (10, 20, 30, 40) gives offsetMin (10, 20) and offsetMax (-30, -40), and the back
        // image copies the same rect.
        m_MemImage.rectTransform.offsetMin = new Vector2(l2Offset.x, l2Offset.y);
        m_BackImage.rectTransform.offsetMin = m_MemImage.rectTransform.offsetMin;
        m_MemImage.rectTransform.offsetMax = new Vector2(l2Offset.z * -1f, l2Offset.w * -1f);
        m_BackImage.rectTransform.offsetMax = m_MemImage.rectTransform.offsetMax;

        if (frontLayerSprite == null) m_FrontLayerImage.enabled = false;
        if (backLayerSprite == null) m_BackLayerImage.enabled = false;
        
        // The back layer starts visible and the front layer hidden. Each Flip swaps these two
        // references, so they always name the layer currently shown and the one to reveal next.
        FocusedRt = m_BackLayerImage.rectTransform;
        HiddenRt = m_FrontLayerImage.rectTransform;

        m_StartFocusedRt = FocusedRt;
        m_StartHiddenRt = HiddenRt;

        // Vector2.up becomes (0, 1, 0), so the hidden layer starts at zero width and Flip can grow
        // it back to 1.
        HiddenRt.localScale = Vector2.up;
        
        if (frontLayerSprite == null) m_FrontLayerImage.enabled = false;

        if (shouldAnimateWhileFacingDown) {
            // AnimateIdle reschedules itself after every run, each time after a fresh random wait
            // of 4 to 50 seconds.
            Invoke("AnimateIdle", IdleAnimationWaitTime);
        }
    }

    /// <summary>
    /// Every frame the z coordinate is forced back to 0 in both world and local space, so any depth
    /// picked up from tweens or parenting is undone.
    /// </summary>
    private void Update() {
        //lock position to make things app compatible
        MainRt.position = new Vector3(MainRt.position.x, MainRt.position.y, 0);
        MainRt.localPosition = new Vector3(MainRt.localPosition.x, MainRt.localPosition.y, 0);
        MainRt.transform.position = new Vector3(MainRt.transform.position.x, MainRt.transform.position.y, 0);
        MainRt.transform.localPosition = new Vector3(MainRt.transform.localPosition.x, MainRt.transform.localPosition.y, 0);
    }

    #region User Input
    public void OnPointerClick(PointerEventData eventData) {
        // Guards run in order: board permission and readiness, then the card's own state, then any
        // active power; any failure drops the click with no state change.
        if (!m_Owner.CanProcessCard(this) || !m_Owner.Ready)
            return;

        if (!IsFaceDown || m_IsAnimating)
            return;
        if (m_Owner.HasPowerActive) return;

        // Cleared before ProcessCard so the board already sees this card as face up when it
        // handles it.
        IsFaceDown = false;
        
        // The first card of a pick rolls a new random effect; a card clicked while another is
        // selected flips with the same one.
        if (!m_Owner.HasCardSelected) {
            s_LastEffect = (CardFlipEffect) UnityEngine.Random.Range(0, (int)CardFlipEffect.Count);
        }
        
        PlayEffect(s_LastEffect);
        m_Owner.ProcessCard(this);
        // Only during onboarding; the store re-emits this as MemChooseCard, and only while the
        // game is Playing.
        if( m_Owner.GStore.ShowOnBoarding) SPDispatcher.Instance.Dispatch(new MEM_CHOOSE_CARD());
    }
    
    #endregion
    #region Public functions

    /// <summary>
    /// Reveals the card with the fixed WildSpin effect instead of a random one.
    /// </summary>
    public void Show() {
        IsFaceDown = false;
        PlayEffect(CardFlipEffect.WildSpin);
    }

    /// <summary>
    /// Kills any running flip and turns the card back at once with a plain Flip, with no lead-in
    /// effect.
    /// </summary>
    public void Hide() {
        IsFaceDown = true;
        
        m_FlipSequence.Kill();
        
        Flip();
    }

    /// <summary>
    /// Sets the scales directly with no tween, so the card shows its back immediately whatever
    /// state it was left in.
    /// </summary>
    public void ResetCard() {
        m_IsAnimating = false;
        IsFaceDown = true;
        m_FlipSequence.Kill();
        
        FocusedRt = m_StartFocusedRt;
        HiddenRt = m_StartHiddenRt;
        FocusedRt.localScale = new Vector3(1, 1, 1);
        HiddenRt.localScale = new Vector3(0, 1, 1);
    }

    /// <summary>
    /// On completion the front layer is set to the anchored position the main image had before the
    /// shake, and clicks are allowed again.
    /// </summary>
    public void Wrong(float duration) {
        m_IsAnimating = true;

        //RectTransform acting a bit weird and rest position seems to be changing during the Tween
        Vector2 pos = m_MemImage.rectTransform.anchoredPosition;
        
        m_FrontLayerImage.rectTransform.DOShakeAnchorPos(duration, 10f, 10, 90f).OnComplete(() => {
            m_IsAnimating = false;
            m_FrontLayerImage.rectTransform.anchoredPosition = pos;
        });

        // The particle effect comes from the "Effects" pool, lasts one cycle of the prefab's
        // duration and is placed at the card's world position.
        var effect = PoolManager.Pools[POOL_EFFECTS].SpawnForDuration<ParticleSystem>(m_WrongEffectPrefab, m_WrongEffectPrefab.main.duration);
        effect.transform.position = transform.position;
    }

    /// <summary>
    /// Scales the main image to 1.4 and back, each leg taking duration, so the card stays busy for
    /// twice duration. IsMatched and the gray tint are set at once, not at the end.
    /// </summary>
    public void Correct(float duration) {
        m_IsAnimating = true;

        m_MemImage.rectTransform.DOScale(new Vector3(1.4f, 1.4f, 1.4f), duration).OnComplete(() => {
            m_MemImage.rectTransform.DOScale(Vector3.one, duration).OnComplete(() => {
                m_IsAnimating = false;
            });
        });

        var effect = PoolManager.Pools[POOL_EFFECTS].SpawnForDuration<ParticleSystem>(m_CorrectEffectPrefab, m_CorrectEffectPrefab.main.duration);
        effect.transform.position = transform.position;
        m_FrontLayerImage.color = m_BackLayerImage.color = m_MemImage.color = m_BackImage.color = Color.gray;
        IsMatched = true;
    }
    #endregion
    /////////////////////////////////////////////////////////
    #region Private Functions
    #region Flipping Effects

    private void PlayEffect(CardFlipEffect effect) {
        
        m_FlipSequence.Kill();
        
        // Count has no case, so passing it would only kill the current sequence.
        switch (effect) {
            case CardFlipEffect.ShakeScale:
                FlipWithShakeScale();
                break;
            case CardFlipEffect.ShakeRotation:
                FlipWithShakeRotation();
                break;
            case CardFlipEffect.PunchRotation:
                FlipWithPunchRotation();
                break;
            case CardFlipEffect.PunchScale:
                FlipWithPunchScale();
                break;
            case CardFlipEffect.Rotation:
                FlipWithRotation();
                break;
            case CardFlipEffect.WildSpin:
                FlipWithWildSpin();
                break;
        }
    }
    
    private void FlipWithWildSpin() {

        // Spins 720 degrees about Y in 0.3 s, then Flip adds another 0.3 s, for 0.6 s in total.
        m_FlipSequence = DOTween.Sequence().Append(MainRt.DORotate(new Vector3(0f, 720f, 0f), 0.3f, RotateMode.FastBeyond360)).AppendCallback(Flip);
    }

    private void FlipWithShakeScale() {
        m_FlipSequence = DOTween.Sequence().Append(MainRt.DOShakeScale(0.3f)).AppendCallback(Flip);
    }

    private void FlipWithShakeRotation() {
        m_FlipSequence = DOTween.Sequence().Append(MainRt.DOShakeRotation(0.3f)).AppendCallback(Flip);
    }

    private void FlipWithPunchRotation() {
        m_FlipSequence = DOTween.Sequence().Append(MainRt.DOPunchRotation(new Vector3(0f, 0f, 20f), 0.3f, 10, 1)).AppendCallback(Flip);
    }

    private void FlipWithPunchScale() {
        m_FlipSequence = DOTween.Sequence().Append(MainRt.DOPunchScale(new Vector3(-0.25f, -0.25f, -0.25f), 0.3f, 10, 1))
           .AppendCallback(() => {
               Flip();
           });
    }

    private void FlipWithRotation() {
        m_FlipSequence = DOTween.Sequence().Append(MainRt.DORotate(new Vector3(0f, 0f, 720f), 0.3f, RotateMode.FastBeyond360))
           .AppendCallback(() => {
               Flip();
           });
    }


    /// <summary>
    /// Shrinks the focused layer's width to 0 in 0.15 s, then grows the hidden one to 1 in 0.15 s,
    /// then swaps the two references. Because of the swap, the next Flip always reverses the last
    /// one.
    /// </summary>
    private void Flip() {
        m_IsAnimating = true;
        
        m_FlipSequence = DOTween.Sequence().Append(FocusedRt.DOScaleX(0f, 0.15f))
           .Append(HiddenRt.DOScaleX(1f, 0.15f))
           .AppendCallback(() => {
               m_IsAnimating = false;
               var t = FocusedRt;
               FocusedRt = HiddenRt;
               HiddenRt = t;
           })
           .Play();

    }
    #endregion
    
    /// <summary>
    /// Wobbles only while face down: in the first 0.3 s it scales up to a random 1.05 to 1.2 and
    /// tilts up to ±10 degrees, then it returns to scale 1 and angle 0. It reschedules itself
    /// whether or not it animated.
    /// </summary>
    private void AnimateIdle() {
        if (IsFaceDown) {
            var s = DOTween.Sequence();
            s.Append(transform.DOScale(UnityEngine.Random.Range(1.05f, 1.2f), 0.3f));
            s.Insert(0, transform.DORotate(new Vector3(0, 0, UnityEngine.Random.Range(-10f, 10f)), 0.3f, RotateMode.Fast));
            s.Append(transform.DOScale(1, 0.3f));
            s.Insert(0.3f, transform.DORotate(new Vector3(0, 0, 0), 0.3f, RotateMode.Fast));
        }
        Invoke("AnimateIdle", IdleAnimationWaitTime);
    }

    /// <summary>
    /// Draws a new random delay, from 4 to 50 seconds, on every read.
    /// </summary>
    private static float IdleAnimationWaitTime {
        get {
            return UnityEngine.Random.Range(4f, 50f);
        }
    }
    #endregion
}
}
